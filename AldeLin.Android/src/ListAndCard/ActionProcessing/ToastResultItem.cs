/*
 * Defines the entries a page action can add to its result, plus an exception type and a record of
 * what was refreshed. Each entry states through IsAction whether it is an action. File display,
 * save, upload, deleted-file and uploaded-file entries, FC message boxes and edit fields, message
 * boxes, lookup lists and ZPL printing are actions. Toasts, sound notifications, stage
 * manipulations, barcode focus and set-focus entries are not. Most values are fixed at
 * construction, and a few have public setters so they can be filled in later.
 */
using AldeLin.Model.Configuration;

namespace AldeLin.ListAndCard.ActionProcessing
{
    public class ToastResultItem : PageActionResultItem
    {
        public string Text { get; private set; }

        public bool ForceToShow { get; private set; }

        public override bool IsAction { get { return false; } }

        /// <summary>
        /// ForceToShow stays false with this constructor.
        /// </summary>
        public ToastResultItem(CardPageInfo cardPageInfo, string text) : base(cardPageInfo)
        {
            Text = text;
        }

        public ToastResultItem(CardPageInfo cardPageInfo, string text, bool forceToShow) : base(cardPageInfo)
        {
            Text = text;
            ForceToShow = forceToShow;
        }
    }

    /// <summary>
    /// Reports success or failure through IsSuccess and is not an action.
    /// </summary>
    public class SoundNotificationResultItem : PageActionResultItem
    {
        public bool IsSuccess { get; private set; }

        public override bool IsAction { get { return false; } }

        public SoundNotificationResultItem(CardPageInfo cardPageInfo, bool isSuccess)
            : base(cardPageInfo)
        {
            IsSuccess = isSuccess;
        }
    }

    public class FileToDisplayResultItem : PageActionResultItem
    {
        public FileToDisplayType Type { get; private set; }
        public string Path { get; private set; }
        public string Title { get; private set; }
        public bool IsGenerated { get; private set; }
        /// <summary>
        /// Unlike the other values here, IsCacheable can be changed after construction.
        /// </summary>
        public bool IsCacheable { get; set; }

        public override bool IsAction { get { return true; } }

        /// <summary>
        /// Shorthand with no title and IsCacheable false.
        /// </summary>
        public FileToDisplayResultItem(CardPageInfo cardPageInfo, FileToDisplayType type, string path, bool isGenerated)
            : this(cardPageInfo, type, path, null, isGenerated, false)
        {
        }

        public FileToDisplayResultItem(CardPageInfo cardPageInfo, FileToDisplayType type, string path, string title, bool isGenerated, bool isCacheable)
            : base(cardPageInfo)
        {
            Type = type;
            Path = path;
            Title = title;
            IsGenerated = isGenerated;
            IsCacheable = isCacheable;
        }
    }

    public class FileToSaveResultItem : PageActionResultItem
    {
        public string Content { get; private set; }

        public string Name { get; private set; }

        public AldeLin.ViewModelController.MNRect ButtonRect { get; private set; }

        public override bool IsAction { get { return true; } }

        public FileToSaveResultItem(CardPageInfo cardPageInfo, string content, string name, AldeLin.ViewModelController.MNRect rect)
            : base(cardPageInfo)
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

        public FileToUploadResultItem(CardPageInfo cardPageInfo, Field field, bool byCamera)
            : base(cardPageInfo)
        {
            Field = field;
            ByCamera = byCamera;
        }
    }

    public class DeletedFileResultItem : PageActionResultItem
    {
        public Field Field { get; private set; }

        public override bool IsAction { get { return true; } }

        public DeletedFileResultItem(CardPageInfo cardPageInfo, Field field)
            : base(cardPageInfo)
        {
            Field = field;
        }
    }

    public class UploadedFileResultItem : PageActionResultItem
    {
        public Field Field { get; private set; }

        public string Path { get; private set; }

        public override bool IsAction { get { return true; } }

        public UploadedFileResultItem(CardPageInfo cardPageInfo, Field field, string path)
            : base(cardPageInfo)
        {
            Field = field;
            Path = path;
        }
    }

    public class FCMessageBoxResultItem : PageActionResultItem
    {
        public FCMessageBoxResultItem(CardPageInfo cardPageInfo) : base(cardPageInfo) { }

        /// <summary>
        /// The message box and its buttons are not set by the constructor and stay null until
        /// assigned.
        /// </summary>
        public FCMessageBox FCMsgBox { get; set; }

        public System.Collections.Generic.IList<Utils.Modal.ModalDialogButton> Buttons { get; set; }

        public override bool IsAction { get { return true; } }
    }

    public class FCEditFieldResultItem : PageActionResultItem
    {
        public Field Field { get; private set; }

