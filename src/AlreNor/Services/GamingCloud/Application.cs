/*
 * Models a cloud-side game application record that round-trips through JSON, a fixed set of build
 * teams, and the splash-screen assets tied to each team. Application.Init fills fields from a JSON
 * object with per-field fallbacks, and ToJSON writes them back under flat keys, so a saved object
 * reloads through the same fallbacks. BuildTeam.LoadApplication fetches the selected Application
 * through ApplicationController. It then writes a fastlane Fastfile and Appfile to the working
 * directory, built from that application and the team's Apple account identifiers. Each BuildTeam
 * holds one SplashScreenTeam entry, which gives portrait and landscape image paths and a
 * background color.
 */
using System;
using System.Collections.Generic;
using AlreNor.Services.DevTools.Request;
using AlreNor.Tools.Extensions;
using UnityEngine;
using AlreNor.Libs.JSON;
using RSG;
using AlreNor.Services.DevTools.Cache;

namespace AlreNor.Services.GamingCloud
{
    public class Application : JSONBasedClass
    {
        public const string DATA_NAME = "application";

        public Application() 
        {
            // The type is qualified with global:: because this class is itself named Application
            // and would otherwise hide Unity's. The player version seeds VersionNumber, so Init's
            // "0.0.1" default only applies when Unity reports null.
            this.VersionNumber = global::UnityEngine.Application.version;
            // The dictionary is created here rather than in Init so that Init can clear and refill
            // the same instance on every call.
            this.ModulesConfig = new Dictionary<string, JSONObject>();
        }

        /// <summary>
        /// Chains to the parameterless constructor first so that VersionNumber and ModulesConfig
        /// exist before Init reads or clears them.
        /// </summary>
        public Application(JSONObject json):this() { Init(json); }    

        public string Name { get; private set; }
        public string Slug { get; private set; }       
        public string IconURL { get; private set; }
        public string OrgSlug { get; private set; }

        public string iOSAppId { get; private set; }
        public string AndroidAppId { get; private set; }
        public string VersionNumber { get; private set; }
        public int BuildNumber { get; private set; }
        public string KeyStoreName { get; set; }
        public string KeyStorePass { get; set; }

        public Dictionary<string, JSONObject> ModulesConfig { get; private set; }

        /// <summary>
        /// Repeated calls update the object in place. iOSAppId, AndroidAppId, VersionNumber and
        /// BuildNumber keep their previous values when their keys are absent and only fall back to
        /// defaults if those values are still null. The keystore fields instead reset to empty
        /// whenever their keys are missing.
        /// </summary>
        public override void Init(JSONObject json)
        {
            // A null argument is treated as an empty object, so every field takes its fallback.
            if (json == null) json = new JSONObject();
            this.Name = json["name"];
            this.Slug = json["slug"];
            this.IconURL = json["icon_url"];
            // Prefers a nested organization.slug, otherwise the flat orgSlug key that ToJSON
            // writes, so both shapes load.
            this.OrgSlug = json["organization"] != null && json["organization"]["slug"] != null ? json["organization"]["slug"] : json["orgSlug"];
            this.iOSAppId = json["iosAppId"] != null ? json["iosAppId"].AsString : iOSAppId ?? string.Empty;
            // With no key and no earlier value, the id is built from the slugs: OrgSlug "studio"
            // and Slug "puzzle" give "com.studio.puzzle". OrgSlug is assigned above, so this
            // default sees the new value.
            this.AndroidAppId = json["androidAppId"] != null ? json["androidAppId"].AsString : AndroidAppId ?? "com." + OrgSlug +"."+Slug;
            this.VersionNumber = json["versionNumber"] != null ? json["versionNumber"].AsString : VersionNumber ?? "0.0.1";
            this.BuildNumber = json["buildNumber"] != null ? json["buildNumber"].AsInt : this.BuildNumber;
            this.KeyStoreName = json["keystoreName"] != null ? json["keystoreName"].AsString : string.Empty;
            this.KeyStorePass = json["keystorePass"] != null ? json["keystorePass"].AsString : string.Empty;

            // Clearing first means modules missing from this JSON are dropped rather than merged
            // with earlier ones.
            this.ModulesConfig.Clear();

            foreach (string name in json["modules"].Keys)
            {
                // Each module's config is kept as its JSON object, keyed by module name.
                ModulesConfig[name] = json["modules"].AsObject[name].AsObject;
            }
        }

