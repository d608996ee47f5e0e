/*
 * Defines a fixed set of newsgroup categories as shared static instances, each holding a numeric
 * id, an icon and a display name looked up from the category resources when the instance is built.
 * The arrays group these instances, and the static helpers classify them by identity to build the
 * category filter lists for the newsgroup and upload choices. Because the constructor is private,
 * each category exists exactly once, so comparing with == is enough.
 */
using NntpApp.util;

namespace NntpApp.nntp.server {
    /// <summary>
    /// Represents a newsgroup category. (category attribute in the gruppen table).
    /// </summary>
    public class PresetGroupCategory {
        // contains the names of the categories
        public static XResource resources = new XResource("Newsgroup Wizard Category");

        // Binary categories
        public static PresetGroupCategory BinaryEroticVideo = new PresetGroupCategory(11, XImage.MovieErotic);
        /// <summary>
        /// Binary ids sit in the 10 to 23 range and text ids in the 40 to 47 range; each id also
        /// selects the resource key used for the name.
        /// </summary>
        public static PresetGroupCategory BinaryEroticImage = new PresetGroupCategory(12, XImage.Image);
        public static PresetGroupCategory BinaryMusic = new PresetGroupCategory(14, XImage.Audio);
        public static PresetGroupCategory BinaryVideos = new PresetGroupCategory(15, XImage.Movie);
        public static PresetGroupCategory BinarySoftware = new PresetGroupCategory(16, XImage.TypeApplication);
        public static PresetGroupCategory BinaryGames = new PresetGroupCategory(17, XImage.Game);
        public static PresetGroupCategory BinaryBooks = new PresetGroupCategory(18, XImage.TypeBook);

        // D-A-CH-Newsserver:
        public static PresetGroupCategory BinaryGerman = new PresetGroupCategory(10, XImage.LanguageDE);

        // Other languages:
        public static PresetGroupCategory BinaryFrench = new PresetGroupCategory(20, XImage.LanguageFR);
        public static PresetGroupCategory BinaryDutch = new PresetGroupCategory(21, XImage.LanguageNL);
        public static PresetGroupCategory BinaryItalian = new PresetGroupCategory(22, XImage.LanguageIT);
        public static PresetGroupCategory BinarySpanish = new PresetGroupCategory(23, XImage.LanguageES);

        // Text categories
        public static PresetGroupCategory TextGerman = new PresetGroupCategory(40, XImage.Text);
        /// <summary>
        /// All text categories share one icon and differ only by id and name.
        /// </summary>
        public static PresetGroupCategory TextComputer = new PresetGroupCategory(41, XImage.Text);
        public static PresetGroupCategory TextRecreation = new PresetGroupCategory(42, XImage.Text);
        public static PresetGroupCategory TextCulture = new PresetGroupCategory(43, XImage.Text);
        public static PresetGroupCategory TextPolitics = new PresetGroupCategory(44, XImage.Text);
        public static PresetGroupCategory TextSports = new PresetGroupCategory(45, XImage.Text);
        public static PresetGroupCategory TextBusiness = new PresetGroupCategory(46, XImage.Text);
        public static PresetGroupCategory TextScience = new PresetGroupCategory(47, XImage.Text);

        // All Categories
        public static PresetGroupCategory[] All = new PresetGroupCategory[] { BinaryGerman, BinaryFrench, BinaryDutch, BinaryItalian, BinarySpanish, BinaryBooks, BinaryGames, BinaryMusic, BinarySoftware, BinaryVideos, BinaryEroticImage, BinaryEroticVideo, TextGerman, TextComputer, TextRecreation, TextCulture, TextPolitics, TextSports, TextBusiness, TextScience };
        /// <summary>
        /// The order in this array sets the order of the filter lists built below, and it differs
        /// from the order in All; it holds 12 binary categories, while All holds all 20.
        /// </summary>
        public static PresetGroupCategory[] AllBinary = new PresetGroupCategory[] { BinaryGerman, BinaryFrench, BinaryDutch, BinaryItalian, BinarySpanish, BinaryBooks, BinaryEroticImage, BinaryEroticVideo, BinaryGames, BinaryMusic, BinarySoftware, BinaryVideos };
        public static PresetGroupCategory[] AllText = new PresetGroupCategory[] { TextGerman, TextComputer, TextRecreation, TextCulture, TextPolitics, TextSports, TextBusiness, TextScience };

        /// <summary>
        /// Category id.
        /// </summary>
        private int id;

