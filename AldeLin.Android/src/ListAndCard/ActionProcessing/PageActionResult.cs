/*
 * Collects the items produced while processing a page action and exposes typed views of them. Each
 * typed property filters the single Items list by item type. FirstActionItem finds the first entry
 * that counts as an action, so the order in which items are added decides which one is returned.
 */
using System.Collections.Generic;
using System.Linq;

namespace AldeLin.ListAndCard.ActionProcessing
{
    public class PageActionResult
    {
        public List<PageActionResultItem> Items { get; set; }

        public PageActionResultItem FirstActionItem
        {
            get
            {
                // Returns null when no item counts as an action.
                return Items.FirstOrDefault(i => i.IsAction);
            }
        }

        public IEnumerable<FCMessageBoxResultItem> FCMessageBoxes
        {
            get
            {
                // FCMessageBoxes and the properties below each return a fresh lazy query over
                // Items.
                return GetTypedItems<FCMessageBoxResultItem>();
            }
        }

        public IEnumerable<FCEditFieldResultItem> FCEditFields
        {
            get
            {
                return GetTypedItems<FCEditFieldResultItem>();
            }
        }

        public IEnumerable<UploadedFileResultItem> UploadedFiles
        {
            get
            {
                return GetTypedItems<UploadedFileResultItem>();
            }
        }

        public IEnumerable<DeletedFileResultItem> DeletedFiles
        {
            get
            {
                return GetTypedItems<DeletedFileResultItem>();
            }
        }

        public IEnumerable<FileToDisplayResultItem> FilesToDisplay
        {
            get
            {
                return GetTypedItems<FileToDisplayResultItem>();
            }
        }

        public IEnumerable<FileToUploadResultItem> FilesToUpload
        {
            get
            {
                return GetTypedItems<FileToUploadResultItem>();
            }
        }

        public IEnumerable<FileToSaveResultItem> FilesToSave
        {
            get
            {
                return GetTypedItems<FileToSaveResultItem>();
            }
        }

        public IEnumerable<ZplPrintingResultItem> ZplPrinting
        {
            get
            {
                return GetTypedItems<ZplPrintingResultItem>();
            }
        }

        public IEnumerable<ToastResultItem> ToastMessages
        {
            get
            {
                return GetTypedItems<ToastResultItem>();
            }
        }

        public IEnumerable<LookupListResultItem> LookupListResults
        {
            get
            {
                return GetTypedItems<LookupListResultItem>();
            }
        }

        public IEnumerable<MessageBoxResultItem> MessagesBoxes
        {
            get
            {
                return GetTypedItems<MessageBoxResultItem>();
            }
        }

        public IEnumerable<StageManipulationResultItem> WorkflowManipulations
        {
            get
            {
                return GetTypedItems<StageManipulationResultItem>();
            }
        }

        public IEnumerable<BarcodeFocusToSetResultItem> BarcodeFocusesToSet
        {
            get
            {
                return GetTypedItems<BarcodeFocusToSetResultItem>();
            }
        }

        public PageActionResult()
        {
            // Items starts empty, so the getters work before anything is added; the public setter
            // can still replace it.
            Items = new List<PageActionResultItem>();
        }

        public IEnumerable<T> GetTypedItems<T>()
        {
            // Filtering uses is T, so items of subclasses of T are included and nulls are skipped.
            // The query is lazy and runs each time it is enumerated, so it sees items added later.
            // Example: Items [toast A, message box, toast B] gives ToastMessages A then B.
            return Items.Where(i => i is T).Cast<T>();
        }
    }
}
