using System;
using System.Linq;
using System.Text;

namespace AldeLin.Model.Configuration
{
    /// <summary>
    /// This class represents handled filter for page in case of navigation
    /// to child or sibling pages.
    /// </summary>
    public class Filter
    {
        #region Public Methods

        /// <summary>
        /// Return text representation of Filter object.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Null DestField or SourceField lines are left out, and a null Value prints as empty.
            // Output looks like " Type, ComparisonType:" then " Dst=Name," then " Src=Name", then
            // " Value=...", each on its own line.
            var res = new StringBuilder();
            
            res.AppendFormat(" {0}, {1}:", Type.ToString(), ComparisonType.ToString());
            res.AppendLine();
            if (DestField != null)
            {
                res.AppendFormat(" Dst={0},", DestField.Name );
                res.AppendLine ();
            }
            if(SourceField != null)
            {
                res.AppendFormat(" Src={0}", SourceField.Name);
                res.AppendLine ();
            }   
            res.AppendFormat(" Value={0}", ( Value ?? string.Empty ));
            return res.ToString();
        }

        #endregion

        #region Public Properties
        
        /// <summary>
        /// Gets or sets the destination field.
        /// </summary>
        /// <value>
        /// The destination field.
        /// </value>
        public Field DestField { get; set; }

        /// <summary>
        /// Gets or sets the source field.
        /// </summary>
        /// <value>
        /// The source field.
        /// </value>
        public Field SourceField { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public FilterType Type { get; set; }

        /// <summary>
        /// Gets or sets the type of the comparison.
        /// </summary>
        /// <value>
        /// The type of the comparison.
        /// </value>
        public ComparisonType ComparisonType { get; set; }

        /// <summary>
        /// Gets a value indicating whether filter value need to be set from current time.
        /// </summary>
        /// <value>
        /// <c>true</c> if value need to be set from current time; otherwise, <c>false</c>.
        /// </value>
        public bool IsCurrentTimeSetNeeded
        {
            get
            {
                // Exact, case-sensitive match on the literal "NOW": "now" or " NOW" do not match,
                // and null gives false.
                return Value == "NOW";
            }
        }

        #endregion
    }
}
