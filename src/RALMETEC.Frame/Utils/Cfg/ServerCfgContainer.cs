/*
 * Collection of ServerSection elements for the configuration system, keyed by each element's Id
 * for adding, removing and lookup.
 */
using System.Configuration;

namespace RALMETEC.Frame.Utils.Cfg
{
    public class ServerCfgContainer : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ServerSection();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return (element as ServerSection).Id;
        }
    }
}
