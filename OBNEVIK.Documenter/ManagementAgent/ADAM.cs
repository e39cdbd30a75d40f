/*
 * Documents an Active Directory Lightweight Directory Services management agent. It copies the
 * login user, forest name, login domain and port from adma-configuration into fields and writes
 * them out as a Configuration element.
 */
using System;
using System.Xml.Linq;

namespace OBNEVIK.Documenter.ManagementAgent
{
    public class ADAM : MaConfig
    {
        string domain;
        string port;

        public ADAM() 
        {
            this.Type = "Active Directory Lightweight Directory Services";
        }

        public override void InitializeConfigurationDetails(XElement configurationDetailsXml)
        {
            // Every element read here is required: if one is missing, Element returns null and the
            // following Value access throws. Server takes the forest name and Domain takes the
            // login domain.
            XElement admaConfiguration = configurationDetailsXml.Element("adma-configuration");
            this.user = admaConfiguration.Element("forest-login-user").Value;
            this.server = admaConfiguration.Element("forest-name").Value;
            this.domain = admaConfiguration.Element("forest-login-domain").Value;
            this.port = admaConfiguration.Element("forest-port").Value;
        }

        public override XElement GetServerConfigurationContent()
        {
            return new XElement("Configuration",
                new XElement("Server", server),
                new XElement("User", user),
                new XElement("Domain", domain),
                new XElement("Port", port));
        }
    }
}
