/*
 * Chooses the branding the app runs under and stores it in Partner.Instance, which ZalraDorConfig
 * reads. InitPartner maps a partner type code and a partner ID to the base ZalraDorPartner or one
 * of its nested brand subclasses, and for affiliate types also sets test and sign-up addresses on
 * the chosen instance. Each subclass constructor runs after the base one and overwrites the brand
 * fields, so any field it leaves alone, such as version, keeps the base value. GetCreateAccountURL
 * fills the '#' placeholder of a set sign-up address with Settings.PartnerID.
 */
using NntpApp.util;
using NntpApp.nntp;
using NntpApp.nntp.server;

namespace NntpApp.nntp {
    public class ZalraDorPartner : Partner {

        /// <summary>
        /// Type codes accepted by InitPartner; every name ending in SeltaRel selects the SeltaRel
        /// brand.
        /// </summary>
        public const char PartnerTypeZalraDor = 'u';
        public const char PartnerTypeSeltaRel = 't';
        public const char PartnerTypeElreren = 'a';
        public const char PartnerTypeVeltezo = 'w';
        public const char PartnerTypeVeltezoSeltaRel = 'x';
        public const char PartnerTypeMeltaLin = 'f';
        public const char PartnerTypeMeltaLinSeltaRel = 'g';

        private ZalraDorPartner() {
            this.windowTitle = "ZalraDor v{0}";
            this.icon = "zalrador.ico";
            this.linkTitle = null;
            this.linkURL = null;
            this.rewriteDisclaimer = null;
            this.showHybridLogo = true;
            this.appName = "ZalraDor";
            this.appNameLink = "ZalraDor";
            this.controllerPort = 42399;
            this.version = NntpAppVersion.Version;
        }

        /// <summary>
        /// Without a partner ID this is the built-in sign-up address. With one, a set address has
        /// every '#' replaced by the ID; otherwise the ID is added to the built-in address as the
        /// TD parameter.
        /// </summary>
        public override string GetCreateAccountURL() {
            if (StringUtil.IsEmpty(Settings.PartnerID))
                return "http://www.newsclient.example/index.cfm?bClient=1";

            if (StringUtil.IsNotEmpty(createAccountURL))
                return createAccountURL.Replace("#", Settings.PartnerID);
            return "http://www.newsclient.example/index.cfm?bClient=1&TD=" + Settings.PartnerID;
        }

        public override string GetCreateAccountExternalURL() {
            if (StringUtil.IsNotEmpty(createAccountExternalURL))
                return createAccountExternalURL;
            // When no external address was set, it is derived from the sign-up address by
            // replacing its bClient=1 parameter with dl=am.
            return GetCreateAccountURL().Replace("bClient=1", "dl=am");
        }

        public override string GetTestAccountURL() {
            // Unlike the sign-up address, the '#' placeholder and the leading '!' are returned
            // here as they are.
            if (testAccountURL == null)
                return "!http://www.newsclient.example/clientde/ClientServiceApp/createTrialAccount.cfm?pp_id=#";
            
            return testAccountURL;
        }

        /// <summary>
        /// Every brand in this file passes the base app name, since none of the nested subclasses
        /// override this.
        /// </summary>
        public override string TranslateAppName(string str, bool removeName) {
            return PartnerUtil.ReplaceAppName(str, removeName, "ZalraDor");
        }

        /// <summary>
        /// The SeltaRel type always gets the reseller brand. The base and Elreren types get it
        /// only for the listed partner IDs.
        /// </summary>
        private static bool IsSeltaRelPartnerID(char partnerType, string partnerID) {
            // Type 't' alone is enough, even with an empty ID.
            if (partnerType == PartnerTypeSeltaRel)
                return true;
            return (partnerType == PartnerTypeZalraDor || partnerType == PartnerTypeElreren) && 
                (partnerID == "394058" || partnerID == "399531" || partnerID == "399570" || partnerID == "400020" || partnerID == "400591" || partnerID == "400753" || partnerID == "400724");
        }