        /// <summary>
        /// Writes orgSlug rather than a nested organization object; Init accepts either shape.
        /// </summary>
        public override JSONObject ToJSON()
        {
            return new JSONObject()
            {
                { "name", this.Name },
                { "slug", this.Slug },
                { "orgSlug", this.OrgSlug },
                { "iosAppId", this.iOSAppId },
                { "androidAppId", this.AndroidAppId },
                { "versionNumber", this.VersionNumber },
                { "buildNumber", this.BuildNumber },
                { "icon_url", this.IconURL },
                { "keystoreName", this.KeyStoreName },
                { "keystorePass", this.KeyStorePass },
                { "modules", ModulesConfig.ConvertToJSON() }
            };
        }

        public void UpdateUnitySetting()
        {
        }

        /// <summary>
        /// The slug is the page index whatever key is passed.
        /// </summary>
        public override string GetPageIndex(string pageIndexKey = "")
        {
            return Slug;
        }

        /// <summary>
        /// Packs the version into one integer as major*1000000 + minor*10000 + patch*100 + build.
        /// For example, "1.5.2" with BuildNumber 3 gives 1000000 + 50000 + 200 + 3 = 1050203. The
        /// fields stay separate only while minor, patch and build are each below 100.
        /// </summary>
        public Int32 GetAndroidVersionCode() {
            string[] v = VersionNumber.Split('.'); //MAJOR.MINOR.PATCH 1.5.2 
            // Anything other than exactly three dot-separated parts, such as "1.5", throws here; a
            // non-numeric part makes int.Parse throw instead.
            if (v.Length != 3) throw new SystemException("Your Version Number should be M.m.b (3 digits).");

            int major = int.Parse(v[0]) * 1000000;
            int minor = int.Parse(v[1]) * 10000;
            int path = int.Parse(v[2]) * 100;
            int build = BuildNumber;
            return major + minor + path + build;
        }
    }
    /// <summary>
    /// Enum-like class: instances exist only as the private static fields below, and callers reach
    /// them through orderedList, FindBuildTeam or GetDictionary.
    /// </summary>
    public class BuildTeam
    {
        #region enum
        static readonly BuildTeam MindyBlack = new BuildTeam("Alex Sample", "alex", "alex.sample@mail.example", "ITC_TEAM_ID_1", "TEAM_ID_1", SplashScreenTeam.MindyBlack);
        static readonly BuildTeam AmandaLee = new BuildTeam("Sam Example", "sam", "sam.example@mail.example", "ITC_TEAM_ID_2", "TEAM_ID_2", SplashScreenTeam.AmandaLee);
        static readonly BuildTeam PeldeLix = new BuildTeam("PeldeLix", "team.one@mail.example", "ITC_TEAM_ID_3", "TEAM_ID_3", SplashScreenTeam.PeldeLix);
        static readonly BuildTeam AlreNor = new BuildTeam("ALRENOR", "team.two@mail.example", "ITC_TEAM_ID_4", "TEAM_ID_4", SplashScreenTeam.AlreNor);

        /// <summary>
        /// Declared after the instances because static initialization runs in textual order, so the
        /// list is filled with non-null entries. This order is what FindBuildTeam scans and
        /// GetDictionary yields.
        /// </summary>
        public static readonly List<BuildTeam> orderedList = new List<BuildTeam> { MindyBlack, AmandaLee, PeldeLix, AlreNor };
        #endregion

        /// <summary>
        /// Derives BuildCompany from the name by lowercasing it and removing spaces, so "Team One"
        /// becomes "teamone".
        /// </summary>
        private BuildTeam(string name, string appleId, string itcTeamId, string teamId, SplashScreenTeam splashScreen) : this(name, string.Join(string.Empty, name.ToLower().Split(' ')), appleId, itcTeamId, teamId, splashScreen) { }
        private BuildTeam(string name, string buildCompany, string appleId, string itcTeamId, string teamId, SplashScreenTeam splashScreen)
        {
            AppleId = appleId;
            ItcTeamId = itcTeamId;
            TeamId = teamId;
            Name = name;
            BuildCompany = buildCompany;
            SplashScreen = splashScreen;
        }

