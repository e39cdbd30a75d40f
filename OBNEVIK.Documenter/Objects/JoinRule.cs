/*
 * Holds a join rule's metaverse attributes, source attributes, rule names and resolution, and
 * renders them as one JoinRule element.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace OBNEVIK.Documenter.Objects
{
    public class JoinRule
    {
        public List<string> MvAttribute { get; set; }
        public List<string> SrcAttribute { get; set; }
        public List<string> RuleNames { get; set; }
        public string Resolution { get; set; }

        public JoinRule( )
        {
        }

        public XElement GetContent( )
        {
            // All three lists must be non-null. Each list becomes a run of sibling elements in
            // this order, source, metaverse, then rule names, with no pairing between them.
            return new XElement( "JoinRule",
                SrcAttribute.Select( srcAtt => new XElement( "JoinAttribute", srcAtt ) ),
                MvAttribute.Select( mvAtt => new XElement( "MvAttribute", mvAtt ) ),
                RuleNames.Select( ruleName => new XElement( "RuleName", ruleName ) ),
                new XElement( "Resolution", Resolution ) );
        }
    }
}
