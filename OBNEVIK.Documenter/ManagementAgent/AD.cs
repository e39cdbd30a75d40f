/*
 * Documents an Active Directory management agent. InitializeConfigurationDetails reads the login
 * user, forest name, login domain and Exchange version from an adma-configuration element, and
 * InitializePreferredDomainControllers collects the preferred domain controllers.
 * GetServerConfigurationContent then writes the collected fields into a Configuration element.
 * Both initializers must run before GetServerConfigurationContent, because the domain controller
 * list is only created in InitializePreferredDomainControllers, and Select on a null list throws.
 */
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;

namespace OBNEVIK.Documenter.ManagementAgent
{
    public class AD : MaConfig
    {
        string domain;
        /// <summary>
        /// Stays null until InitializePreferredDomainControllers runs. After that it is a list,
        /// which is empty when no preferred-dcs element exists.
        /// </summary>
        List<string> preferredDomainControllers;
        string exchangeVersion;

        public AD() 
        {
            this.Type = "Active Directory Domain Services";
        }

        /// <summary>
        /// The adma-partition-data child must exist, because Element is called on it without a null
        /// check. Only preferred-dcs may be absent.
        /// </summary>
        protected override void InitializePreferredDomainControllers(XElement preferredDcXml)
        {
            if(preferredDcXml.Element("adma-partition-data").Element("preferred-dcs") != null)
                preferredDomainControllers = preferredDcXml.Element("adma-partition-data").Element("preferred-dcs").Elements("preferred-dc").Select(dc => dc.Value).ToList();
            else
                preferredDomainControllers = new List<string>();
        }

        public override void InitializeConfigurationDetails(XElement configurationDetailsXml)
        {
            // When the argument is null or lacks adma-configuration, nothing is assigned. The
            // fields keep their earlier values, and any that are null become empty elements in the
            // output.
            if (configurationDetailsXml != null && configurationDetailsXml.Element("adma-configuration") != null)
            {
                configurationDetailsXml = configurationDetailsXml.Element("adma-configuration");

                if (configurationDetailsXml.Element("forest-login-user") != null)
                {
                    user = configurationDetailsXml.Element("forest-login-user").Value;
                }
                else
                {
                    user = "User not found.";
                }

                if (configurationDetailsXml.Element("forest-name") != null)
                {
                    domain = configurationDetailsXml.Element("forest-name").Value;
                }
                else
                {
                    domain = "Domain not found.";
                }

                if (configurationDetailsXml.Element("forest-login-domain") != null)
                {
                    // The Server output carries the forest login domain, while Domain carries the
                    // forest name.
                    server = configurationDetailsXml.Element("forest-login-domain").Value;
                }
                else
                {
                    server = "Server not found.";
                }

                // Both levels are checked, so a cd-extension without an exchange-version child
                // also gets the placeholder text.
                if (configurationDetailsXml.Element("cd-extension") != null && configurationDetailsXml.Element("cd-extension").Element("exchange-version") != null)
                {
                    exchangeVersion = configurationDetailsXml.Element("cd-extension").Element("exchange-version").Value;
                }
                else
                {
                    exchangeVersion = "Exchange version not found.";
                }
            }
        }

        public override XElement GetServerConfigurationContent()
        {
            return new XElement("Configuration",
                new XElement("Server", server),
                new XElement("User", user),
                new XElement("Domain", domain),
                new XElement("Exchange-Version", exchangeVersion),
                new XElement("PreferredDomainControllers", preferredDomainControllers.Select(dc => new XElement("DomainController", dc))));
        }
    }
}
