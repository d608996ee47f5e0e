/*
 * Collects the part articles of one file in a map keyed by part number. It keeps the inherited
 * Size and MessageID in step as parts arrive: a replaced part's size is subtracted first, and the
 * message ID follows the lowest number. Completeness is checked over numbers 1 through TotalParts.
 * Serialization writes TotalParts and each numbered part, so Deserialize can rebuild the map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NntpApp.util;

namespace NntpApp.nntp
{
    /// <summary>
    /// A file posted in several articles, e.g. "name.rar (01/23)". Parts are numbered from 1; the
    /// size is the sum of the parts, and the message ID is that of the lowest part.
    /// </summary>
    public class ArticleMultipart : Article
    {
        public int TotalParts;
        private Map<int, Article> parts = new Map<int, Article>();

        public void Add(Article part, int number)
        {
            // The map yields null for an absent number, so a repeated number replaces its part
            // without counting the size twice.
            Article old = parts[number];
            if (old != null)
            {
                Size -= old.Size;
            }
            parts[number] = part;
            Size += part.Size;
            // LowestPart runs after the new part is stored, so it already sees this number. For
            // example, adding parts 3, 1 and then 2 gives the ID to part 3, then to part 1, and
            // part 2 does not take it.
            if (MessageID == null || number <= LowestPart())
            {
                MessageID = part.MessageID;
            }
        }

        private int LowestPart()
        {
            int lowest = int.MaxValue;
            foreach (int number in parts.Keys)
            {
                lowest = Math.Min(lowest, number);
            }
            return lowest;
        }

        public override bool IsComplete()
        {
            // With TotalParts 0 the loop never runs, so the file counts as complete.
            for (int i = 1; i <= TotalParts; i++)
            {
                if (parts[i] == null)
                {
                    return false;
                }
            }
            return true;
        }

        public override bool IsMultipart()
        {
            // A file held here with just one part does not count as multipart.
            return TotalParts > 1;
        }

        public override int CountParts()
        {
            return TotalParts;
        }

        public override Article GetPart(int num)
        {
            return parts[num];
        }

        public override void Serialize(BinaryWriter w)
        {
            base.Serialize(w);
            w.Write(TotalParts);
            w.Write(parts.Count);
            foreach (int number in parts.Keys)
            {
                w.Write(number);
                // Each part is written by SerializeType and read back by Article.DeserializeType,
                // so the two must stay paired.
                parts[number].SerializeType(w);
            }
        }

        public override void Deserialize(BinaryReader r, int version)
        {
            base.Deserialize(r, version);
            TotalParts = r.ReadInt32();
            int count = r.ReadInt32();
            // Clearing first drops any parts the instance held before; Size and MessageID are not
            // recomputed here.
            parts.Clear();
            for (int i = 0; i < count; i++)
            {
                int number = r.ReadInt32();
                parts[number] = Article.DeserializeType(r, version);
            }
        }
    }
}
