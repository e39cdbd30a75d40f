#region Usings
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using OBNEVIK.JobConfiguration;

using OBNEVIK.Documenter.ManagementAgent;
using OBNEVIK.Documenter.Metaverse;
using OBNEVIK.Documenter.Portal;

#endregion

namespace OBNEVIK.Documenter
{
    /// <summary>
    /// Collects the exported server configuration into one object whose GetContent produces the
    /// documentation XML.
    /// </summary>
    public class Documentation
    {

        #region Variable declarations

        /// <summary>
        /// Keyed by management agent id, compared case-insensitively, so an id spelled with
        /// different case in another file still finds its agent.
        /// </summary>
        public Dictionary<string, MaConfig> ManagementAgents { get; private set; }
        /// <summary>
        /// Maps agent name to agent id, also case-insensitive; a second agent with the same name
        /// makes Add throw while loading.
        /// </summary>
        public Dictionary<string, string> idMapping { get; private set; }
        /// <summary>
        /// Names come from idMapping, so the list is empty until loadConfiguration has read at
        /// least one agent file.
        /// </summary>
        public List<string> ManagementAgentNames { get { return idMapping.Keys.ToList<string>(); } }
        public XElement MvSchema { get; private set; }

        private MetaverseConfig metaverseConfig;
        private XElement xmlRunConfig;

        #endregion

        #region Constructors and Initializers

        /// <summary>
        /// Reads the variuos configurations available and fills out all fields used to generate HTML.
        /// </summary>
        public Documentation( string serverExportDirectory, string schedulerConfigFile )
        {
            // Both dictionaries must exist before loadConfiguration runs, because it adds to them
            // as it reads each file.
            ManagementAgents = new Dictionary<string, MaConfig>( StringComparer.CurrentCultureIgnoreCase );
            idMapping = new Dictionary<string, string>( StringComparer.CurrentCultureIgnoreCase );
            metaverseConfig = new MetaverseConfig( );

            /* Generate portal overview. */
            generatePortalConfig( "Portal" );

            /* Load configuration. */
            loadConfiguration( serverExportDirectory );


            /* If config file is found and cannot be read - documentation is a mess. Catch exception and handle. */
            try
            {
                // A run schedule file that is unreadable does not stop documentation; the catch
                // below falls back to an empty RunConfig element.
                JobConfig jobConfig = new JobConfig( schedulerConfigFile );

                /* Get the content from the scheduler configuration. */
                if( jobConfig != null )
                {
                    this.xmlRunConfig = jobConfig.GetContent( );
                }
                else
                {
                    // An empty RunConfig keeps GetContent's output shape the same whether or not a
                    // schedule was read.
                    xmlRunConfig = new XElement( "RunConfig" );
                }
            }
            catch( Exception )
            {
                xmlRunConfig = new XElement( "RunConfig" );
            }
        }

        /// <summary>
        /// Reads the various server configurations available and fills out specific fields within this Documentation object.
        /// </summary>
        public Documentation( string serverExportDirectory )
        {
            ManagementAgents = new Dictionary<string, MaConfig>( StringComparer.CurrentCultureIgnoreCase );
            idMapping = new Dictionary<string, string>( StringComparer.CurrentCultureIgnoreCase );
            metaverseConfig = new MetaverseConfig( );

            /* Generate portal overview. */
            generatePortalConfig( "Portal" );

            /* Load configuration. */
            loadConfiguration( serverExportDirectory );
            // With no schedule file, RunConfig is always empty.
            xmlRunConfig = new XElement( "RunConfig" );
        }

        #endregion

        #region Methods used for documentation generation

        /// <summary>
        /// Returns the documentation content from the server.
        /// </summary>
        public XElement GetContent( string dateNow )
        {
            // The result holds the metaverse first, then the run config, then one element per
            // agent in dictionary order. dateNow is written as given and is never parsed.
            return new XElement( "ServerConfig",
                /* Some basic info about the server. */
                new XAttribute( "Datasource", Environment.MachineName ),
                new XAttribute( "Date", dateNow ),
                metaverseConfig.GetContent( ), /* Metaverse documentation */
                xmlRunConfig,
                ManagementAgents.Values.Select( ma => ma.GetContent( ) ) ); /* ManagementAgent documentaion */
        }

