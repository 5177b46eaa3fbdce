/*
 * Records one field change against a change-log item, keeping the original and new values in both
 * raw and visible form. The script subclass adds validation state and turns IsUploadNeeded on by
 * default, where the base class leaves it false.
 */
namespace AldeLin.Offline
{
    public class ChangeLogModifiedValue
    {
        /// <summary>
        /// Link on parent record.
        /// </summary>
        public int ChangeLogItemId { get; set; }

        public string FieldName { get; set; }
        public string OriginalValue { get; set; }
        public string OriginalVisibleValue { get; set; }
        public string NewValue { get; set; }
        public string NewVisibleValue { get; set; }
        public string FieldCaption { get; set; }
        public bool IsUploadNeeded { get; set; }
    }


    public class ChangeLogModifiedValueScript : ChangeLogModifiedValue
    {
        public bool ValidationNeeded { get; set; }
        public int ProcessedIndex { get; set; }

        public ChangeLogModifiedValueScript()
        {
            IsUploadNeeded = true;
        }
    }
}
