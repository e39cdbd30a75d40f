/*
 * Groups the attribute flows between one connector space object type and one metaverse object
 * type. It renders them as an AttributeFlowSet element whose children come from each flow's own
 * GetContent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace OBNEVIK.Documenter.Objects
{
    public class AttributeFlowSet
    {
        public string ConnectorSpaceObjectType { get; set; }
        public string MetaverseObjectType { get; set; }
        public List<AttributeFlow> AttributeFlows { get; set; }

        public XElement GetContent()
        {
            // Both object types must be non-null and AttributeFlows must be set, or building the
            // element throws.
            return new XElement("AttributeFlowSet", 
                new XAttribute("ConnectorSpaceObjectType", ConnectorSpaceObjectType),
                new XAttribute("MetaverseObjectType", MetaverseObjectType),
                AttributeFlows.Select(flow => flow.GetContent()));
        }
    }
}
