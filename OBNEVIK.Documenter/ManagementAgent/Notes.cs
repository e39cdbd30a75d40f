/*
 * Models a Lotus Notes management agent: the constructor sets its display type, the private
 * configuration supplies the user id and server, and GetServerConfigurationContent returns them as
 * a Configuration element.
 */
using System.Xml.Linq;

namespace OBNEVIK.Documenter.ManagementAgent
{
    /// <summary>
    /// Lotus Notes connectors
    /// </summary>
    public class Notes : MaConfig
    {
        public Notes( )
        {
            // The loader replaces Type only when the exported ma-data has an ma_listname element,
            // so this value is kept when that element is absent.
            Type = "Lotus Notes";
        }

        public override void InitializeConfigurationDetails( XElement configurationDetailsXml )
        {
            // The userid and server children must both exist, because reading .Value of a missing
            // element throws.
            user = configurationDetailsXml.Element( "userid" ).Value;
            server = configurationDetailsXml.Element( "server" ).Value;
        }

        public override XElement GetServerConfigurationContent( )
        {
            return new XElement( "Configuration",
                    new XElement( "Server", server ),
                    new XElement( "User", user ) );
        }
    }
}