        /// <summary>
        /// Branches are tried in order and the first match wins. The SeltaRel check comes before
        /// the empty-ID check, so type 't' with no ID still gets SeltaRel, while any other type
        /// with no ID, even an affiliate one, gets the plain base brand with no addresses set. For
        /// example type 'a' with ID "376662" gets LanraroLoadPartner, and type 'a' with an unlisted
        /// ID falls through to the Elreren branch.
        /// </summary>
        public static void InitPartner(char partnerType, string partnerID) {
            if (IsSeltaRelPartnerID(partnerType, partnerID))
                Partner.Instance = new SeltaRelPartner();
            else if (StringUtil.IsEmpty(partnerID))
                Partner.Instance = new ZalraDorPartner();
            else if ((partnerType == PartnerTypeZalraDor || partnerType == PartnerTypeElreren) && "376662" == partnerID)
                Partner.Instance = new LanraroLoadPartner();
            else if ((partnerType == PartnerTypeZalraDor || partnerType == PartnerTypeElreren) && "388342" == partnerID)
                Partner.Instance = new ObrorixPartner();
            else if (partnerType == PartnerTypeVeltezo) {
                // Lorvevel only for this ID. Every other Veltezo partner keeps the base brand but
                // still uses the affiliate addresses below.
                if ("406789" == partnerID)
                    Partner.Instance = new LorvevelPartner();
                else
                    Partner.Instance = new ZalraDorPartner();
                Partner.Instance.SetTestAccountURL("http://www.affiliates-a.example/AF_TP/Rel/index.cfm?DL=CreateFree&ATP=#&Rst=UNXDE");
                Partner.Instance.SetCreateAccountURL("http://www.affiliates-a.example/AF_TP/rel/index.cfm?ATP=#&RST=UNXDE&bClient=1");
            } else if (partnerType == PartnerTypeVeltezoSeltaRel) {
                // The SeltaRel variants differ from their base entries only in brand and the
                // iSrc=22 parameter.
                Partner.Instance = new SeltaRelPartner();
                Partner.Instance.SetTestAccountURL("http://www.affiliates-a.example/AF_TP/Rel/index.cfm?DL=CreateFree&ATP=#&Rst=UNXDE&iSrc=22");
                Partner.Instance.SetCreateAccountURL("http://www.affiliates-a.example/AF_TP/rel/index.cfm?ATP=#&RST=UNXDE&bClient=1&iSrc=22");
            } else if (partnerType == PartnerTypeMeltaLin) {
                Partner.Instance = new ZalraDorPartner();
                Partner.Instance.SetTestAccountURL("http://www.affiliates-b.example/AF_TA/Rel/index.cfm?DL=CreateFree&TAD=#&Rst=UNXCOM");
                Partner.Instance.SetCreateAccountURL("http://www.affiliates-b.example/AF_TA/rel/index.cfm?ATP=#&RST=UNXDE&bClient=1");
            } else if (partnerType == PartnerTypeMeltaLinSeltaRel) {
                Partner.Instance = new SeltaRelPartner();
                Partner.Instance.SetTestAccountURL("http://www.affiliates-b.example/AF_TA/Rel/index.cfm?DL=CreateFree&TAD=#&Rst=UNXCOM&iSrc=22");
                Partner.Instance.SetCreateAccountURL("http://www.affiliates-b.example/AF_TA/rel/index.cfm?ATP=#&RST=UNXDE&bClient=1&iSrc=22");
            } else if (partnerType == PartnerTypeElreren) {
                // Elreren IDs that matched none of the cases above get the base brand with the
                // Elreren addresses.
                Partner.Instance = new ZalraDorPartner();
                Partner.Instance.SetTestAccountURL("http://www.newsclient.example/index.cfm?DL=CreateFree&TD=#");
                Partner.Instance.SetCreateAccountURL("http://www.newsclient.example/index.cfm?TD=#&bClient=1");
            } else
                Partner.Instance = new ZalraDorPartner();
        }

        /// <summary>
        /// SeltaRel brand: no {0} slot in its title, no hybrid logo, its own controller port and
        /// its own default test-account address.
        /// </summary>
        class SeltaRelPartner : ZalraDorPartner {
            public SeltaRelPartner() {
                this.windowTitle = "Usenet.to";
                this.icon = "seltarel.ico";
                this.linkTitle = null;
                this.linkURL = "http://www.reseller.example/";
                this.rewriteDisclaimer = "Usenet.to";
                this.showHybridLogo = false;
                this.appName = "Usenet.to";
                this.appNameLink = "Usenet.to";
                this.controllerPort = 42402;
                // The Veltezo and MeltaLin SeltaRel branches call SetTestAccountURL right after
                // this constructor runs.
                this.testAccountURL = "!http://www.newsclient.example/clientde/ClientServiceApp/createAccount22.cfm?pp_id=#";
            }
        }

        class LanraroLoadPartner : ZalraDorPartner {
            public LanraroLoadPartner() {
                // Keeps the {0} slot in the title and names the base app after its own name.
                this.windowTitle = "lanraro:load v{0} - powered by ZalraDor";
                this.icon = "lanraro.ico";
                this.linkTitle = "lanraro:load";
                this.linkURL = "http://go.portal.example/load/load";
                this.rewriteDisclaimer = null;
                this.showHybridLogo = true;
                this.appName = "lanraro:load";
                this.appNameLink = "lanraro load";
                this.controllerPort = 42400;
            }
        }

        class ObrorixPartner : ZalraDorPartner {
            public ObrorixPartner() {
                this.windowTitle = "ObroRix Pro";
                this.icon = "bit.ico";
                this.linkTitle = "ObroRix Pro";
                this.linkURL = "http://www.partner-c.example/pro.php";
                this.rewriteDisclaimer = null;
                this.showHybridLogo = true;
                this.appName = "GarraRen Pro";
                this.appNameLink = "GarraRen Pro";
                this.controllerPort = 42401;
            }
        }

		class LorvevelPartner : ZalraDorPartner {
            public LorvevelPartner() {
                this.windowTitle = "Lorvevel v{0}";
                this.icon = "lorvevel.ico";
                this.linkTitle = "Lorvevel";
                this.linkURL = "http://www.partner-d.example/downloads/";
                this.rewriteDisclaimer = null;
                this.showHybridLogo = true;
                this.appName = "Lorvevel";
                this.appNameLink = "Lorvevel";
                // The only brand in this file that sets splashScreen.
                this.splashScreen = "lorvevel_splash.png";
                // Same controller port as ObrorixPartner.
                this.controllerPort = 42401;
            }

        }


    }
}
