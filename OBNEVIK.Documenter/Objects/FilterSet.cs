/*
 * Holds the filters for one object type. Each inner list of conditions becomes one Filter element
 * holding those conditions' Condition elements.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace OBNEVIK.Documenter.Objects
{
    public class FilterSet
    {
        public string Type { get; set; }
        public string ObjectType { get; set; }
        public List<List<Condition>> Filters { get; set; }

        public FilterSet()
        {
            // Starting with an empty list lets GetContent run before any filter is added, in which
            // case it emits no Filter elements.
            Filters = new List<List<Condition>>();
        }

        public XElement GetContent()
        {
            return new XElement("FilterSet", 
                new XElement("Type", Type), 
                new XElement("ObjectType", ObjectType),
                Filters.Select(conditions => new XElement("Filter", conditions.Select(c => c.GetContent()))));
        }
    }
}
