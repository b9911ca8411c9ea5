/*
 * Exposes the attributes of one server element as string properties, each stored in and read from
 * the ConfigurationElement indexer under the same attribute name. Port and Protocol are kept as
 * text, so turning them into a number or a protocol choice is left to the code that reads them.
 */
using System.Configuration;

namespace RALMETEC.Frame.Utils.Cfg
{
    /// <summary>
    /// ServerGroupCfg 中的一个服务器：&lt;Server Id="" Name="" Host="" Port="" Protocol="TCP" /&gt;
    /// </summary>
    public class ServerSection : ConfigurationElement
    {
        /// <summary>
        /// Id is required, so loading a configuration where this element has no Id fails with a
        /// configuration error; the other attributes may be left out.
        /// </summary>
        [ConfigurationProperty("Id", IsKey = true, IsRequired = true)]
        public string Id
        {
            get { return this["Id"] as string; }
            set { this["Id"] = value; }
        }

        [ConfigurationProperty("Name")]
        public string Name
        {
            get { return this["Name"] as string; }
            set { this["Name"] = value; }
        }

        [ConfigurationProperty("Host")]
        public string Host
        {
            get { return this["Host"] as string; }
            set { this["Host"] = value; }
        }

        [ConfigurationProperty("Port")]
        public string Port
        {
            get { return this["Port"] as string; }
            set { this["Port"] = value; }
        }

        [ConfigurationProperty("Protocol")]
        public string Protocol
        {
            get { return this["Protocol"] as string; }
            set { this["Protocol"] = value; }
        }
    }
}
