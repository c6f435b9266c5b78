/*
 * Holds name, value and optional extra string triples for combo boxes, plus a list of them that
 * can be searched by name or by value through List.Find with a predicate.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace DungeonMans
{
    #region COMBOBOX ITEM
    public class ComboItem
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Other { get; set; }

        public ComboItem(string Name, string Value)
        {
            this.Name = Name;
            this.Value = Value;
        }

        public ComboItem(string Name, string Value, string Other)
        {
            this.Name = Name;
            this.Value = Value;
            this.Other = Other;
        }
    }
    #endregion

    #region COMBOBOX ITEM COLLECTION
    public class ComboItemCollection : List<ComboItem>
    {
        /// <summary>
        /// Search key read by both predicates; each lookup stores its key here right before calling
        /// Find, so a predicate always compares against the most recent key.
        /// </summary>
        private string parameter;

        private bool PredicateName(ComboItem other)
        {
            return (other.Name == parameter);
        }

        private bool PredicateValue(ComboItem other)
        {
            return (other.Value == parameter);
        }

        public bool ContainsName(string Name)
        {
            return (this.FindByName(Name) != null);
        }

        /// <summary>
        /// Returns the first item whose Name is exactly equal to the key (case-sensitive string
        /// equality), or null when none matches.
        /// </summary>
        public ComboItem FindByName(string Name)
        {
            this.parameter = Name;
            return this.Find(PredicateName);
        }

        public bool ContainsValue(string Value)
        {
            this.parameter = Value;
            return (this.Find(PredicateValue) != null);
        }
    }
    #endregion
}
