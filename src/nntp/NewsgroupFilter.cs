/*
 * Defines the filters a newsgroup list can be narrowed with. Each filter decides per group through
 * Filter, which is also told whether the group is subscribed, and supplies a display name through
 * ToString and an icon. Most names come from the "Newsgroup Types" resource set. Content filters
 * trust the group's NewsgroupType when it names a real type. Otherwise they match the group name,
 * but only for names containing "binaries". The fixed filters are exposed as shared static
 * instances, while category, name and empty filters are created with their own data.
 */
using System;
using System.Text;

using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.nntp {
    public abstract class NewsgroupFilter {
        /// <summary>
        /// Shared resource lookup used by the ToString overrides, with keys such as "all_binary"
        /// and "music".
        /// </summary>
        public static XResource resources = new XResource("Newsgroup Types");

        public enum Type { 
            Other, Applications, Audiobooks, Books, Movies, Music, Games, Pictures
        };

        /// <summary>
        /// Returns true to keep the group in the filtered list.
        /// </summary>
        public abstract bool Filter(Newsgroup group, bool isSubscribed);
        public abstract XImage GetIcon();

        /// <summary>
        /// Case-sensitive substring test anywhere in the name, so "alt.binaries.misc" matches but
        /// "Alt.Binaries.misc" does not.
        /// </summary>
        protected bool IsBinary(Newsgroup group) {
            return group.Name.IndexOf("binaries") != -1;
        }

        /// <summary>
        /// "?" and "ALL" mark a group without a specific type; any other value makes the content
        /// filters decide by type alone and skip the name rules.
        /// </summary>
        protected bool IsKnownType(Newsgroup group) {
			return group.NewsgroupType != "?" && group.NewsgroupType != "ALL";
        }  

        /// <summary>
        /// These filters hold no per-instance state, so one shared instance of each is enough.
        /// </summary>
        public static readonly NewsgroupFilter AllBinaries 
            = new NewsgroupFilterAllBinary();
        public static readonly NewsgroupFilter Applications 
            = new NewsgroupFilterApplications();
        public static readonly NewsgroupFilter Movies 
            = new NewsgroupFilterMovies();
        public static readonly NewsgroupFilter Music   
            = new NewsgroupFilterMusic();
        public static readonly NewsgroupFilter Games  
            = new NewsgroupFilterGames();
        public static readonly NewsgroupFilter Pictures  
            = new NewsgroupFilterPictures();
        public static readonly NewsgroupFilter Text   
            = new NewsgroupFilterText();
        public static readonly NewsgroupFilter Books  
            = new NewsgroupFilterBooks();
        public static readonly NewsgroupFilter AllGroups = new NewsgroupFilterAllGroups();
    }

    public class NewsgroupFilterAllBinary : NewsgroupFilter {
        public override bool Filter(Newsgroup group, bool isSubscribed) {
            return IsBinary(group); 
        }

        public override String ToString() {
            return NewsgroupFilter.resources.GetString("all_binary");
        }

        public override XImage GetIcon() {
            return XImage.Folder; 
        }
    }

    /// <summary>
    /// Matches groups whose CategoryIDs array contains this category's ID; a null array matches
    /// nothing. The ID is copied at construction. Equality and the hash code use only that ID, so
    /// two filters for the same category are equal whatever their names.
    /// </summary>
    public class NewsgroupFilterCategory : NewsgroupFilter {
        private PresetGroupCategory category;
        private int categoryID;
        private string name;

        public NewsgroupFilterCategory(PresetGroupCategory category, string name) {
            this.category = category;
            this.categoryID = category.ID;
            this.name = name;
        }

        public override bool Filter(Newsgroup group, bool isSubscribed) {
            int[] ids = group.CategoryIDs;
            if (ids != null) {
                foreach (int id in ids) {
                    if (id == categoryID) {
                        return true;
                    }
                }
            }
            return false;    
        }

        public override String ToString() {
            return name;
        }

        public override XImage GetIcon() {
            return category.Icon; 
        }

        public PresetGroupCategory Category {
            get { return category; }
        }

        public int CategoryID {
            get { return categoryID; }
        }

        public override bool Equals(object obj) {
            return (obj is NewsgroupFilterCategory)
                && ((NewsgroupFilterCategory)obj).categoryID == this.categoryID;
        }

        public override int GetHashCode() {
            return categoryID;
        }
    }

    /// <summary>
    /// Exact complement of AllBinaries: every group whose name lacks "binaries".
    /// </summary>
    public class NewsgroupFilterText : NewsgroupFilter {
        public override bool Filter(Newsgroup group, bool isSubscribed) {
            return !IsBinary(group); 
        }

        public override String ToString() {
            return NewsgroupFilter.resources.GetString("all_text");
        }

        public override XImage GetIcon() {
            return XImage.Text; 
        }
    }


    /// <summary>
    /// A typed group matches only when its type is "MUSIC". Untyped binary groups match by prefix
    /// or by "mp3" anywhere in the name. Example: "alt.binaries.sounds.mp3" has no listed prefix
    /// but matches through "mp3".
    /// </summary>
    public class NewsgroupFilterMusic : NewsgroupFilter {
        public override bool Filter(Newsgroup group, bool isSubscribed) {
            if (IsKnownType(group)) {
                return (group.NewsgroupType == "MUSIC");
            } else if (!IsBinary(group)) {
                return false;
            } else {
                String name = group.Name;
                return name.StartsWith("alt.binaries.mp3")
                    || name.StartsWith("alt.binaries.music")
                    || name.StartsWith("alt.binaries.sound")
                    || name.IndexOf("mp3") != -1;
            }
        }

        public override String ToString() {
            return NewsgroupFilter.resources.GetString("music");
        }

        public override XImage GetIcon() {
            return XImage.Audio; 
        }
    }

    /// <summary>
    /// A typed group matches only when its type is "MOVIE". Untyped binary groups match by one of
    /// the listed prefixes or by "dvd" or "divx" anywhere in the name. Example:
    /// "alt.binaries.dvd-r" matches through "dvd".
    /// </summary>
    public class NewsgroupFilterMovies : NewsgroupFilter {
        public override bool Filter(Newsgroup group, bool isSubscribed) {
            if (IsKnownType(group)) {
                return (group.NewsgroupType == "MOVIE");
            } else if (!IsBinary(group)) {
                return false;
            } else {
                String name = group.Name;
                if (name.StartsWith("alt.binaries.movies")
                    || name.StartsWith("alt.binaries.multimedia")
                    || name.StartsWith("alt.binaries.tv")
                    || name.StartsWith("alt.binaries.vcd")
                    || name.StartsWith("alt.binaries.mpeg")
                    || name.StartsWith("alt.binaries.series.tv")) {

                    return true;
                }

                if (name.IndexOf("dvd") != -1) {
                    return true;
                }
                if (name.IndexOf("divx") != -1) {
                    return true;
                }
                return false;
            }
        }

        public override String ToString() {
            return NewsgroupFilter.resources.GetString("videos");
        }

        public override XImage GetIcon() {
            return XImage.Movie; 
        }
    }

    /// <summary>
    /// A typed group matches only when its type is "EROTIC"; untyped binary groups match only by
    /// the listed name prefixes.
    /// </summary>
    public class NewsgroupFilterPictures : NewsgroupFilter {
        public override bool Filter(Newsgroup group, bool isSubscribed) {
            if (IsKnownType(group)) {
                return (group.NewsgroupType == "EROTIC");
            } else if (!IsBinary(group)) {
                return false;
            } else {
                String name = group.Name;

                return name.StartsWith("alt.binaries.picture")
                    || name.StartsWith("alt.binaries.nospam")
                    || name.StartsWith("alt.binaries.erotica")
                    || name.StartsWith("alt.binaries.image")
                    || name.StartsWith("alt.binaries.nude")
                    || name.StartsWith("alt.binaries.fetish")
                    || name.StartsWith("alt.bainaries.picture"); // sic
            }
        }

        public override String ToString() {
            return NewsgroupFilter.resources.GetString("images");
        }

        public override XImage GetIcon() {
            return XImage.Image; 
        }
    }

    /// <summary>
    /// A typed group matches only when its type is "APP". "alt.binaries.cd.image" groups are
    /// accepted here and also by the games filter, so an untyped group with that prefix appears
    /// under both.
    /// </summary>
    public class NewsgroupFilterApplications : NewsgroupFilter {
        public override bool Filter(Newsgroup group, bool isSubscribed) {
            if (IsKnownType(group)) {
                return (group.NewsgroupType == "APP");
            }
            if (!IsBinary(group)) {
                return false;
            }

            String name = group.Name;
            if (name.StartsWith("alt.binaries.warez")
                || name.StartsWith("alt.binaries.mac.")
                || name.IndexOf("application") != -1
                ) {

                return true;
            }

            if (name.StartsWith("alt.binaries.cd.image")) {
                return true;
            }
            return false;
        }

        public override String ToString() {
            return NewsgroupFilter.resources.GetString("software");
        }

        public override XImage GetIcon() {
            return XImage.Compressed; 
        }
    }

    /// <summary>
    /// A typed group matches only when its type is "GAME". Untyped binary groups match by prefix or
    /// by "game" anywhere in the name.
    /// </summary>
    public class NewsgroupFilterGames : NewsgroupFilter {
        public override bool Filter(Newsgroup group, bool isSubscribed) {
            if (IsKnownType(group)) {
                return (group.NewsgroupType == "GAME");
            } else if (!IsBinary(group)) {
                return false;
            } else {
                String name = group.Name;
                if (name.StartsWith("alt.binaries.games")
                    || name.StartsWith("alt.binaries.emulators")
                    || name.IndexOf("game") != -1) {

                    return true;
                }

                if (name.StartsWith("alt.binaries.cd.image")) {
                    return true;
                }

                return false;
            }
        }

        public override String ToString() {
            return NewsgroupFilter.resources.GetString("games");
        }

        public override XImage GetIcon() {
            return XImage.Game; 
        }
    }

    /// <summary>
    /// Unlike the other content filters, this checks the "BOOK" type directly instead of going
    /// through IsKnownType. A binary group typed, for example, "MUSIC" can therefore still match
    /// here through its name.
    /// </summary>
    public class NewsgroupFilterBooks : NewsgroupFilter {
        public override bool Filter(Newsgroup group, bool isSubscribed) {
			if (group.NewsgroupType == "BOOK") {
				return true;
			} else if (!IsBinary(group)) {
				return false;
			} else {
				String name = group.Name;
				if (name.IndexOf("ebook") != -1) {
					return true;
				}
				if (name.IndexOf("e-book") != -1) {
					return true;
				}
				if (name.IndexOf("audiobook") != -1) {
					return true;
				}
				// The only exact-name rule among the content filters; a case-sensitive whole-name
				// comparison.
				if (name.Equals("alt.binaries.sounds.mp3.german.hoerspiele")) {
					return true;
				}
				return false;
			}
        }

        public override String ToString() {
            return NewsgroupFilter.resources.GetString("books");
        }

        public override XImage GetIcon() {
            return XImage.Text; 
        }
    }

    /// <summary>
    /// Combines two tests: the wrapped filter must accept the group first, and only then is the
    /// parsed search run against the group name.
    /// </summary>
    public class NewsgroupFilterName : NewsgroupFilter {
        private StringSearch find;
        private NewsgroupFilter other;

        public NewsgroupFilterName(String strFind, NewsgroupFilter other) {
            this.find = StringSearch.Parse(strFind);
            this.other = other;
        }

        public override bool Filter(Newsgroup group, bool isSubscribed) {
            if (!other.Filter(group, isSubscribed)) {
                return false;
            }
            return find.Search(group.Name);
        }

        public override XImage GetIcon() {
            return XImage.None; 
        }
    }

    /// <summary>
    /// Ignores the group and keeps exactly the subscribed ones.
    /// </summary>
    public class NewsgroupFilterSubscribed : NewsgroupFilter {
        public override bool Filter(Newsgroup group, bool isSubscribed) {
            return isSubscribed; 
        }

        public override String ToString() {
            return NewsgroupFilter.resources["subscribed"];
        }

        public override XImage GetIcon() {
            return XImage.CheckboxOn; 
        }
    }

    /// <summary>
    /// Keeps every group.
    /// </summary>
    public class NewsgroupFilterAllGroups : NewsgroupFilter {
        public override bool Filter(Newsgroup group, bool isSubscribed) {
            return true; 
        }

        public override String ToString() {
            return NewsgroupFilter.resources["all"];
        }

        public override XImage GetIcon() {
            return XImage.Scroll; 
        }
    }

    /// <summary>
    /// Applies the same test as the subscribed filter; only its label and resource key differ.
    /// </summary>
    public class NewsgroupFilterAssignedCategory : NewsgroupFilter {
        public override bool Filter(Newsgroup group, bool isSubscribed) {
            return isSubscribed; 
        }

        public override String ToString() {
            return NewsgroupFilter.resources["assigned_category"];
        }

        public override XImage GetIcon() {
            return XImage.CheckboxOn; 
        }
    }

    /// <summary>
    /// Matches no group at all; it carries only the title returned by ToString.
    /// </summary>
    public class NewsgroupFilterEmpty : NewsgroupFilter {
        private string title;
        
        public NewsgroupFilterEmpty(string title) {
            this.title = title;    
        }

        public override bool Filter(Newsgroup group, bool isSubscribed) {
            return false; 
        }

        public override String ToString() {
            return title; 
        }

        public override XImage GetIcon() {
            return XImage.None; 
        }
    }
}
