/*
 * Documents a FIM Service management agent. It copies six connection settings from
 * fimma-configuration/connection-info into fields and emits them as child elements of a
 * Configuration element.
 */
using System;
using System.Xml.Linq;

namespace OBNEVIK.Documenter.ManagementAgent
{
    class FIM : MaConfig
    {
        string database;
        string authentication;
        string domain;
        string serviceHost;

        public FIM() 
        {
            this.Type = "FIM Service Management Agent";
        }

        public override void InitializeConfigurationDetails(XElement configurationDetailsXml)
        {
            // connection-info and each of the six children read below must exist. A missing
            // element gives null, and its Value access throws, while the fields assigned before it
            // keep their new values.
            XElement connectionInfo = configurationDetailsXml.Element("fimma-configuration").Element("connection-info");
            this.user = connectionInfo.Element("user").Value;
            this.server = connectionInfo.Element("server").Value;
            this.authentication = connectionInfo.Element("authentication").Value;
            this.database = connectionInfo.Element("databasename").Value;
            this.domain = connectionInfo.Element("domain").Value;
            this.serviceHost = connectionInfo.Element("serviceHost").Value;
        }

        public override XElement GetServerConfigurationContent()
        {
            return new XElement("Configuration",
                new XElement("Server", server),
                new XElement("User", user),
                new XElement("Domain", domain),
                new XElement("Authentication", authentication),
                new XElement("Database", database),
                new XElement("ServiceHost", serviceHost));
        }
    }
}
