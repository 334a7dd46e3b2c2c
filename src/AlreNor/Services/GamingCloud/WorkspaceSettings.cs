using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Tools.Extensions;
using AlreNor.Tools.Unity;
using RSG;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.GamingCloud
{
    public class WorkspaceSettings : JSONBasedClass
    {
        public const string CACHE_KEY = "WORKSPACE_SETTINGS";
        public const string FILE_PATH = "workspace_settings.json";

        public enum ENVIRONMENT { STAGE = 0, PRODUCTION = 1, LOCAL = 2 };
        public ENVIRONMENT Environment { get; private set; }
        public string LocalIP { get; private set; }
        public int RequestTimeout { get; private set; }
        public List<string> CustomSymbols { get; private set; }

        public string BuildTeamName { get; private set; }
        
        public WorkspaceSettings()
        {
            this.Environment = ENVIRONMENT.STAGE;
            this.RequestTimeout = 5000;
            this.LocalIP = string.Empty;
            this.CustomSymbols = new List<string>();
        }

        public WorkspaceSettings(JSONObject json) : this()
        {
            this.Init(json);
        }

        public static IPromise<WorkspaceSettings> Get()
        {
            WorkspaceSettings settings = DataCache.GetOne<WorkspaceSettings>(CACHE_KEY);
            if (settings != null)
                return Promise<WorkspaceSettings>.Resolved(settings);

            return StreamingAssets.GetObject(FILE_PATH)
                .Catch(error => Promise<JSONObject>.Resolved(null))
                .Then(json => {
                    settings = new WorkspaceSettings(json != null ? json.AsObject : null);
                    settings.Save();
                    
                    return Promise<WorkspaceSettings>.Resolved(settings);
                });
        }

        public override void Init(JSONObject json)
        {
            if (json == null)
                return;

            foreach (ENVIRONMENT env in this.Environment.GetEnumValues())
            {
                if (env.ToString() != json["environment"].AsString)
                    continue;

                this.Environment = env;
                break;
            }

            if (json["localIP"] != null)
                this.LocalIP = json["localIP"];
            
            if (json["requestTimeout"] != null)
                this.RequestTimeout = json["requestTimeout"].AsInt;

            if (json["buildTeamName"] != null)
                this.BuildTeamName = json["buildTeamName"];

            if (json["customSymbols"].AsArray != null) {
                this.CustomSymbols.Clear ();
                JSONArray customSymbols = json ["customSymbols"].AsArray;
                for (int i = 0; i < customSymbols.Count; i++) {
                    this.CustomSymbols.Add (customSymbols [i].AsString);
                }
            }
        }

        public override JSONObject ToJSON()
        {
            JSONObject json = new JSONObject();
            json["environment"] = this.Environment.ToString();
            json["requestTimeout"] = this.RequestTimeout;
            json.Add ("buildTeamName", this.BuildTeamName);

            JSONArray array = new JSONArray();
            foreach (string symbol in this.CustomSymbols) {
                array.Add (symbol);
            }
            json.Add ("customSymbols", array);

            if (this.LocalIP != null)
                json["localIP"] = this.LocalIP;

            return json;
        }

        public IPromise Save(JSONObject json = null)
        {
            if (json != null)
                this.Init(json);

            return SymbolsManager.Get().Then(delegate(SymbolsManager symbolsManager) {
                symbolsManager.SetDependentSymbol("ENVIRONMENT", this.GetEnvironmentSymbol());

                if (json != null && json["customSymbols"] != null && json["customSymbols"].AsObject != null) {
                    JSONObject customSymbols = json ["customSymbols"].AsObject;
                    foreach (string symbol in this.CustomSymbols) {
                        if (customSymbols [symbol] == null) {
                            symbolsManager.RemoveIndependentSymbol (symbol);
                        }
                    }
                    this.CustomSymbols.Clear ();   
                    foreach (string symbol in customSymbols.Keys) {                                                
                        this.CustomSymbols.Add (symbol);
                        symbolsManager.AffectIndependentSymbol (symbol, customSymbols[symbol].AsBool);
                    }
                }
            
                DataCache.CacheOne<WorkspaceSettings>(CACHE_KEY, this, -1L, TIME_UNIT.Milliseconds, true);
                StreamingAssets.SaveObject(FILE_PATH, this.ToJSON());                                
                symbolsManager.Save();
            });
        }

        private string GetEnvironmentSymbol()
        {
            switch (this.Environment)
            {
                case ENVIRONMENT.LOCAL: return "MJ_LOCAL";
                case ENVIRONMENT.STAGE: return "MJ_STAGE";
                case ENVIRONMENT.PRODUCTION: return "MJ_PRODUCTION";
                default: return String.Empty;
            }
        }

        public static ENVIRONMENT GetEnvironment()
        {   
#if MJ_LOCAL
            return ENVIRONMENT.LOCAL;
#elif MJ_STAGE
            return ENVIRONMENT.STAGE;
#else
            return ENVIRONMENT.PRODUCTION;
#endif
        }

        public string GetUrl(ENVIRONMENT? environment = null)
        {   
            string url = "https://";

            if (!environment.HasValue)
                environment = this.Environment;

            if (environment == ENVIRONMENT.LOCAL)
                url = "http://" + this.LocalIP + ":3000";
            else if (environment == ENVIRONMENT.STAGE)
                url += "stage.api.gamebackend.example";
            else if (environment == ENVIRONMENT.PRODUCTION)
                url += "api.gamebackend.example";
            else
                throw new Exception("You have to specifie your environment in the AlreNor Admin Editor Settings Window.");

            return url;
        }
    }
}
