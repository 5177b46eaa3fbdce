/*
 * Represents one numbered sort order built from a list of keys, with a selection flag and display
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AldeLin.Model.Sort {
    public class OrderKey {
        public int No { get; private set; }
        public List<AldeLinKey> Keys { get; private set; }

        public bool Selected { get; set; }

        public String Text
        {
            get
            {
                // Joins localized field names with ", " and no trailing separator; for example,
                // keys named A and B give "A, B", and an empty list gives "".
                StringBuilder text = new StringBuilder();
                foreach (AldeLinKey key in Keys)
                {
                    if (text.Length > 0)
                    {
                        text.Append(", ");
                    }
                    text.Append(key.FieldLocalizedName);
                }
                return text.ToString();
            }
        }

        public OrderKey(int no, List<AldeLinKey> keys) {
            No = no;
            Keys = keys;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
