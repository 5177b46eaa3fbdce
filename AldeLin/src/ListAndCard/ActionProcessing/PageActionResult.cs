/*
 * Holds the inputs and the collected output of page action processing. PageActionParams bundles
 * the page manager, progress view, flags and shared collectors, and its Result points at a
 * PageActionResult. That result keeps one ordered Items list of PageActionResultItem subclasses,
 * and each typed property filters that list by runtime type whenever it is read, so nothing is
 * cached or stored twice. Every item is tied to a card page, a list page or both, and IsAction is
 * fixed per subclass. RefreshedInfo describes a page or card to refresh and defines its own
 * equality, and the MultiExecution types carry state across repeated calls of one method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.List;
using AldeLin.Model.Configuration;

#pragma warning disable 1591
namespace AldeLin.ListAndCard.ActionProcessing
{
    // Info for page action processing

    public class PageActionParams
    {
        public PageInfosManager PageInfosManager { get; set; }
        public IProgressView ProgressView { get; set; }
        /// <summary>
        /// The output collector for this run; items added to its Items list are what the typed
        /// properties of PageActionResult later return.
        /// </summary>
        public PageActionResult Result { get; set; }
        public bool IsOnlineCallChecked { get; set; }
        public bool IsStartedInConnectedOfflineMode { get; set; }
        /// <summary>
        /// Collected refresh targets; RefreshedInfo.Compare is what decides whether two entries
        /// name the same page or record.
        /// </summary>
        public List<RefreshedInfo> RefreshedInfos { get; set; }
        // Does not work for "SET" commands
        public IList<string> EnabledFieldControlCommands { get; set; }
        public int? EnabledFieldControlCommandsPageIndex { get; set; }
        /// <summary>
        /// A StringBuilder rather than a string, so several steps can append to one shared error
        /// text through the same reference.
        /// </summary>
        public System.Text.StringBuilder HiddenCardErrorMessage { get; set; }
        public PageActionTypeInfo TypeInfo { get; set; }
    }

    /// <summary>
    /// A single container for everything one page action produced, kept in insertion order and read
    /// back by type.
    /// </summary>
    public class PageActionResult
    {
        public List<PageActionResultItem> Items { get; set; }

        /// <summary>
        /// Each of these properties builds a new deferred query over Items when read. Items is
        /// captured at that call and filtered only on enumeration, so items added before the loop
        /// starts are included, but adding to Items while enumerating throws
        /// InvalidOperationException.
        /// </summary>
        public IEnumerable<FCMessageBoxResultItem> FCMessageBoxes { get { return GetTypedItems<FCMessageBoxResultItem>(); } }
        public IEnumerable<FCEditFieldResultItem> FCEditFields { get { return GetTypedItems<FCEditFieldResultItem>(); } }
        public IEnumerable<UploadedFileResultItem> UploadedFiles { get { return GetTypedItems<UploadedFileResultItem>(); } }
        public IEnumerable<DeletedFileResultItem> DeletedFiles { get { return GetTypedItems<DeletedFileResultItem>(); } }
        public IEnumerable<FileToDisplayResultItem> FilesToDisplay { get { return GetTypedItems<FileToDisplayResultItem>(); } }
        public IEnumerable<FileToUploadResultItem> FilesToUpload { get { return GetTypedItems<FileToUploadResultItem>(); } }
        public IEnumerable<FileToSaveResultItem> FilesToSave { get { return GetTypedItems<FileToSaveResultItem>(); } }
        public IEnumerable<ZplPrintingResultItem> ZplPrinting { get { return GetTypedItems<ZplPrintingResultItem>(); } }
        /// <summary>
        /// Because the filter uses `is`, SuccessToastResultItem entries appear here as well, since
        /// they derive from ToastResultItem.
        /// </summary>
        public IEnumerable<ToastResultItem> ToastMessages { get { return GetTypedItems<ToastResultItem>(); } }
        public IEnumerable<LookupListResultItem> LookupListResults { get { return GetTypedItems<LookupListResultItem>(); } }
        public IEnumerable<MessageBoxResultItem> MessagesBoxes { get { return GetTypedItems<MessageBoxResultItem>(); } }
        public IEnumerable<StageManipulationResultItem> WorkflowManipulations { get { return GetTypedItems<StageManipulationResultItem>(); } }
        public IEnumerable<BarcodeFocusToSetResultItem> BarcodeFocusesToSet { get { return GetTypedItems<BarcodeFocusToSetResultItem>(); } }

        /// <summary>
        /// Filters Items by runtime type, so derived types match too. Null entries are dropped
        /// because `null is T` is false.
        /// </summary>
        public IEnumerable<T> GetTypedItems<T>()
        {
            // The cast goes through object because T is unconstrained and the compiler cannot
            // convert PageActionResultItem to T directly.
            return from i in Items where i is T select (T)(object)i;
        }

        /// <summary>
        /// Returns a materialized list, so later changes to Items do not affect it. Items built
        /// only with a ListPageInfo have a null CardPageInfo and match only when null is passed.
        /// </summary>
        public IList<T> GetTypedItemsToCardPageInfo<T>(CardPageInfo cardPageInfo) where T: PageActionResultItem
        {
            // Casting both sides to object forces reference comparison, so a different
            // CardPageInfo instance with equal content does not match.
            return (from df in GetTypedItems<T>() where (object)df.CardPageInfo == (object)cardPageInfo select df).ToList();
        }

        public PageActionResult()
        {
            // Starting with an empty list lets the typed getters enumerate a new result without
            // further setup.
            Items = new List<PageActionResultItem>();
        }
    }

   /// <summary>
   /// Common base for all result items: it holds the owning card page and/or list page and the flag
   /// for applying when the card is hidden.
   /// </summary>
   public abstract class PageActionResultItem
    {
        /// <summary>
        /// Fixed per subclass. It is false for toasts, success toasts, sound notifications, stage
        /// manipulations and barcode focus, and true for every other item here.
        /// </summary>
        public abstract bool IsAction { get; }

        /// <summary>
        /// The setter is protected so a subclass can retarget an existing item;
        /// MessageBoxResultItem.appendText does this.
        /// </summary>
        public CardPageInfo CardPageInfo { get; protected set; }
        public ListPageInfo ListPageInfo { get; protected set; }
        /// <summary>
        /// Only the two-argument card constructor sets this; every other base constructor leaves it
        /// false.
        /// </summary>
        public bool ApplyIfCardNotVisible { get; private set; }

        public PageActionResultItem(CardPageInfo cardPageInfo)
        {
            CardPageInfo = cardPageInfo;
        }

        public PageActionResultItem(CardPageInfo cardPageInfo, bool applyIfCardNotVisible)
        {
            CardPageInfo = cardPageInfo;
            ApplyIfCardNotVisible = applyIfCardNotVisible;
        }

        /// <summary>
        /// List-only items leave CardPageInfo null.
        /// </summary>
        public PageActionResultItem(ListPageInfo listPageInfo)
        {
            ListPageInfo = listPageInfo;
        }

        public PageActionResultItem(CardPageInfo cardPageInfo, ListPageInfo listPageInfo)
        {
            CardPageInfo = cardPageInfo;
            ListPageInfo = listPageInfo;
        }
    }

    public class ToastResultItem : PageActionResultItem
    {
        public string Text { get; private set; }
        public bool ForceToShow { get; private set; }

        public override bool IsAction { get { return false; } }

        /// <summary>
        /// Defaults both forceToShow and applyIfCardNotVisible to false.
        /// </summary>
        public ToastResultItem(CardPageInfo cardPageInfo, string text) : this(cardPageInfo, text, false, false)
        {
        }

        public ToastResultItem(CardPageInfo cardPageInfo, string text, bool forceToShow, bool applyIfCardNotVisible) : base(cardPageInfo, applyIfCardNotVisible)
        {
            Text = text;
            ForceToShow = forceToShow;
        }
    }

    public class SuccessToastResultItem : ToastResultItem
    {
        public SuccessToastMessageType Type { get; private set; }

        /// <summary>
        /// Same defaults as the short toast constructor: not forced and not applied when the card
        /// is hidden.
        /// </summary>
        public SuccessToastResultItem(CardPageInfo cardPageInfo, string text, SuccessToastMessageType type) : this(cardPageInfo, text, type, false, false)
        {
        }

        public SuccessToastResultItem(CardPageInfo cardPageInfo, string text, SuccessToastMessageType type, bool forceToShow, bool applyIfCardNotVisible) : base(cardPageInfo, text, forceToShow, applyIfCardNotVisible)
        {
            Type = type;
        }
    }

    public class SoundNotificationResultItem : PageActionResultItem
    {
        public bool IsSuccess { get; private set; }
        public override bool IsAction { get { return false; } }

        /// <summary>
        /// Defaults applyIfCardNotVisible to false.
        /// </summary>
        public SoundNotificationResultItem(CardPageInfo cardPageInfo, bool isSuccess) : this(cardPageInfo, isSuccess, false)
        {
        }

        public SoundNotificationResultItem(CardPageInfo cardPageInfo, bool isSuccess, bool applyIfCardNotVisible) : base(cardPageInfo, applyIfCardNotVisible)
        {
            IsSuccess = isSuccess;
        }
    }

    /// <summary>File to display (i.e. image)
    /// </summary>
    public class FileToDisplayResultItem : PageActionResultItem
    {
        /// <summary>Type of file to display
        /// </summary>
        public FileToDisplayType Type { get; private set; }
        /// <summary>Path to file (complete like '/tmp/...' or relative to '/tmp/.../')
        /// </summary>
        public string Path { get; private set; }
        /// <summary>
        /// Null when the four-argument constructor is used.
        /// </summary>
        public string Title { get; private set; }
        /// <summary>Is file generated, means will be stored to '/tmp/.../'
        /// <br>If generated file will be added to the list of generated file to be removed before refresh to get new file.
        /// </summary>
        public bool IsGenerated { get; private set; }
        /// <summary>
        /// Unlike the other properties, this one has a public setter, so caching can be toggled
        /// after construction.
        /// </summary>
        public bool IsCacheable { get; set; }
        public ViewModelController.MNRect Rect { get; private set; }
        public bool IsGeneratedBLOB { get; private set; }

        public override bool IsAction { get { return true; } }

        /// <summary>
        /// Chains to the eight-argument form with no title, not cacheable, no rect and not a
        /// generated BLOB; that form then supplies applyIfCardNotVisible = false.
        /// </summary>
        public FileToDisplayResultItem(CardPageInfo cardPageInfo, FileToDisplayType type, string path, bool isGenerated) : this(cardPageInfo, type, path, null, isGenerated, false, null, false)
        {
        }

        /// <summary>
        /// The nine-argument overload places applyIfCardNotVisible between isCacheable and rect, so
        /// argument positions differ between the two long overloads.
        /// </summary>
        public FileToDisplayResultItem(CardPageInfo cardPageInfo, FileToDisplayType type, string path, string title, bool isGenerated, bool isCacheable, ViewModelController.MNRect rect, bool isGeneratedblob) : this(cardPageInfo, type, path, title, isGenerated, isCacheable, false, rect, isGeneratedblob)
        {
        }
        
        public FileToDisplayResultItem(CardPageInfo cardPageInfo, FileToDisplayType type, string path, string title, bool isGenerated, bool isCacheable, bool applyIfCardNotVisible, ViewModelController.MNRect rect, bool isGeneratedblob) : base(cardPageInfo, applyIfCardNotVisible)
        {
            Type = type;
            Path = path;
            Title = title;
            IsGenerated = isGenerated;
            IsCacheable = isCacheable;
            Rect = rect;
            IsGeneratedBLOB = isGeneratedblob;
        }
    }

    public class FileToSaveResultItem : PageActionResultItem
    {
        public string Content { get; private set; }
        public string Name { get; private set; }
        /// <summary>
        /// Taken from the constructor's rect parameter.
        /// </summary>
        public ViewModelController.MNRect ButtonRect { get; private set; }

        public override bool IsAction { get { return true; } }

        /// <summary>
        /// Uses the card-only base constructor, so the item is never applied when the card is
        /// hidden.
        /// </summary>
        public FileToSaveResultItem(CardPageInfo cardPageInfo, string content, string name, ViewModelController.MNRect rect) : base(cardPageInfo)
        {
            Content = content;
            Name = name;
            ButtonRect = rect;
        }
    }


    public class FileToUploadResultItem : PageActionResultItem
    {
        public Field Field { get; private set; }
        public bool ByCamera { get; private set; }

        public override bool IsAction { get { return true; } }

        /// <summary>
        /// Field is the target of the upload; ByCamera records how the file is to be obtained.
        /// </summary>
        public FileToUploadResultItem(CardPageInfo cardPageInfo, Field field, bool byCamera) : base(cardPageInfo)
        {
            Field = field;
            ByCamera = byCamera;
        }
    }

    public class DeletedFileResultItem : PageActionResultItem
    {
        public Field Field { get; private set; }
        public override bool IsAction { get { return true; } }

        public DeletedFileResultItem(CardPageInfo cardPageInfo, Field field) : base(cardPageInfo)
        {
            Field = field;
        }
    }

    public class UploadedFileResultItem : PageActionResultItem
    {
        public Field Field { get; private set; }
        public string Path { get; private set; }

        public override bool IsAction { get { return true; } }

        public UploadedFileResultItem(CardPageInfo cardPageInfo, Field field, string path) : base(cardPageInfo)
        {
            Field = field;
            Path = path;
        }
    }

    public class FCMessageBoxResultItem : PageActionResultItem
    {
        /// <summary>
        /// This is the only item here that always passes applyIfCardNotVisible = true. FCMsgBox and
        /// Buttons have public setters and are filled in after construction.
        /// </summary>
        public FCMessageBoxResultItem(CardPageInfo cardPageInfo) : base(cardPageInfo, true) { }
        public FCMessageBox FCMsgBox { get; set; }

        public IList<Utils.Modal.ModalDialogButton> Buttons { get; set; }
        public override bool IsAction { get { return true; } }
    }

    public class FCEditFieldResultItem : PageActionResultItem
    {
        public Field Field { get; private set; }
        public override bool IsAction { get { return true; } }

        /// <summary>
        /// Card-only base constructor, so ApplyIfCardNotVisible stays false.
        /// </summary>
        public FCEditFieldResultItem(CardPageInfo cardPageInfo, Field field) : base(cardPageInfo)
        {
            Field = field;
        }
    }

    public class MessageBoxResultItem : PageActionResultItem
    {
        public string Title { get; private set; }
        public string Text { get; private set; }
        /// <summary>False: will be used as hidden card error message, true: will be used as onClose message (if empty and no HiddenCardErrorMessage, null will be passed to onClose)
        /// </summary>
        public bool FromOnClose { get; private set; }

        public override bool IsAction { get { return true; } }

        public MessageBoxResultItem(CardPageInfo cardPageInfo, string title, string text) : base(cardPageInfo)
        {
            Title = title;
            Text = text;
        }

        /// <summary>
        /// Delegates to the three-argument constructor, which leaves FromOnClose false, and then
        /// sets it.
        /// </summary>
        public MessageBoxResultItem(CardPageInfo cardPageInfo, string title, string text, bool fromOnClose) : this(cardPageInfo, title, text)
        {
            FromOnClose = fromOnClose;
        }

        /// <summary>
        /// Moves the message to the given card page and appends text on a new line; Title and
        /// FromOnClose are kept. For example, Text "A" plus "B" gives "A", a newline, then "B". A
        /// null Text starts as an empty StringBuilder, so the result begins with the newline.
        /// </summary>
        public void appendText(CardPageInfo cardPageInfo, string text)
        {
            this.CardPageInfo = cardPageInfo;
            Text = new System.Text.StringBuilder(Text).AppendLine().Append(text).ToString();
        }
    }

    public class LookupListResultItem : PageActionResultItem
    {
        /// <summary>
        /// Has a public setter, unlike the other properties here, so the lookup result can be
        /// replaced after the item is queued.
        /// </summary>
        public LookupListResult LookupListResult { get; set; }
        public string Caption { get; private set; }
        /// <summary>List items from which lookup was invoked. It can be null if lookup wasn't invoked from list.
        /// </summary>
        public IList<ListItem> OwnerListItems { get; private set; }
        // True if reset control has to be visibile. This prevents field clearing while using of lookup field with manulal edit
        public bool ForceShowReset { get; private set; }

        public override bool IsAction { get { return true; } }

        /// <summary>
        /// Every value comes from the caller; no overload supplies defaults here.
        /// </summary>
        public LookupListResultItem(CardPageInfo cardPageInfo, LookupListResult lookupListResult, bool applyIfCardNotVisible, string caption, IList<ListItem> ownerListItems, bool forceShowReset) : base(cardPageInfo, applyIfCardNotVisible)
        {
            LookupListResult = lookupListResult;
            Caption = caption;
            OwnerListItems = ownerListItems;
            ForceShowReset = forceShowReset;
        }
    }

    public class ZplPrintingResultItem : PageActionResultItem
    {
        public string Path { get; private set; }
        public Field Field { get; private set; }

        public override bool IsAction { get { return true; } }

        /// <summary>
        /// Path and Field are stored as given, and the caller chooses whether printing applies when
        /// the card is hidden.
        /// </summary>
        public ZplPrintingResultItem(CardPageInfo cardPageInfo, string path, Field field, bool applyIfCardNotVisible) : base(cardPageInfo, applyIfCardNotVisible)
        {
            Path = path;
            Field = field;
        }
    }

    public class StageManipulationResultItem : PageActionResultItem
    {
        // Only for RefreshList. For Delete and Back null 
        public Field Field { get; private set; }

        public StageManipulationType Type { get; private set; }

        public string StageCategoryCode { get; private set; }

        public override bool IsAction { get { return false; } }

        /// <summary>
        /// This form leaves Field null.
        /// </summary>
        public StageManipulationResultItem(CardPageInfo cardPageInfo, string stageCategoryCode, StageManipulationType type) : base(cardPageInfo)
        {
            StageCategoryCode = stageCategoryCode;
            Type = type;
        }

        /// <summary>
        /// This form leaves StageCategoryCode null, so which constructor was used shows in which of
        /// the two properties is set.
        /// </summary>
        public StageManipulationResultItem(CardPageInfo cardPageInfo, Field field, StageManipulationType type) : base(cardPageInfo)
        {
            Field = field;
            Type = type;
        }
    }

    public class BarcodeFocusToSetResultItem : PageActionResultItem
    {
        public Field Field { get; private set; }

        public override bool IsAction { get { return false; } }

        /// <summary>
        /// Card-only base constructor; Field is the field meant to receive barcode focus.
        /// </summary>
        public BarcodeFocusToSetResultItem(CardPageInfo cardPageInfo, Field field) : base(cardPageInfo)
        {
            Field = field;
        }
    }

    /// <summary>Exception informs that online call was canceled in order to switch into ConnectedOffline mode or open another card or other reason
    /// </summary>
    public class OnlineCallCanceledException : Exception
    {
        /// <summary>
        /// Carries no message or inner exception; its type alone carries the signal.
        /// </summary>
        public OnlineCallCanceledException()
        {
        }
    }

    /// <summary>Info about the list item what's need to refresh
    /// </summary>
    public class RefreshedInfo
    {
        public PageInfo PageInfo { get; private set; }
        public Card.Card Card { get; private set; }
        public bool IsDrillDownCard { get; private set; }
        public Field Field { get; private set; }
        public Relation Relation { get; private set; }

        /// <summary>
        /// The page form leaves Card, Field and Relation null. Compare takes its page-only branch
        /// whenever PageInfo is set.
        /// </summary>
        public RefreshedInfo(PageInfo pageInfo)
        {
            PageInfo = pageInfo;
        }

        /// <summary>
        /// The card form leaves PageInfo null. Field and Relation are read by Compare only when
        /// isDrillDownCard is true.
        /// </summary>
        public RefreshedInfo(Card.Card card, bool isDrillDownCard, Field field, Relation relation)
        {
            Card = card;
            IsDrillDownCard = isDrillDownCard;
            Relation = relation;
            Field = field;
        }

        /// <summary>
        /// Page-form infos are equal only when both refer to the very same PageInfo object. On the
        /// card path other.Card, other.Field and other.Relation are read directly, so other must
        /// also be card-form (and drill-down when this one is).
        /// </summary>
        public bool Compare(RefreshedInfo other)
        {
            if (PageInfo != null)
                return (object)PageInfo == (object)other.PageInfo;
            // Cheap checks run first: a different page name or drill-down flag rejects the pair
            // before any keys are built.
            if (Card.Page.Name != other.Card.Page.Name)
                return false;
            if (IsDrillDownCard != other.IsDrillDownCard)
                return false;
            if (IsDrillDownCard)
            {
                // The field name and relation number only distinguish drill-down cards; plain
                // cards skip this check.
                if (Field.Name != other.Field.Name || Relation.No != other.Relation.No)
                    return false;
            }

            // Final identity is the offline card id plus the card keys, both built with index 0,
            // so two Card instances of the same record count as equal even when they are
            // different objects.
            return new ListItemIdentifier(Card.OfflineCardId, Card.GetKeys(), 0) ==
                new ListItemIdentifier(other.Card.OfflineCardId, other.Card.GetKeys(), 0);
        }
    }

    /// <summary>
    /// Return value for one step of a repeated execution, with a flag telling the caller to stop.
    /// </summary>
    public class MultiExecutionResult<T>
    {
        public MultiExecutionResult()
        {
            // Sets Result to default(T) explicitly, which is null for reference types and zero or
            // false for value types.
            Result = default(T);
        }
        public T Result { get; set; }

        // Whether it have to be break and return of multiply playing procedure, actually currentlz only retuning Boolean value
        public bool Break { get; set; }
    }

    /// <summary>Storing of item set for a method executed more time with different parameters. Implemented for execution with one parameter.
    /// </summary>
    public class MultiExecutionParam<T>
    {
        /// <summary>
        /// All four values are stored as given. Index and LastIndex are nullable, so callers may
        /// leave the position unknown.
        /// </summary>
        public MultiExecutionParam(T par, int? index, int? lastIndex, Exception lastException)
        {
            Param = par;
            Index = index;
            LastIndex = lastIndex;
            LastException = lastException;
        }
        /// <summary>The item what will be used in the next call. It can be null.
        /// </summary>
        public T Param { get; set; }

        /// <summary>Serial number of this
        /// </summary>
        public int? Index { get; set; }

        /// <summary>Serial number of last execution. If Index equal to LastIndex then it was the last execution.
        /// </summary>
        public int? LastIndex { get; set; }

        /// <summary>Last exception what was haped during execution. It can be null.
        /// </summary>
        public Exception LastException { get; set; }
    }
}
#pragma warning restore 1591
