/*
 * Converts the portal policy export into generatedPolicies.xml in the same directory. The
 * constructor does all the work and keeps no state: each ResourceManagementObject becomes a
 * PolicyObject, and the rendered results are collected under a PolicyConfig root. If the source
 * file does not exist, nothing is written.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace OBNEVIK.Documenter.Portal
{
    class PolicyConfig
    {

        ///<summary>
        ///Reads in the policy.xml file and generates a generatedPolicies.xml file for use in displaying the check policy html site
        ///</summary>
        public PolicyConfig( string policyConfigFile, string path )
        {


            string serverPolicyConfig = Path.Combine( path, policyConfigFile );


            if( File.Exists( serverPolicyConfig ) )
            {
                XElement policyConfig = new XElement( "PolicyConfig" );
                XDocument generatedPolicies = new XDocument();


                // This regex tests the file name only, is case-sensitive, and lets the dot match
                // any character; when it does not match, an empty PolicyConfig root is still
                // saved.
                if( Regex.IsMatch( policyConfigFile, "policy.xml" ) )
                {
                    XElement file = XDocument.Load( serverPolicyConfig ).Root;

                    // The chained Elements calls collect the ResourceManagementObject children of
                    // every ExportObject under the root.
                    foreach( XElement obj in file.Elements( "ExportObject" ).Elements( "ResourceManagementObject" ) )
                    {
                        PolicyObject polObj = new PolicyObject( );

                        polObj.ObjectType = obj.Element( "ObjectType" ).Value;
                        polObj.ObjectIdentifier = obj.Element( "ObjectIdentifier" ).Value;

                        foreach( XElement att in obj.Element( "ResourceManagementAttributes" ).Elements( "ResourceManagementAttribute" ) )
                        {
                            // Single values come from Value. Otherwise the Value of Values joins
                            // the text of all its descendants with no separator, so children "a"
                            // and "b" give "ab". If both are missing, this throws.
                            if( att.Element( "Value" ) != null )
                            {
                                // An AttributeName repeated within one object makes Add throw.
                                polObj.Attributes.Add( att.Element( "AttributeName" ).Value, att.Element( "Value" ).Value );
                            }
                            else
                            {
                                polObj.Attributes.Add( att.Element( "AttributeName" ).Value, att.Element( "Values" ).Value );
                            }
                        }

                        policyConfig.Add( polObj.GetContent( ) );
                    }

                }

                generatedPolicies.Add( policyConfig );
                // Any existing generatedPolicies.xml is overwritten.
                generatedPolicies.Save( Path.Combine( path, "generatedPolicies.xml" ) );
            }

        }
    }
}
