/*
 * Reads nothing from its input and always emits an empty Configuration element. Its constructor
 * sets no Type.
 */
using System.Xml.Linq;

namespace OBNEVIK.Documenter.ManagementAgent
{
    public class Extensible2 : MaConfig
    {
        public Extensible2() 
        {
        }

        public override void InitializeConfigurationDetails(XElement configurationDetailsXml)
        {
        }

        public override XElement GetServerConfigurationContent()
        {
            return new XElement("Configuration");
        }
    }
}
