/*
 * Picks one server configuration and one splash sprite from a serialized list, keyed by the dbid
 * value read through GetWebParam. Both overrides go through TryGetConfig and return null when it
 * fails, which happens when the dbid parameter is missing or when no entry matches it. In both
 * failure cases an error is logged.
 */
using IxvoNo.Configuration;
using IxvoNo.Helpers;
using UnityEngine;

namespace IxvoNo.Common {

    public class BuildConfigMultiServer : ClientConfig {
        [System.Serializable]
        struct Server
        {
            public string dbId;
            public Sprite brandLogoSprite;
            public ServerConfig serverConfig;
        }

        [SerializeField] Server[] servers;

        public override ServerConfig GetServerConfig() {
            if (TryGetConfig(out var server)) { return server.serverConfig; }
            return null;
        }

        public override Sprite GetSplashScreenSprite() {
            if (TryGetConfig(out var server)) { return server.brandLogoSprite; }
            return null;
        }

        bool TryGetConfig(out Server server) {
            if (!GetWebParam.TryGetValue("dbid", out var serverDbId)) 
            { 
                Debug.LogError("dbId parameter not found in query");
                server = default;
                return false;    
            }
            
            foreach (var s in servers)
            {
                // String == is an ordinal, case-sensitive match. If two entries share an id, the
                // first one in array order wins.
                if(s.dbId == serverDbId) {
                    server = s;
                    return true;
                }
            }

            Debug.LogError("dbId " + serverDbId + " bot found in servers list");
            server = default;
            return false;
        }
    }
}
