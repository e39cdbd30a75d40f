/*
 * Builds the documentation model of the metaverse: InitializeSchema fills the object types and
 * their attributes from the DSML schema, the two precedence setters then annotate those
 * attributes, and GetContent renders everything with the extension link and the deletion rules.
 * InitializeSchema has to run before the precedence setters, because mvObjects starts empty and
 * those setters only print a console message when an object type or attribute is not found. Each
 * class gets a new MvAttribute built from the shared definition in mvAttributes, so precedence set
 * under one object type is kept separate from the same attribute under another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace OBNEVIK.Documenter.Metaverse
{
    public class MetaverseConfig
    {
        /// <summary>
        /// Prefix of the help page name built for the extension assembly.
        /// </summary>
        private const string EXTENSIONS_NAMESPACE = "Extensions_";

        private string extension;
        /// <summary>
        /// Object type name mapped to attribute id mapped to attribute, both with the default
        /// case-sensitive comparer.
        /// </summary>
        private Dictionary<string, Dictionary<string, MvAttribute>> mvObjects;
        /// <summary>
        /// Attribute id mapped to its schema definition, case-insensitive; InitializeSchema
        /// replaces the whole dictionary.
        /// </summary>
        private Dictionary<string, MvAttribute> mvAttributes;
        public List<ObjectDeletionRule> ObjectDeletionRules { get; set; }


        public MetaverseConfig( )
        {
            mvObjects = new Dictionary<string, Dictionary<string, MvAttribute>>( );
            mvAttributes = new Dictionary<string, MvAttribute>( );
            ObjectDeletionRules = new List<ObjectDeletionRule>( );
        }

        public XElement GetContent( )
        {
            // Extension stays null until InitializeExtension runs, and a null value gives an empty
            // Extension element.
            return new XElement( "Metaverse",
                new XElement( "Extension", extension ),
                mvObjects.Keys
                .Select( obj => new XElement( "MvObject", new XAttribute( "Name", obj ),
                    mvObjects[obj].Values.Select( attr => attr.GetContent( ) ) ) ),
                    ObjectDeletionRules.Select( objDelRule => objDelRule.GetContent( ) ) );
        }

        /// <summary>
        /// An unknown object type or attribute is reported on the console and skipped; it does not
        /// throw.
        /// </summary>
        public void SetAttributePrecedenceType( string mvObjectType, string mvAttribute, string precedenceType )
        {
            if( mvObjects.ContainsKey( mvObjectType ) )
            {
                if( mvObjects[mvObjectType].ContainsKey( mvAttribute ) )
                {
                    mvObjects[mvObjectType][mvAttribute].PrecedenceType = precedenceType;
                }
                else
                {
                    Console.WriteLine( "Object type {0} does not contain attribute {1}.", mvObjectType, mvAttribute );
                }
            }
            else
            {
                Console.WriteLine( "Metaverse object list does not contain object type {0}.", mvObjectType );
            }
        }

        public void SetAttributePrecedence( string managementAgentName, string mvAttribute, string mvObjectType, string srcObjectType )
        {
            if( mvObjects.ContainsKey( mvObjectType ) )
            {
                if( mvObjects[mvObjectType].ContainsKey( mvAttribute ) )
                {
                    // Entries look like "HR - person" for management agent HR and source type
                    // person, and they are appended in call order.
                    mvObjects[mvObjectType][mvAttribute].Precedence.Add( managementAgentName + " - " + srcObjectType );
                }
                else
                {
                    Console.WriteLine( "Object type {0} does not contain attribute {1}.", mvObjectType, mvAttribute );
                }
            }
            else
            {
                Console.WriteLine( "Metaverse object list does not contain object type {0}.", mvObjectType );
            }
        }

        public void InitializeSchema( XElement schema )
        {
            XNamespace ns = "http://www.dsml.org/DSML";
            // ToDictionary throws if two attribute-type elements share an id, compared without
            // regard to case.
            mvAttributes = schema
                .Element( ns + "directory-schema" )
                .Elements( ns + "attribute-type" )
                .Select( attr => new MvAttribute
                {
                    Id = attr.Attribute( "id" ).Value,
                    Name = attr.Element( ns + "name" ).Value,
                    MultiValued = isMultiValued( attr ),
                    Indexed = isIndexed( attr )
                } )
                .ToDictionary( attr => attr.Id, attr => attr, StringComparer.CurrentCultureIgnoreCase );

            string className;
            foreach( XElement obj in schema.Element( ns + "directory-schema" ).Elements( ns + "class" ) )
            {
                /* Name of the class (object type) */
                className = obj.Element( ns + "name" ).Value;
                Dictionary<string, MvAttribute> attributes = new Dictionary<string, MvAttribute>( );
                foreach( XElement attr in obj.Elements( ns + "attribute" ) )
                {
                    /* Refered as an attribute: #employeeType. We are removing the # (default namespace) from the id. */
                    string id = attr.Attribute( "ref" ).Value.Trim( '#' );
                    // A ref with no matching attribute-type throws KeyNotFoundException, and a ref
                    // repeated within one class makes Add throw.
                    attributes.Add( id, new MvAttribute( mvAttributes[id] ) );
                }
                // A repeated class name, or a second call to InitializeSchema, makes this Add
                // throw.
                mvObjects.Add( className, attributes );
            }
        }

        public void InitializeExtension( XElement extensionConfig )
        {
            // A missing extension element, or one with no children, is documented as "None.".
            if( (extensionConfig != null) && (extensionConfig.HasElements) )
            {
                string xmlName = extensionConfig.Element( "assembly-name" ).Value;
                // For "My.Rules.dll" this gives "Extensions_My_Rules"; the ".dll" replacement is
                // case-sensitive, so "X.DLL" gives "Extensions_X_DLL".
                String assemblyName = EXTENSIONS_NAMESPACE + xmlName.Replace( ".dll", "" ).Replace( ".", "_" );
                extension = "<a href='Help/html/" + "T_" + assemblyName + ".htm' target='_blank'>" + xmlName + "</a>";
            }
            else
            {
                extension = "None.";
            }
        }

        /// <summary>
        /// A missing single-value attribute means multi-valued; "true" means single-valued; a value
        /// other than true or false makes Convert.ToBoolean throw FormatException.
        /// </summary>
        private bool isMultiValued( XElement attr )
        {
            if( attr.Attribute( "single-value" ) != null )
            {
                return !Convert.ToBoolean( attr.Attribute( "single-value" ).Value );
            }
            return true;
        }

        /// <summary>
        /// Reads the indexed flag in the Microsoft DSML namespace; when it is absent the attribute
        /// counts as not indexed.
        /// </summary>
        private bool isIndexed( XElement attr )
        {
            XNamespace nsmsft = "http://www.microsoft.com/MMS/DSML";
            if( attr.Attribute( nsmsft + "indexed" ) != null )
            {
                return Convert.ToBoolean( attr.Attribute( nsmsft + "indexed" ).Value );
            }
            return false;
        }
    }
}
