using System.Collections.Generic;

namespace AldeLin.Offline
{
    /// <summary>
    /// What happend as a result of <see cref="JSExecutor.ExecuteCode"/>. Might contain multiple records.
    /// </summary>
    public class JSExecutionResult
    {
        /// <summary>
        /// Public field, not a property, so it can be null or replaced by callers; the index
        /// properties refer to positions in this list.
        /// </summary>
        public IList<JSChangeLogItem> ChangeLogItems;

        /// <summary>
        /// Index of the top-most <see cref="JSChangeLogItem"/> processed (added or modified somehow). This was the lowest index ChangeLogItem which was modified by the <see cref="JSExecutor"/>.
        /// </summary>
        public int ProcessedIndex { get; set; }

        /// <summary>
        /// Index of the bottom-most <see cref="JSChangeLogItem"/> processed (added or modified somehow). This was the highes index ChangeLogItem which was modified by the <see cref="JSExecutor"/>.
        /// </summary>
        public int MaxProcessedIndex { get; set; }
    }
}
