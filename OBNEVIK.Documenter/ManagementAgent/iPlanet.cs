/*
 * Documents an iPlanet directory management agent. It reads the default login user, server and
 * port from ipma-configuration and emits them as Server, User and Port under a Configuration
 * element.
 */
using System.Xml.Linq;

namespace OBNEVIK.Documenter.ManagementAgent
{
    public class iPlanet : MaConfig
    {
        /// <summary>
        /// Both methods in this class read and write these fields declared here.
        /// </summary>
        string server;
        string port;
        string user;

        public iPlanet() 
        {
            this.Type = "Oracle (previously Sun) directory servers";
        }

        public override void InitializeConfigurationDetails(XElement configurationDetailsXml)
        {
            user = configurationDetailsXml.Element("ipma-configuration").Element("default-login-user").Value;
            server = configurationDetailsXml.Element("ipma-configuration").Element("default-server").Value;
            port = configurationDetailsXml.Element("ipma-configuration").Element("default-port").Value;
        }

        public override XElement GetServerConfigurationContent()
        {
            return new XElement("Configuration",
                new XElement("Server", server),
                new XElement("User", user),
                new XElement("Port", port));
        }
    }
}
