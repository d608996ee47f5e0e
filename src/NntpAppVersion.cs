using System;

namespace NntpApp {
    public class NntpAppVersion {
        /// <summary>
        /// Shown in the base window title through ZalraDorPartner.
        /// </summary>
        public const String Version = "5.02";
    }
}
