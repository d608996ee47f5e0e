using System;
using System.IO;

namespace NntpApp.nntp.codec
{
	public abstract class Decoder
	{

		public abstract void Init(String[] lines, int index);
		public abstract bool FindStart(DecoderFileInfo info);
		public abstract void Decode(DecoderFileInfo info, Stream streamOut);
		public abstract String GetName();

		/// <summary>
		/// Returns null for an unknown name.
		/// </summary>
		public static Decoder GetDecoderByName(String name)
		{
			if (name == "yenc") return new YEnc();
			if (name == "uudecode") return new Uudecode();
			if (name == "mime") return new MimeDecoder();
			if (name == "binhex") return new BinHex();
			if (name == "bnews") return new BNews();
			if (name == "text") return new TextDecoder();
			return null;
		}

		/// <summary>
		/// Tries decoders in fixed order and returns the first that finds a start; order matters
		/// because several formats can match the same text.
		/// </summary>
		public static Decoder FindDecoder(String[] lines, DecoderFileInfo info)
		{
			Decoder[] decoders = new Decoder[] { new YEnc(), new Uudecode(), new MimeDecoder(), new BinHex(), new BNews() };
			foreach (Decoder de in decoders) 
			{
				de.Init(lines, 0);
				if (de.FindStart(info)) return de;
			}
			return null;
		}

	}
}
