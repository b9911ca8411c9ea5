/*
 * Configuration section with a required ServerGroup collection whose items appear as Server
 * elements, are created as ServerSection and are kept in a ServerCfgContainer keyed by Id.
 */
using System.Configuration;

namespace RALMETEC.Frame.Utils.Cfg
{
    public class ServerCfgSection : ConfigurationSection
    {
        [ConfigurationProperty("ServerGroup", IsRequired = true)]

        [ConfigurationCollection(
            typeof(ServerSection),
            AddItemName = "Server",
            CollectionType = ConfigurationElementCollectionType.AddRemoveClearMap)
        ]
        public ServerCfgContainer ServerGroup
        {
            get
            {
                return this["ServerGroup"] as ServerCfgContainer;
            }
            set
            {
                this["ServerGroup"] = value;
            }
        }
    }
}
