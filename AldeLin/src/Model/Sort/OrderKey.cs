/*
 * One sort order: a number, its list of key fields and a selection flag, with ToString returning
 * Text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AldeLin.Model.Sort {
    public class OrderKey
    {
        public int No { get; private set; }

        public List<AldeLinKey> Keys { get; private set; }

        public bool Selected { get; set; }

        public string Text
        {
            // Rebuilt on each read by joining the keys' localized names with ", ", giving for
            // example "No., Name"; no keys give an empty string, and a null Keys list throws.
            get
            {
                var result = new StringBuilder();
                foreach (var key in Keys)
                {
                    if (result.Length > 0)
                    {
                        result.Append(", ");
                    }
                    result.Append(key.FieldLocalizedName);
                }

                return result.ToString();
            }
        }

        public OrderKey(int no, List<AldeLinKey> keys)
        {
            No = no;
            Keys = keys;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
