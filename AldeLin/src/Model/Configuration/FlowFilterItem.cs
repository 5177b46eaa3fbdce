namespace AldeLin.Model.Configuration
{
    /// <summary>
    /// This class contains user manipulated values for filed in specific page. 
    /// These values are used in sibling or child pages.
    /// </summary>
    public class FlowFilterItem
    {
        #region Private Variables

        /// <summary>
        /// Backing field for ModifiedTime. Modified is derived from it.
        /// </summary>
        long? _ModifiedTime;
        
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the name of the page.
        /// </summary>
        /// <value>
        /// The name of the page.
        /// </value>
        public string PageName { get; set; }
       
        /// <summary>
        /// Gets or sets the name of the field.
        /// </summary>
        /// <value>
        /// The name of the field.
        /// </value>
        public string FieldName { get; set; }
       
        /// <summary>
        /// Gets or sets the real value of the filter item.
        /// Real value is not user visible.
        /// </summary>
        /// <value>
        /// The real value.
        /// </value>
        public string RealValue { get; set; }

        /// <summary>
        /// Gets or sets the visible value of the filter item.
        /// Visible value is user visible in form.
        /// </summary>
        /// <value>
        /// The visible value.
        /// </value>
        public string VisibleValue { get; set; }
        
        /// <summary>
        /// Gets a value indicating whether this <see cref="FlowFilterItem"/> is modified.
        /// </summary>
        /// <value>
        ///   <c>true</c> if modified; otherwise, <c>false</c>.
        /// </value>
        public bool Modified { get; private set; }
      
        /// <summary>
        /// Gets or sets the time of the modification.
        /// </summary>
        /// <value>
        /// The time of the modification.
        /// </value>
        public long? ModifiedTime
        {
            get { return _ModifiedTime; }
            set
            {
                // Modified has a private setter and only changes here, so it is always true
                // exactly when ModifiedTime is non-null. Setting null clears both.
                Modified = value != null;
                _ModifiedTime = value;
            }
        }

        #endregion
    }
}
