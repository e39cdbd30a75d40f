/*
 * Documents a Novell eDirectory management agent. It records the default login user and server and
 * emits them as Server and User under a Configuration element.
 */
using System;
using System.Xml.Linq;

namespace OBNEVIK.Documenter.ManagementAgent
{
    public class eDirectory : MaConfig
    {
        public eDirectory() 
        {
            this.Type = "Novell eDirectory";
        }

        public override void InitializeConfigurationDetails(XElement configurationDetailsXml)
        {
            // Unlike the other agents, these settings are read straight from the passed element,
            // with no wrapping configuration element, and both must be present.
            this.user = configurationDetailsXml.Element("default-login-user").Value;
            this.server = configurationDetailsXml.Element("default-server").Value;
        }

        public override XElement GetServerConfigurationContent()
        {
            return new XElement("Configuration",
                new XElement("Server", server),
                new XElement("User", user));
        }
    }
}
