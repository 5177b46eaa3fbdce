/*
 * Tracks the state of each open page in a list/card page stack: its position, whether it was
 * added, modified or closed, and its selection and focus flags. ListAndCardPageInfo adds the page
 * configuration and navigation options. CardPageInfo adds a card being edited: it keeps a working
 * clone of the card alongside the card it was opened with, so Reset can return to the opening
 * state. It also carries workflow wizard progress and per-field captions taken from an optional
 * field control.
 */
namespace AldeLin.ListAndCard.ActionProcessing
{
    public class PageInfo
    {
        public int Index { get; private set; }
        public PageModificationType ModificationType { get; private set; }
        public bool IsSelected { get; set; }
        public bool IsFirstVisible { get; set; }
        public bool IsCurrentFocused { get; set; }
        public bool IsLastUserSetFocused { get; set; }
        public int? FocusedRowIndex { get; set; }

        public PageInfo(int index, PageModificationType modificationType)
        {
            this.Index = index;
            this.ModificationType = modificationType;
        }

        public void SetModificationTypeToClosed()
        {
            ModificationType = PageModificationType.Closed;
        }

        /// <summary>
        /// A page that was added stays Added when edited, so it is still treated as new rather than
        /// as a changed existing page.
        /// </summary>
        public void SetModificationTypeToModified()
        {
            if (ModificationType == PageModificationType.Added)
                return;
            ModificationType = PageModificationType.Modified;
        }

        public void SetModificationTypeToNotModified()
        {
            ModificationType = PageModificationType.NotModified;
        }

        /// <summary>
        /// Shifts the page one slot down, for when an earlier page in the stack is removed. Nothing
        /// stops the index from going below zero.
        /// </summary>
        public void DecrementIndex()
        {
            Index--;
        }

        public override string ToString()
        {
            return string.Format("Index: {0}, status = {1}", Index, ModificationType);
        }
    }

    public abstract class ListAndCardPageInfo : PageInfo
    {
        public string TagName { get; protected set; }
        public AldeLin.Card.ChangeLogHierarchyItem HierarchyItem { get; private set; }
        public AldeLin.Model.Configuration.Page Page { get; private set; }
        public bool IsDefaultDrillDown { get; private set; }
        public AldeLin.Card.FlowFieldListOpenType? OpenType { get; private set; }
        public bool IsReplaceNeeded { get; private set; }
        public bool IsRefreshNeeded { get; set; }
        public bool ParentCouldBeDeleted { get; set; }
        public ListAndCardControllerBase.FavoriteMenu HasFavoriteMenu { get; set; }
        public AldeLin.Favorite.FavoriteId FavoriteId { get; set; }
        public bool HasBarcodeFocus { get; set; }
        public bool IsLastUserSetBarcodeFocus { get; set; }
        

        /// <summary>
        /// The added flag is the only input to the starting state: true gives Added, false gives
        /// NotModified.
        /// </summary>
        protected ListAndCardPageInfo(int index, string tagName, AldeLin.Model.Configuration.Page page, AldeLin.Card.ChangeLogHierarchyItem hierarchyItem, bool added, bool isDefaultDrillDown, bool isReplaceNeeded, AldeLin.Card.FlowFieldListOpenType? openType, ListAndCardControllerBase.FavoriteMenu hasFavoriteMenu, AldeLin.Favorite.FavoriteId favoriteId)
            : base(index, added ? PageModificationType.Added : PageModificationType.NotModified)
        {
            this.TagName = tagName;
            this.Page = page;
            this.HierarchyItem = hierarchyItem;
            this.IsDefaultDrillDown = isDefaultDrillDown;
            this.IsReplaceNeeded = isReplaceNeeded;
            this.OpenType = openType;
            this.HasFavoriteMenu = hasFavoriteMenu;
            this.FavoriteId = favoriteId;
        }

        /// <summary>
        /// Each subclass decides what returning to the opening state means for its own data.
        /// </summary>
        public abstract void Reset();
    }

    public class CardPageInfo : ListAndCardPageInfo
    {
        public bool IsOnCloseFunctionCalled { get; set; }

        public AldeLin.Card.CardControllerType Type { get; private set; }
        public AldeLin.Card.Card Card { get; private set; }
        public AldeLin.Card.Card OriginalCard { get; private set; }
        public AldeLin.Model.Configuration.FieldsControl FieldControl { get; set; }
        public bool CloseNeeded { get; set; }
        public AddType AddType { get; private set; }
        public bool IsNavigationPossible { get; set; }
        /// <summary>
        /// True only for pages opened to create a new record, not for other add types.
        /// </summary>
        public bool JustCreated { get { return AddType == AddType.AddedNew; } }
        public string Title { get; private set; }
        public bool EditedByBarcodeScan { get; private set; }
        public AldeLin.Synchronization.VisibleChangeLogItem FailedChangeLogItem { get; set; }
        public System.Collections.Generic.IList<AldeLin.Model.FilterCriteria> PredefinedFilters { get; set; }
        public int SelectedCacheableImageIndex { get; set; }
        public System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<uint, AldeLin.Card.WorkflowWizardHelper.FieldState>> WorkFlowFieldStates { get; private set; }
        public uint WorkFlowCurrentStage { get; private set; }
        public int WorkFlowPreviousClickedCount { get; private set; }
        public int WorkFlowStageRestarted { get; private set; }
        public string BarcodeFocusFieldName { get; set; }