        public override bool IsAction { get { return true; } }

        public FCEditFieldResultItem(CardPageInfo cardPageInfo, Field field) : base(cardPageInfo)
        {
            Field = field;
        }
    }

    public class MessageBoxResultItem : PageActionResultItem
    {
        public string Title { get; private set; }

        public string Text { get; private set; }

        public bool FromOnClose { get; private set; }

        public override bool IsAction { get { return true; } }

        public MessageBoxResultItem(CardPageInfo cardPageInfo, string title, string text) : base(cardPageInfo)
        {
            Title = title;
            Text = text;
        }

        /// <summary>
        /// FromOnClose is false unless this constructor is used.
        /// </summary>
        public MessageBoxResultItem(CardPageInfo cardPageInfo, string title, string text, bool fromOnClose) : this(cardPageInfo, title, text)
        {
            FromOnClose = fromOnClose;
        }

        /// <summary>
        /// Repoints the item to the given card page and adds text on a new line, letting one item
        /// carry several messages. Example: Text "A" plus "B" becomes "A", a newline, then "B"; a
        /// null Text yields just the newline and "B".
        /// </summary>
        public void appendText(CardPageInfo cardPageInfo, string text)
        {
            CardPageInfo = cardPageInfo;
            Text = new System.Text.StringBuilder(Text).AppendLine().Append(text).ToString();
        }
    }

    public class LookupListResultItem : PageActionResultItem
    {
        public LookupListResult LookupListResult { get; set; }

        public override bool IsAction { get { return true; } }

        public LookupListResultItem(CardPageInfo cardPageInfo, LookupListResult lookupListResult)
            : base(cardPageInfo)
        {
            LookupListResult = lookupListResult;
        }
    }

    public class ZplPrintingResultItem : PageActionResultItem
    {
        public string Path { get; private set; }

        public bool IsGenerated { get; private set; }

        public string PrinterName { get; private set; }

        public override bool IsAction { get { return true; } }

        /// <summary>
        /// printerName comes before isGenerated in this parameter list, while the properties are
        /// declared in the other order.
        /// </summary>
        public ZplPrintingResultItem(CardPageInfo cardPageInfo, string path, string printerName, bool isGenerated) : base(cardPageInfo)
        {
            Path = path;
            IsGenerated = isGenerated;
            PrinterName = printerName;
        }
    }

    public class StageManipulationResultItem : PageActionResultItem
    {
        public Field Field { get; private set; }

        public StageManipulationType Type { get; private set; }

        public string StageCategoryCode { get; private set; }

        public override bool IsAction { get { return false; } }

        /// <summary>
        /// Built either from a stage category code or from a field; whichever is not given stays
        /// null.
        /// </summary>
        public StageManipulationResultItem(CardPageInfo cardPageInfo, string stageCategoryCode, StageManipulationType type)
            : base(cardPageInfo)
        {
            StageCategoryCode = stageCategoryCode;
            Type = type;
        }

        public StageManipulationResultItem(CardPageInfo cardPageInfo, Field field, StageManipulationType type)
            : base(cardPageInfo)
        {
            Field = field;
            Type = type;
        }
    }

    public class BarcodeFocusToSetResultItem : PageActionResultItem
    {
        public Field Field { get; private set; }

        public override bool IsAction
        {
            get
            {
                return false;
            }
        }

        public BarcodeFocusToSetResultItem(CardPageInfo cardPageInfo, Field field) : base(cardPageInfo)
        {
            Field = field;
        }
    }

    public class SetFocusResultItem : PageActionResultItem
    {
        public override bool IsAction { get { return false; } }

        /// <summary>
        /// Holds only the card page and no other data.
        /// </summary>
        public SetFocusResultItem(CardPageInfo cardPageInfo) : base(cardPageInfo) { }
    }

    /// <summary>
    /// Adds no members to Exception, so only its type tells it apart.
    /// </summary>
    public class OnlineCallCanceledException : System.Exception
    {

    }

    /// <summary>
    /// Records one refreshed target in one of two shapes: a page info alone, or a card with its
    /// drill-down flag, field and relation. The members of the other shape keep their defaults,
    /// null or false.
    /// </summary>
    public class RefreshedInfo
    {
        public RefreshedInfo(PageInfo pageInfo)
        {
            PageInfo = pageInfo;
        }

        public RefreshedInfo(Card.Card card, bool isDrillDownCard, Field field, Relation relation)
        {
            Card = card;
            IsDrillDownCard = isDrillDownCard;
            Relation = relation;
            Field = field;
        }

        public PageInfo PageInfo { get; private set; }

        public Card.Card Card { get; private set; }

        public bool IsDrillDownCard { get; private set; }

        public Field Field { get; private set; }

        public Relation Relation { get; private set; }

    }
}
