/*
 * Documents a SQL Server management agent. It reads seven connection settings from
 * oledbma-configuration/connection-info and emits them, in a fixed order, as children of a
 * Configuration element.
 */
using System;
using System.Xml.Linq;

namespace OBNEVIK.Documenter.ManagementAgent
{
    class MSSQL : MaConfig
    {
        string authentication;
        string provider;
        string database;
        string table;
        string domain;

        public MSSQL() 
        {
            this.Type = "SQL Server";
        }

        public override void InitializeConfigurationDetails(XElement configurationDetailsXml)
        {
            // Each element is read without a null check, so the configuration must contain every
            // child named here. A missing one throws at its Value access, after the earlier fields
            // have already been set.
            XElement connectionInfo = configurationDetailsXml.Element("oledbma-configuration").Element("connection-info");
            this.user = connectionInfo.Element("user").Value;
            this.server = connectionInfo.Element("server").Value;
            this.authentication = connectionInfo.Element("authentication").Value;
            this.provider = connectionInfo.Element("provider").Value;
            this.database = connectionInfo.Element("databasename").Value;
            this.table = connectionInfo.Element("tablename").Value;
            this.domain = connectionInfo.Element("domain").Value;
        }

        public override XElement GetServerConfigurationContent()
        {
            // The output order differs from the read order: Domain follows User, and Provider
            // comes last.
            return new XElement("Configuration",
                new XElement("Server", server),
                new XElement("User", user),
                new XElement("Domain", domain),
                new XElement("Authentication", authentication),
                new XElement("Database", database),
                new XElement("Table", table),
                new XElement("Provider", provider));
        }
    }
}
