/*
 * Describes one attribute flow, from one or more source attributes into a target attribute under a
 * named rule, and renders it as an AttributeFlow element.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace OBNEVIK.Documenter.Objects
{
    public class AttributeFlow
    {
        public List<string> SourceAttributes { get; set; }
        public string TargetAttribute { get; set; }
        public string RuleName { get; set; }
        public bool AllowNulls { get; set; }

        public XElement GetContent()
        {
            // Each source attribute becomes its own child element. TargetAttribute and RuleName
            // must be non-null for their XAttribute. AllowNulls goes through bool.ToString, which
            // gives True or False.
            return new XElement("AttributeFlow",
                SourceAttributes.Select(srcAtt => new XElement("SourceAttribute", srcAtt)),
                new XAttribute("TargetAttribute", TargetAttribute),
                new XAttribute("RuleName", RuleName),
                new XAttribute("AllowNulls", AllowNulls.ToString()));
        }
    }
}