        public string AppleId { get; private set; }
        public string ItcTeamId { get; private set; }
        public string TeamId { get; private set; }
        public string Name { get; private set; }
        public string BuildCompany { get; private set; }

        public SplashScreenTeam SplashScreen { get; private set; }
        /// <summary>
        /// Matches names exactly and case-sensitively, returning the first team found, or null when
        /// none matches.
        /// </summary>
        public static BuildTeam FindBuildTeam(string name)
        {
            foreach (BuildTeam team in orderedList)
            {
                if (string.Equals(name, team.Name)) return team;
            }
            return null;
        }

        /// <summary>
        /// Maps each team name to itself; Add would throw if two teams shared a name.
        /// </summary>
        public static Dictionary<string, string> GetDictionary()
        {
            Dictionary<string, string> list = new Dictionary<string, string>();

            foreach (BuildTeam team in orderedList)
            {
                list.Add(team.Name, team.Name);
            }
            return list;
        }

        // Fast Lane
        static string AppFilePath = "fastlane/Appfile";
        /// <summary>
        /// These paths are relative, so the files land under the process's current directory.
        /// </summary>
        static string FastFilePath = "fastlane/Fastfile";
        static string FastFileDir = "fastlane";

        /// <summary>
        /// Resolves true after both files are written and false when the promise chain is rejected,
        /// because Catch turns a rejection into false instead of passing it on.
        /// </summary>
        public IPromise<bool> LoadApplication()
        {
            return ApplicationController.GetSelectedApplication(true)
                .Then((application) =>
                {
                    CreateFastLaneFiles(application);
                    return true;
                })
                .Catch((err) => { return false; });
        }

        /// <summary>
        /// The directory must exist before either WriteAllText call, since writing into a missing
        /// folder fails.
        /// </summary>
        void CreateFastLaneFiles(Application application)
        {
            // Create directory if not existing
            if (!System.IO.Directory.Exists(FastFileDir)) System.IO.Directory.CreateDirectory(FastFileDir);

            CreateFastFile(application);
            CreateAppFile(application.AndroidAppId);
        }

