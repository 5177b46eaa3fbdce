/*
 * Describes a group of configuration fields with a start field, an optional end field, a
 * visibility flag and a toolbar flag. It has a name lookup that is built on first use and a title
 * taken from the start field.
 */
using System.Collections.Generic;
using System.Linq;

namespace AldeLin.Model.Configuration
{
    public class GroupOfFields
    {
        public List<Field> Fields { get; private set; }
        public Field StartField { get; private set; }
        public Field EndField { get; set; }
        public bool IsVisible { get; private set; }

        private Dictionary<string, Field> _FieldsByName;
        public Dictionary<string, Field> FieldsByName
        {
            get
            {
                if (_FieldsByName == null)
                {
                    // Built once from Fields on first access. Fields added later do not appear,
                    // and ToDictionary throws if two fields share a name.
                    _FieldsByName = Fields.ToDictionary(f => f.Name, f => f);
                }
                return _FieldsByName;
            }
        }

        public bool IsToolbar { get; set; }

        public string Title
        {
            get
            {
                // Hidden groups and groups without a start field have no title.
                if (!IsVisible || StartField == null)
                {
                    return null;
                }

                // The start field's category name wins over its own name when it is set.
                if (!string.IsNullOrEmpty(StartField.CategoryLocalizedName))
                {
                    return StartField.CategoryLocalizedName;
                }

                return StartField.LocalizedName;
            }
        }

        public GroupOfFields(Field startField, bool isVisible, bool isToolbar)
        {
            Fields = new List<Field>();
            StartField = startField;
            IsVisible = isVisible;
            IsToolbar = isToolbar;
        }

        /// <summary>
        /// Leaves IsToolbar false and EndField null.
        /// </summary>
        public GroupOfFields(Field startField, bool isVisible)
        {
            Fields = new List<Field>();
            StartField = startField;
            IsVisible = isVisible;
        }

        /// <summary>
        /// Uses the given list as Fields itself.
        /// </summary>
        public GroupOfFields(List<Field> fields, Field startField, Field endField, bool isVisible, bool isToolbar)
        {
            Fields = fields;
            StartField = startField;
            EndField = endField;
            IsVisible = isVisible;
            IsToolbar = isToolbar;
        }

    }
}