        #endregion

        #region Methods used to generate documentation based on configuration

        ///<summary>
        ///Generate the Portal overview based on the policy and Schema xml files
        ///</summary>
        private void generatePortalConfig( string portalConfigDirectory )
        {

            // Both constructors write or read files under the given directory as a side effect;
            // the objects are not kept afterwards.
            PolicyConfig policyConfig = new PolicyConfig( "policy.xml", portalConfigDirectory );
            SchemaConfig schemaConfig = new SchemaConfig( "schema.xml", portalConfigDirectory );
        }

        /// <summary>
        /// Figure out the type of configuration file and initializes each type.
        /// </summary>
        private void loadConfiguration( string serverExportDirectory )
        {
            // A missing export directory leaves agents and metaverse empty without raising an
            // error.
            if( Directory.Exists( serverExportDirectory ) )
            {
                /* Loop through each file, ordered by filename, to sort MA, MV. */
                foreach( string file in Directory.GetFiles( serverExportDirectory ).OrderBy( f => f ) )
                {
                    // Only files with an .xml extension are read, in any letter case.
                    if( Path.GetExtension( file ).ToLower( ).Equals( ".xml" ) )
                    {
                        // This is a regex on the full path, so the dot matches any character and,
                        // as with the extension, case does not matter. Any path containing "MV"
                        // plus any character plus "XML" is treated as the metaverse file.
                        if( !Regex.IsMatch( file, "MV.XML", RegexOptions.IgnoreCase ) )
                        {
                            /* Management Agent configuration */
                            XElement maXml = XDocument.Load( file ).Root.Element( "ma-data" );

                            /* Name of the object used to instantiate a new object. */
                            Type type = null;

                            // Any failure below, including a missing id, name or description, is
                            // reported as an unknown type, with the original exception as its inner
                            // exception.
                            try
                            {
                                /* Get basic information. */
                                string maid = maXml.Element( "id" ).Value;
                                // The category text, with spaces replaced by underscores, must
                                // name a MaConfig subclass in this namespace. For example "Lotus
                                // Notes" becomes "Lotus_Notes".
                                string maname = maXml.Element( "name" ).Value;

                                /* Decide type based on ma-data/category */
                                type = Type.GetType( typeof( MaConfig ).Namespace + "." + maXml.Element( "category" ).Value.Replace( " ", "_" ) );
                                // Type.GetType returns null for an unknown name, so CreateInstance
                                // throws and the catch reports the category.
                                MaConfig ma = (MaConfig)Activator.CreateInstance( type );
                                ma.Initialize( maid, maname );

                                /* Some Management Agent types does not have an element ma_listname, ie. Lotus Notes Directory XML */
                                if( maXml.Element( "ma_listname" ) != null )
                                {
                                    // This overwrites any Type default the subclass set in its
                                    // constructor.
                                    ma.Type = maXml.Element( "ma_listname" ).Value;
                                }

                                ma.Description = maXml.Element( "description" ).Value;

                                ma.InitializeExtension( maXml.Element( "extension" ) );
                                ma.SelectedAttributesXml = maXml.Element( "attribute-inclusion" );
                                ma.InitializeJoinRules( maXml.Element( "join" ) );
                                ma.InitializeProjectionRules( maXml.Element( "projection" ) );
                                ma.InitializeExportFlows( maXml.Element( "export-attribute-flow" ) );
                                ma.InitializeConfigurationDetails( maXml.Element( "private-configuration" ) );
                                ma.InitializeConnectorFilter( maXml.Element( "stay-disconnector" ) );
                                ma.InitializeDeprovisioning( maXml.Element( "provisioning-cleanup" ) );
                                ma.InitializeRunProfiles( maXml.Element( "ma-run-data" ) );
                                ma.InitializePartitions( maXml.Element( "ma-partition-data" ) );

                                // Adding with a duplicate id or name throws, which the catch also
                                // reports as a type mismatch, keeping the cause.
                                ManagementAgents.Add( maid, ma );
                                idMapping.Add( maname, maid );
                            }
                            catch( Exception e )
                            {
                                throw new Exception( String.Format( "Type '{0}' in configuration file does not match a known type.",
                                    type != null ? type.Name : (string)maXml.Element( "category" ) ), e );
                            }
                        }
                        else
                        {
                            /* Metaverse configuration */
                            XElement mvXml = XDocument.Load( file ).Root.Element( "mv-data" );

                            // Files are read in sorted path order. Import flows are only linked to
                            // agents already added, so an agent file that sorts after the
                            // metaverse file makes processImportAttributeFlows throw.
                            metaverseConfig.InitializeExtension( mvXml.Element( "extension" ) );
                            XNamespace nsmv = "http://www.dsml.org/DSML";
                            // The schema element sits in the DSML namespace; without nsmv the
                            // lookup returns null.
                            MvSchema = mvXml.Element( "schema" ).Element( nsmv + "dsml" );
                            // The schema must be loaded before flows, because precedence is only
                            // recorded for object types and attributes the schema defines.
                            metaverseConfig.InitializeSchema( MvSchema );
                            processImportAttributeFlows( mvXml.Element( "import-attribute-flow" ) );
                            metaverseConfig.ObjectDeletionRules = getObjectDeletionRules( mvXml.Element( "mv-deletion" ) );
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Builds the metaverse deletion rules, replacing excluded agent ids with agent names. An
        /// id not yet loaded throws KeyNotFoundException.
        /// </summary>
        private List<ObjectDeletionRule> getObjectDeletionRules( XElement objectDeletionXml )
        {
            return objectDeletionXml.Elements( "mv-deletion-rule" ).Select( rule =>
                new ObjectDeletionRule
                {
                    objectType = rule.Attribute( "mv-object-type" ).Value,
                    ExcludeMa = rule.Elements( "exclude-ma" ).Select( ma => ManagementAgents[ma.Value].Name ).ToList( ),
                    Type = rule.Attribute( "type" ).Value
                } ).ToList( );
        }

        /// <summary>
        /// For each metaverse attribute, records the precedence type and appends one "agent -
        /// source type" entry per import flow, in file order. An unknown source agent id throws.
        /// </summary>
        private void processImportAttributeFlows( XElement importAttributeFlowXml )
        {
            foreach( XElement importFlowSet in importAttributeFlowXml.Elements( "import-flow-set" ) )
            {
                string mvObjectType = importFlowSet.Attribute( "mv-object-type" ).Value;
                foreach( XElement attributeFlow in importFlowSet.Elements( "import-flows" ) )
                {
                    string mvAttribute = attributeFlow.Attribute( "mv-attribute" ).Value;
                    string precedenceType = attributeFlow.Attribute( "type" ).Value;
                    /* Set mv precedence before source systems. */
                    metaverseConfig.SetAttributePrecedenceType( mvObjectType, mvAttribute, precedenceType );

                    foreach( XElement importFlow in attributeFlow.Elements( "import-flow" ) )
                    {
                        string srcMa = importFlow.Attribute( "src-ma" ).Value; /* Id of the source ma. */
                        string srcObjectType = importFlow.Attribute( "cd-object-type" ).Value;
                        if( ManagementAgents.ContainsKey( srcMa ) )
                        {
                            ManagementAgents[srcMa].AddImportFlow( importFlow, mvAttribute, srcObjectType, mvObjectType );
                            metaverseConfig.SetAttributePrecedence( ManagementAgents[srcMa].Name, mvAttribute, mvObjectType, srcObjectType );
                        }
                        else
                        {
                            throw new Exception( string.Format( "Management agent '{0}' not found in management agents list. Unknown type?", srcMa ) );
                        }
                    }
                }
            }
        }

        #endregion
    }
}
