/*
 * Holds one metaverse attribute's name, flags and precedence settings and renders them as an
 * MvAttribute element with a nested Precedence list. A copy constructor makes a new attribute with
 * the same settings but no precedence entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace OBNEVIK.Documenter.Metaverse
{
    public class MvAttribute
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool MultiValued { get; set; }
        public bool Indexed { get; set; }
        public List<string> Precedence { get; set; }
        public string PrecedenceType { get; set; }

        public MvAttribute()
        {
            // Precedence is not created here, so it must be assigned before GetContent is called,
            // because GetContent calls Select on it.
            PrecedenceType = "None.";
        }

        public MvAttribute(MvAttribute objectToClone)
        {
            Id = objectToClone.Id;
            Name = objectToClone.Name;
            MultiValued = objectToClone.MultiValued;
            Indexed = objectToClone.Indexed;
            // The clone starts with its own empty list, so entries added to it leave the source's
            // list unchanged.
            Precedence = new List<string>();
            PrecedenceType = objectToClone.PrecedenceType;
        }

        public XElement GetContent()
        {
            // Id is not written out. Name must not be null, because XAttribute rejects a null
            // value. The bool flags are written as lowercase true or false.
            return new XElement("MvAttribute",
                new XAttribute("Name", Name),
                new XAttribute("MultiValued", MultiValued),
                new XAttribute("Indexed", Indexed),
                new XElement("Precedence",
                    new XAttribute("Type", PrecedenceType),
                    Precedence.Select(ma => new XElement("Ma", ma))));
        }
    }
}