        void CreateFastFile(Application app)
        {
            var stringBuilder = new System.Text.StringBuilder();

            // The iOS beta lane creates the app, sets up signing, builds the Xcode project under
            // Builds/iOS and uploads to TestFlight. The Android beta lane runs a Gradle release
            // build under Builds/Android/<Name> and uploads to the Play Store internal track.
            // app.Name is used as both the Gradle project folder and the APK file name.
            stringBuilder.AppendLine("default_platform(:ios)")
                .AppendLine(string.Empty)
                .AppendLine("platform :ios do")
                    .AppendLine("\tlane :beta do")
                    .AppendLine("\t\tproduce(")
                    .AppendFormat("\t\t\tapp_name: \"{0}\"\n", app.Name)
                    .AppendLine("\t\t)")
                    .AppendLine("\t\tenable_automatic_code_signing(")
                    .AppendLine("\t\t\tpath: \"./Builds/iOS/Unity-iPhone.xcodeproj\"")
                    .AppendLine("\t\t)")
                    .AppendLine("\t\tget_certificates")
                    .AppendLine("\t\tget_provisioning_profile")
                    .AppendLine("\t\tbuild_app(")
                        .AppendLine("\t\t\tscheme: \"Unity-iPhone\",")
                        .AppendLine("\t\t\tproject: \"./Builds/iOS/Unity-iPhone.xcodeproj\",")
                        .AppendLine("\t\t\txcargs: \"-allowProvisioningUpdates\"")
                    .AppendLine("\t\t)")
                    .AppendLine("\t\tupload_to_testflight(")
                        .AppendLine("\t\t\tskip_waiting_for_build_processing: true")
                    .AppendLine("\t\t)")
                    .AppendLine("\tend")
               .AppendLine("end")
               .AppendLine(string.Empty)
               .AppendLine(string.Empty)
               .AppendLine("platform :android do")
                    .AppendLine("\tlane :beta do")
                    .AppendLine("\t\tgradle(")
                        .AppendLine("\t\t\tproject_dir: './Builds/Android/" +app.Name+"',")
                        .AppendLine("\t\t\ttask: 'assemble',")
                        .AppendLine("\t\t\tbuild_type: 'Release',")
                        .AppendLine("\t\t\tproperties: {")
                            .AppendLine("\t\t\t\t\"android.injected.signing.store.file\" => \""+ "/Users/builder/.jenkins/workspace/AndroidKeyStore/GameKeystore.keystore" +"\",")
                            .AppendLine("\t\t\t\t\"android.injected.signing.store.password\" => \"KEYSTORE_PASSWORD\",")
                            .AppendLine("\t\t\t\t\"android.injected.signing.key.alias\" => \""+ app.KeyStoreName +"\",")
                            .AppendLine("\t\t\t\t\"android.injected.signing.key.password\" => \""+ app.KeyStorePass +"\"")
                        .AppendLine("\t\t\t}")
                    .AppendLine("\t\t)")
                    .AppendLine("\t\tupload_to_play_store(")
                        .AppendLine("\t\t\ttrack: 'internal',")
                        .AppendLine("\t\t\tpackage_name: '"+app.AndroidAppId+"',")
                        .AppendLine("\t\t\tapk: './Builds/Android/"+ app.Name + "/build/outputs/apk/release/"+ app.Name + "-release.apk',")
                        .AppendLine("\t\t\tjson_key: '/Users/builder/Documents/Certificates/Alrenor-Android/android-key.json'")
                    .AppendLine("\t\t)")
                    .AppendLine("\tend")
                .AppendLine("end");

            // Overwrites any existing Fastfile.
            System.IO.File.WriteAllText(FastFilePath, stringBuilder.ToString());
        }

        /// <summary>
        /// Writes the Appfile that fastlane reads for identity: the identifier passed in plus this
        /// team's Apple ID and team ids. CreateFastLaneFiles passes AndroidAppId, so both platforms
        /// use one identifier.
        /// </summary>
        void CreateAppFile(string appId)
        {
            var stringBuilder = new System.Text.StringBuilder();
            stringBuilder.AppendFormat("app_identifier(\"{0}\")\n", appId);
            stringBuilder.AppendFormat("apple_id(\"{0}\")\n", AppleId);
            stringBuilder.AppendFormat("itc_team_id(\"{0}\")\n", ItcTeamId);
            stringBuilder.AppendFormat("team_id(\"{0}\")\n", TeamId);

            System.IO.File.WriteAllText(AppFilePath, stringBuilder.ToString());
        }
    }
    /// <summary>
    /// Splash images per team; the constructor is private, so only the static instances below
    /// exist.
    /// </summary>
    public class SplashScreenTeam
    {
        private SplashScreenTeam(string portraitPath, string landscapePath, Color backgroundColor)
        {
            // File names are resolved under the project's splash-screen asset folder.
            PortraitPath = "Assets/Shell/Sources/SplashScreens/" + portraitPath;
            LandscapePath = "Assets/Shell/Sources/SplashScreens/" + landscapePath;
            BackgroundColor = backgroundColor;
        }
        public string PortraitPath { get; private set; }
        public string LandscapePath { get; private set; }
        public Color BackgroundColor { get; private set; }

        public static SplashScreenTeam PeldeLix = new SplashScreenTeam("PeldeLix.png", "PeldeLix.png", Color.white);
        public static SplashScreenTeam AmandaLee = new SplashScreenTeam("SamExample.png", "SamExample.png", Color.black);
        public static SplashScreenTeam MindyBlack = new SplashScreenTeam("AlexSample.png", "AlexSample.png", Color.black);
        public static SplashScreenTeam AlreNor = new SplashScreenTeam("AlreNor.png", "AlreNor.png", Color.black);
    }
}