        /// <summary>
        /// Delegates with no field control, so captions fall back to the fields' localized names.
        /// </summary>
        public CardPageInfo(int index, string tagName, AldeLin.Card.CardControllerType type, AldeLin.Card.Card card, AldeLin.Card.ChangeLogHierarchyItem hierarchyItem, string title, AddType addType, bool isDefaultDrillDown, bool isReplaceNeeded, AldeLin.Card.FlowFieldListOpenType? openType, ListAndCardControllerBase.FavoriteMenu hasFavoriteMenu, AldeLin.Favorite.FavoriteId favoriteId, bool isNavigationPossible, int selectedCacheableIndex)
            : this(index, tagName, type, card, hierarchyItem, title, addType, isDefaultDrillDown, isReplaceNeeded, openType, hasFavoriteMenu, favoriteId, isNavigationPossible, selectedCacheableIndex, null)
        {
        }

        /// <summary>
        /// The workflow state is assigned after the chained constructor runs. A page opened through
        /// the other constructors keeps a null state dictionary and zero counters.
        /// </summary>
        public CardPageInfo(int index, string tagName, AldeLin.Card.CardControllerType type, AldeLin.Card.Card card, AldeLin.Card.ChangeLogHierarchyItem hierarchyItem, string title, AddType addType, bool isDefaultDrillDown, bool isReplaceNeeded, AldeLin.Card.FlowFieldListOpenType? openType, ListAndCardControllerBase.FavoriteMenu hasFavoriteMenu, AldeLin.Favorite.FavoriteId favoriteId, bool isNavigationPossible, int selectedCacheableIndex, System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<uint, AldeLin.Card.WorkflowWizardHelper.FieldState>> workFlowFieldStates, uint workFlowCurrentStage, int workFlowPreviousClickedCount, int workFlowStageRestarted)
            : this(index, tagName, type, card, hierarchyItem, title, addType, isDefaultDrillDown, isReplaceNeeded, openType, hasFavoriteMenu, favoriteId, isNavigationPossible, selectedCacheableIndex, null)
        {
            WorkFlowFieldStates = workFlowFieldStates;
            WorkFlowCurrentStage = workFlowCurrentStage;
            WorkFlowPreviousClickedCount = workFlowPreviousClickedCount;
            WorkFlowStageRestarted = workFlowStageRestarted;
        }

        /// <summary>
        /// The working Card is a clone and OriginalCard is the instance passed in, so edits to Card
        /// do not reach the original. Any AddType other than NotAdded starts the page as Added.
        /// </summary>
        public CardPageInfo(int index, string tagName, AldeLin.Card.CardControllerType type, AldeLin.Card.Card card, AldeLin.Card.ChangeLogHierarchyItem hierarchyItem, string title, AddType addType, bool isDefaultDrillDown, bool isReplaceNeeded, AldeLin.Card.FlowFieldListOpenType? openType, ListAndCardControllerBase.FavoriteMenu hasFavoriteMenu, AldeLin.Favorite.FavoriteId favoriteId, bool isNavigationPossible, int selectedCacheableIndex, AldeLin.Model.Configuration.FieldsControl fieldControl)
            : base(index, tagName, card.Page, hierarchyItem, addType != AddType.NotAdded, isDefaultDrillDown, isReplaceNeeded, openType, hasFavoriteMenu, favoriteId)
        {
            Type = type;
            this.Card = card.Clone();
            OriginalCard = card;
            Title = title;
            this.AddType = addType;
            IsNavigationPossible = isNavigationPossible;
            FieldControl = fieldControl;
            SelectedCacheableImageIndex = selectedCacheableIndex;
        }

        /// <summary>
        /// Replaces only the working card and tag. OriginalCard is left alone, so Reset still goes
        /// back to the card the page was opened with.
        /// </summary>
        public void SetCard(AldeLin.Card.Card card, string tagName)
        {
            this.Card = card;
            this.TagName = tagName;
        }

        /// <summary>
        /// Records whether this edit came from a barcode scan. The flag is overwritten on every
        /// call, so it reflects only the latest edit.
        /// </summary>
        public void SetModificationTypeToModified(bool editedByBarcodeScan)
        {
            base.SetModificationTypeToModified();
            EditedByBarcodeScan = editedByBarcodeScan;
        }
        

        public string GetItemCaption(AldeLin.Card.CardItem item)
        {
            return GetItemCaption(item.Field);
        }

        public string GetItemCaption(AldeLin.Model.Configuration.Field field)
        {
            return GetItemCaption(FieldControl, field);
        }

        /// <summary>
        /// Uses the caption from the field control when one is configured for the field. If there
        /// is no control or no caption, it falls back to the field's localized name.
        /// </summary>
        public static string GetItemCaption(AldeLin.Model.Configuration.FieldsControl fieldControl, AldeLin.Model.Configuration.Field field)
        {
            if (fieldControl == null)
                return field.LocalizedName;
            string value = fieldControl.GetValue(field.Name, AldeLin.Model.Configuration.FCItemType.Caption);
            if (value == null)
                return field.LocalizedName;
            return value;
        }

        /// <summary>
        /// After this, Card is the same instance as OriginalCard rather than a fresh clone. Items
        /// still marked as updating are cleared so the restored card does not show pending updates.
        /// </summary>
        public override void Reset()
        {
            Card = OriginalCard;

            foreach (AldeLin.Card.CardItem item in Card.Items)
            {
                if (item.IsUpdateInProgress)
                {
                    item.IsUpdateInProgress = false;
                }
            }
        }

        public override string ToString()
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            stringBuilder.AppendFormat("{0}, ", base.ToString());
            stringBuilder.AppendLine();
            stringBuilder.Append(Card.ToString());
            return stringBuilder.ToString();
        }
    }
}
