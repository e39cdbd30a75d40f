/*
 * Reads a portal schema export and rewrites it as a flat SchemaConfig XML file named
 * generatedSchema.xml in the same folder, all within the constructor. Each
 * ResourceManagementObject becomes a SchemaObject, whose attributes are filled from the export and
 * then serialized through its GetContent. If the source file does not exist, nothing is written.
 * If the file name does not match the pattern, an empty SchemaConfig root is still saved.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;
using System.Text.RegularExpressions;

namespace OBNEVIK.Documenter.Portal
{
    class SchemaConfig
    {
        /// <summary>
        /// Generate schema configuration.
        /// </summary>
        public SchemaConfig(string schemaConfigFile, string path)
        {
            Dictionary<string, string> mapping = new Dictionary<string, string>();

            string file = Path.Combine(path, schemaConfigFile);
            if (File.Exists(file))
            {
                XElement element = new XElement("SchemaConfig");
                
                XDocument xmlDoc = new XDocument();
                if (Regex.IsMatch(schemaConfigFile, "schema.xml"))
                {
                    XElement exportElement = XDocument.Load(file).Root;

                    foreach (XElement item in exportElement.Elements("ExportObject").Elements("ResourceManagementObject"))
                    {
                        SchemaObject obj = new SchemaObject();
                        obj.ObjectType = item.Element("ObjectType").Value;
                        obj.ObjectIdentifier = item.Element("ObjectIdentifier").Value;
                        
                        foreach (XElement attrItem in item.Element("ResourceManagementAttributes").Elements("ResourceManagementAttribute"))
                        {
                            // Single-valued attributes carry a Value element and the others carry
                            // Values, whose Value property joins the text of all its children with
                            // no separator.
                            if (attrItem.Element("Value") != null)
                            {
                                // A repeated AttributeName within one object makes Dictionary.Add
                                // throw, which stops the whole conversion.
                                obj.Attributes.Add(attrItem.Element("AttributeName").Value, attrItem.Element("Value").Value);
                            }
                            else
                            {
                                obj.Attributes.Add(attrItem.Element("AttributeName").Value, attrItem.Element("Values").Value);
                            }

                            if (attrItem.Element("AttributeName").Value.Equals("DisplayName"))
                            {
                                mapping.Add(item.Element("ObjectIdentifier").Value, attrItem.Element("Value").Value);
                            }
                        }

                        element.Add(obj.GetContent());
                    }

                }

                xmlDoc.Add(element);
                // Any earlier generatedSchema.xml is overwritten; Program.generateDocumentation
                // reads a file of this name from the Portal folder.
                xmlDoc.Save(Path.Combine(path, "generatedSchema.xml"));
            }
        }
    }
}
