/*
 * Documents a global address list management agent. It reads the login user, login domain and
 * forest name from adma-configuration and emits them as Server, User and Domain under a
 * Configuration element.
 */
using System.Xml.Linq;

namespace OBNEVIK.Documenter.ManagementAgent
{
    public class AD_GAL : MaConfig
    {
        string domain;

        public AD_GAL()
        {
            this.Type = "Active Directory global address list (GAL)";
        }

        public override void InitializeConfigurationDetails(XElement configurationDetailsXml)
        {
            // No element is null-checked, so adma-configuration and all three of its children read
            // here must be present.
            user = configurationDetailsXml.Element("adma-configuration").Element("forest-login-user").Value;
            server = configurationDetailsXml.Element("adma-configuration").Element("forest-login-domain").Value;
            domain = configurationDetailsXml.Element("adma-configuration").Element("forest-name").Value;
        }

        public override XElement GetServerConfigurationContent()
        {
            return new XElement("Configuration",
                new XElement("Server", server),
                new XElement("User", user),
                new XElement("Domain", domain));
        }
    }
}
