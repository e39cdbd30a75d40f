/*
 * Documents a delimited text file management agent. InitializeConfigurationDetails pulls the
 * sample file name, anchor, delimiter and text qualifier out of an MAConfig element.
 * GetServerConfigurationContent writes them into a Configuration element and leaves out
 * TextQualifier when none was set.
 */
using System;
using System.Xml.Linq;

namespace OBNEVIK.Documenter.ManagementAgent
{
    class Delimited : MaConfig
    {
        string template;
        string anchor;
        char delimiter;
        char textQualifier;

        public Delimited() 
        {
            this.Type = "Delimited text file";
        }

        public override void InitializeConfigurationDetails(XElement configurationDetailsXml)
        {
            XElement maConfig = configurationDetailsXml.Element("MAConfig");
            template = maConfig.Element("ui-data").Element("xmlwizard").Element("properties").Element("sample_file").Value;
            anchor = maConfig.Element("importing").Element("anchor").Value;
            // The delimiter is stored as a numeric character code, so a value of 9 becomes a tab
            // character. A non-numeric value makes int.Parse throw.
            delimiter = Convert.ToChar(int.Parse(maConfig.Element("delimited_format").Element("delimiter").Value));

            int tq = int.Parse(maConfig.Element("delimited_format").Element("text_qualifier").Value);
            // A code of 0 means there is no qualifier, so textQualifier keeps its default of the
            // null character.
            if (tq != 0) { textQualifier = Convert.ToChar(tq); }
            
        }

        public override XElement GetServerConfigurationContent()
        {
            // Testing against 0 relies on the default that InitializeConfigurationDetails leaves
            // in place when text_qualifier was 0.
            if (textQualifier != 0)
            {
                return new XElement("Configuration",
                    new XElement("Template", template),
                    new XElement("Anchor", anchor),
                    new XElement("Delimiter", delimiter),
                    new XElement("TextQualifier", textQualifier));
            }
            else
            {
                return new XElement("Configuration",
                    new XElement("Template", template),
                    new XElement("Anchor", anchor),
                    new XElement("Delimiter", delimiter));
            }
        }
    }
}
