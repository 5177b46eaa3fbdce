/*
 * Describes one card group: its fields, whether it is visible, expanded or a toolbar, and a
 * display title. `ValueFields` is a cached subset of the promoted fields. `ToString` gives a
 * one-line summary, and `Identity` is a fresh Guid for each instance.
 */
using System.Collections.Generic;
using System.Linq;
using AldeLin.Model.Configuration;
using System.Text;
using System;

namespace AldeLin.Card
{
    public class CardItemGroupDefinition
    {
        public bool IsVisible { get; set; }
        public string Id { get; set; }
        public string Title { get; set; }
        public List<Field> Fields { get; set; }
        /// <summary>
        /// Filled on the first read of `ValueFields` and never reset, so changes to `Fields` after
        /// that read do not show up in `ValueFields`.
        /// </summary>
        List<Field> _ValueFields;
        public List<Field> ValueFields
        {
            get
            {
                if (_ValueFields == null)
                {
                    _ValueFields = Fields.Where(f => f.IsPromoted).ToList();
                }
                return _ValueFields;
            }
        }
        public bool IsExpanded { get; set; }
        public bool IsToolbar { get; set; }
        public Guid Identity { get; private set; }

        public CardItemGroupDefinition()
        {
            Fields = new List<Field>();
            // A new Guid for every instance, so two definitions built from the same group still
            // differ here.
            Identity = Guid.NewGuid();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Visible groups print "=" when expanded and "-" when collapsed; hidden groups always
            // print "=" and show "Hidden" instead of the title.
            if (IsVisible)
            {
                sb.AppendFormat("{0}, id = {1}, \"{2}\" Fields: ", IsExpanded ? "=" : "-", Id, Title);
            }
            else
            {
                sb.AppendFormat("=, id = {0}, Hidden Fields: ", Id);
            }
            for (int x = 0; x < Fields.Count; x++)
            {
                Field f = Fields[x];
                if (x > 0)
                {
                    sb.Append(" | ");
                }
                sb.Append(f.Name);
            }
            return sb.ToString();
        }
    }
}