        /// <summary>
        /// Name.
        /// </summary>
        private string name;

        /// <summary>
        /// Icon for the category.
        /// </summary>
        private XImage icon;

        /// <summary>
        /// Hidden constructor.
        /// </summary>
        private PresetGroupCategory(int id, XImage icon) {
            // Static fields are set up in textual order, so the resources field must stay declared
            // above the category fields; otherwise this constructor would run before resources is
            // set.
            this.id = id;
            // The name is looked up once here and kept, so a resource change after startup does
            // not rename existing categories.
            name = GetNameByID(id);
            this.icon = icon;
        }

        /// <summary>
        /// Category id.
        /// </summary>
        public int ID {
            get { return id; }
        }

        /// <summary>
        /// Name.
        /// </summary>
        public string Name {
            get { return name; }
        }

        /// <summary>
        /// Icon for the category.
        /// </summary>
        public XImage Icon {
            get { return icon; }
        }

        /// <summary>
        /// To string.
        /// </summary>
        public override string ToString() {
            // Returning the name lets list controls show a category directly.
            return Name;
        }

        /// <summary>
        /// Returns the name of the category with the given id.
        /// </summary>
        public static string GetNameByID(int id) {
            // For example, id 14 looks up the key "cat_14".
            return resources.GetString("cat_" + id);
        }

        /// <summary>
        /// Returns the default category filters.
        /// </summary>
        public static System.Collections.Generic.List<NewsgroupFilter> GetCategoryFilterList() {
            System.Collections.Generic.List<NewsgroupFilter> list = new System.Collections.Generic.List<NewsgroupFilter>();
            // Non-language categories always pass, because IsDifferentLanguageCategory returns
            // false for them; a language category passes only when it matches the current
            // interface language.
            foreach (PresetGroupCategory cat in AllBinary) {
                if (!IsDifferentLanguageCategory(cat)) {
                    // The category's current name is passed as the filter's label.
                    list.Add(new NewsgroupFilterCategory(cat, cat.Name));
                }
            }
            return list;
        }

        /// <summary>
        /// Returns get filters for upload wizard.
        /// </summary>
        public static System.Collections.Generic.List<NewsgroupFilter> GetCategoryFilterListUpload() {
            System.Collections.Generic.List<NewsgroupFilter> list = new System.Collections.Generic.List<NewsgroupFilter>();
            foreach (PresetGroupCategory cat in AllBinary) {
                // Only Games, Music, Software and Videos get through, in that order, since
                // language, erotic and book categories are dropped.
                if (!IsLanguageCategory(cat) && !IsEroticCategory(cat) && cat != BinaryBooks) {
                    list.Add(new NewsgroupFilterCategory(cat, cat.Name));
                }
            }
            return list;
        }

        /// <summary>
        /// Returns whether the given category is a language category.
        /// </summary>
        public static bool IsLanguageCategory(PresetGroupCategory category) {
            // TextGerman counts as a language category even though it is not in AllBinary.
            return category == BinaryGerman ||
                category == BinaryFrench ||
                category == BinaryDutch ||
                category == BinaryItalian ||
                category == BinarySpanish ||
                category == TextGerman;
        }

        /// <summary>
        /// whether the given category is erotic.
        /// </summary>
        public static bool IsEroticCategory(PresetGroupCategory category) {
            // The same two categories that IsEroticCategory matches are also skipped by the upload
            // filter list.
            return category == BinaryEroticImage || category == BinaryEroticVideo;
        }


        /// <summary>
        /// Returns whether the given category is a different languages category.
        /// </summary>
        public static bool IsDifferentLanguageCategory(PresetGroupCategory category) {
            // The binary and text German categories are both tied to the German interface
            // language. For example, with French set, BinaryGerman returns true and is left out of
            // the filter list, while BinaryFrench returns false and is kept.
            if (category == BinaryGerman || category == TextGerman) {
                return Settings.LanguageID != Settings.LanguageID_German;
            } else if (category == BinaryFrench) {
                return Settings.LanguageID != Settings.LanguageID_French;
            } else if (category == BinaryDutch) {
                return Settings.LanguageID != Settings.LanguageID_Dutch;
            } else if (category == BinaryItalian) {
                return Settings.LanguageID != Settings.LanguageID_Italian;
            } else if (category == BinarySpanish) {
                return Settings.LanguageID != Settings.LanguageID_Spanish;
            }

            // Every category that is not tied to a language lands here, so it is never treated as
            // a different-language category.
            return false;
        }
    }
}
