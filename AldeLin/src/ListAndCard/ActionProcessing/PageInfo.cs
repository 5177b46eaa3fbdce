/*
 * Holds the state behind one displayed page (a list, card or home page) and the parameter objects
 * that fill it. Each constructor copies values from its parameter object, and ListAndCardPageInfo
 * adds page, tag and open-mode data on top of PageInfo. CardPageInfo keeps a working card next to
 * the card it was opened with. It tracks which card items are presented and derives the visible,
 * editable and barcodable field lists from them. Clone builds a new instance from a minimal
 * parameter object, then chains CloneParams through each level, and each level assigns its own
 * fields.
 */
using AldeLin.Barcode;
using AldeLin.Card;
using AldeLin.Favorite;
using AldeLin.Home;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Synchronization;
using AldeLin.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AldeLin.ListAndCard.ActionProcessing
{
    /// <summary>
    /// Edits go to Card, while OriginalCard stays the instance passed in. Reset rebuilds Card from
    /// it, and IsDelayedCardCreationFinished compares the two.
    /// </summary>
    public class CardPageInfo : ListAndCardPageInfo
    {
        private FieldsControl _FieldControl;                        // Must use readonly version FieldControl outside
        private IList<Field> _OriginalBarcodableFields;             // Must use the readonly version OriginalBarcodableFields outside.

        public bool IsOnCloseFunctionCalled { get; set; }

        public CardControllerType Type { get; private set; }
        public AldeLin.Card.Card Card { get; private set; }
        public AldeLin.Card.Card OriginalCard { get; private set; }
        /// <summary>
        /// The setter calls SetModificationTypeToModified only when the page is NotModified, so
        /// assigning a control leaves any other state, such as Added, unchanged.
        /// </summary>
        public FieldsControl FieldControl
        {
            get { return _FieldControl; }
            set { _FieldControl = value; if (ModificationType == PageModificationType.NotModified) SetModificationTypeToModified(); }
        }
        public WorkflowWizardHelper WorkflowWizardHelper { get; set; }
        public bool CloseNeeded { get; set; }
        public AddType AddType { get; private set; }
        /// <summary>
        /// Navigation also needs the page not to hide its drill-down card. The exception is a
        /// single-paging platform on a page marked tablets-only drill-down. For example,
        /// HideDrillDownCard true on a multi-paging platform gives false even when navigation is
        /// possible.
        /// </summary>
        public bool IsNavigationEnabled
        {
            get { return IsNavigationPossible && (!Page.HideDrillDownCard || (MNPlatform.Inst.PlatformBehavior.PagingType == PagingType.Single && Page.Tablets_Only_DrillDown)); }
        }
        public bool IsNavigationPossible { get; private set; }
        public bool JustCreated
        {
            get { return AddType == AddType.AddedNew; }
        }

        /// <summary>
        /// True only in the transition state, where OriginalCard is still in its delayed creation
        /// phase and the working Card has already left it.
        /// </summary>
        public bool IsDelayedCardCreationFinished
        {
            get { return OriginalCard.IsInDelayedCreationPhase() && !Card.IsInDelayedCreationPhase(); }
        }

        public string Title { get; private set; }
        public bool EditedByBarcodeScan { get; private set; }
        // Contains the failed change log item when the card is opened with failed state,
        // so it can be indicated to user.
        public VisibleChangeLogItem FailedChangeLogItem { get; set; }

        // Contains the filters defined from code, used when open page without views.
        public IList<FilterCriteria> PredefinedFilters { get; set; }

        // Index of image to be selected by opening the Cacheable image view.
        // -1 means none selected
        public int SelectedCacheableImageIndex { get; set; }
        // Not cloned, they must be set after cloning.
        public List<CardItem> OriginalPresentedCardItems { get; private set; }
        public List<CardItem> OriginalPresentedCacheableCardItems { get; private set; }
        public List<CardItem> PresentedCardItems { get; private set; }
        public List<CardItem> PresentedCacheableCardItems { get; private set; }

        public string BarcodeFocusFieldName { get; set; }
        public bool IsUpdateStartedOnThisCard { get; set; }
        public Field FieldToEditByWorkflow { get; set; }

        /// <summary>
        /// Rebuilt on every read from the current PresentedCardItems, unlike
        /// OriginalBarcodableFields, which is computed once and cached.
        /// </summary>
        public IList<Field> BarcodableFields
        {
            get { return GetBarcodableFields(PresentedCardItems); }
        }

        /// <summary>
        /// Computed from OriginalPresentedCardItems on first read and kept afterwards. Later
        /// changes to the original items are not reflected unless SetOriginalBarcodableFields
        /// replaces the cache. OriginalPresentedCardItems must be set before the first read.
        /// </summary>
        public IList<Field> OriginalBarcodableFields
        {
            get
            {
                if (_OriginalBarcodableFields == null)
                    _OriginalBarcodableFields = GetBarcodableFields(OriginalPresentedCardItems);

                return _OriginalBarcodableFields;
            }
        }

        /// <summary>
        /// For each item, BarcodeHelper first decides whether it has an editable regex field, and
        /// that answer feeds the visibility helper's barcodable-and-editable test. Only the fields
        /// of passing items are returned, in item order.
        /// </summary>
        private IList<Field> GetBarcodableFields(List<CardItem> cardItems)
        {
            CardItemVisibilityHelper visibilityHelper = new CardItemVisibilityHelper(this);
            return
              cardItems
              .Where(item => visibilityHelper.IsCardItemBarcodeableAndEditable(item, BarcodeHelper.ItHasEditableRegexField(item, Card, visibilityHelper)))
              .Select(item => item.Field)
              .ToList();
        }

        /// <summary>
        /// One field per presented item, in presented order, with no editability filter.
        /// </summary>
        public IList<Field> VisibleFields
        {
            get { return PresentedCardItems.Select(item => item.Field).ToList(); }
        }

        /// <summary>
        /// Whether an item counts as editable depends on whether the workflow wizard is in
        /// progress, so WorkflowWizardHelper must be set before this is read.
        /// </summary>
        public IList<Field> EditableFields
        {
            get
            {
                CardItemVisibilityHelper visibilityHelper = new CardItemVisibilityHelper(this);
                return
                  PresentedCardItems
                  .Where(item => visibilityHelper.IsCardItemEditable(item, WorkflowWizardHelper.IsInProgress))
                  .Select(item => item.Field)
                  .ToList();
            }
        }

        public ChangeLogHierarchyItem ChildHierarchyItem { get; private set; }
        public BarcodeFromList BarcodeFromList { get; set; }
        public CardItemGroupsDefinition ItemGroupsDefinition { get; set; }

        public bool? IsRead { get; set; }

        /// <summary>
        /// Card receives p.Card.Clone() while OriginalCard receives p.Card itself. _FieldControl is
        /// written directly so construction does not mark the page modified.
        /// OriginalPresentedCardItems is not set here and stays null until SetPresentedCardItems
        /// runs.
        /// </summary>
        public CardPageInfo(CardPageInfoConstructorParam p)
          : base(p)
        {
            Type = p.Type;
            Card = p.Card.Clone();
            OriginalCard = p.Card;
            Title = p.Title;
            AddType = p.AddType;
            IsNavigationPossible = p.IsNavigationPossible;
            _FieldControl = p.FieldControl;
            WorkflowWizardHelper = p.WorkflowWizardHelper;

            PresentedCardItems = p.PresentedCardItems;
            PresentedCacheableCardItems = p.PresentedCacheableImageCardItems;
            SelectedCacheableImageIndex = p.SelectedCacheableImageIndex;
            ChildHierarchyItem = p.ChildHierarchyItem;

            ItemGroupsDefinition = p.ItemGroupsDefinition;

            IsRead = p.IsRead;
        }

        /// <summary>
        /// Replaces the working card and tag without touching the modification type, unlike
        /// MergeDummy.
        /// </summary>
        public void SetCard(AldeLin.Card.Card card, string tagName)
        {
            Card = card;
            TagName = tagName;
        }

        /// <summary>
        /// Takes the other page's working card and tag, then marks this page modified whatever its
        /// current state.
        /// </summary>
        public void MergeDummy(CardPageInfo other)
        {
            Card = other.Card;
            TagName = other.TagName;
            SetModificationTypeToModified();
        }

        /// <summary>
        /// Records whether the edit came from a barcode scan. Passing false clears a flag set by an
        /// earlier scan.
        /// </summary>
        public void SetModificationTypeToModified(bool editedByBarcodeScan)
        {
            SetModificationTypeToModified();
            EditedByBarcodeScan = editedByBarcodeScan;
        }

        public string GetFieldCaptionByFC(CardItem item)
        {
            return GetFieldCaptionByFC(item.Field);
        }

        /// <summary>
        /// Uses this page's FieldControl caption when there is one, otherwise the field's localized
        /// name.
        /// </summary>
        public string GetFieldCaptionByFC(Field field)
        {
            return GetFieldCaptionByFC(FieldControl, field);
        }

        /// <summary>
        /// Builds a fresh working card from OriginalCard and clears IsUpdateInProgress on its
        /// items, so no field still shows an update running. The modification type and presented
        /// item lists are left as they are.
        /// </summary>
        public override void Reset()
        {
            Card = OriginalCard.Clone();
            foreach (CardItem cardItem in Card.Items)
            {
                if (cardItem.IsUpdateInProgress)
                { cardItem.IsUpdateInProgress = false; }
            }
        }

        /// <summary>
        /// There are three cases. With setOriginalsToo true, the given lists also become the
        /// originals. With false and no originals yet, the lists presented so far become the
        /// originals before being replaced. With false and originals already stored, only the
        /// presented lists change. The cached original barcodable fields are not cleared here.
        /// </summary>
        public void SetPresentedCardItems(List<CardItem> presentedCardItems, List<CardItem> presentedCacheableCardItems, bool setOriginalsToo)
        {
            if (setOriginalsToo)
            {
                OriginalPresentedCardItems = presentedCardItems;
                OriginalPresentedCacheableCardItems = presentedCacheableCardItems;
            }
            else if (OriginalPresentedCardItems == null)
            {
                OriginalPresentedCardItems = PresentedCardItems;
                OriginalPresentedCacheableCardItems = PresentedCacheableCardItems;
            }

            PresentedCardItems = presentedCardItems;
            PresentedCacheableCardItems = presentedCacheableCardItems;
        }

        /// <summary>
        /// Overwrites the lazily built cache, so OriginalBarcodableFields returns this list instead
        /// of computing one.
        /// </summary>
        public void SetOriginalBarcodableFields(IList<Field> barcodableFields)
        {
            _OriginalBarcodableFields = barcodableFields;
        }

        /// <summary>
        /// The parameter object carries only index, tag, card, type and add type. The constructor
        /// clones the passed card again, and CloneParams then assigns the remaining state.
        /// </summary>
        public override PageInfo Clone()
        {
            CardPageInfo clone = new CardPageInfo(new CardPageInfoConstructorParam(Index, TagName, Card.Clone(), Type, AddType));
            CloneParams(clone);
            return clone;
        }

        // We have to NOT clone OriginalCard! If used, pay attention to it!
        protected void CloneParams(CardPageInfo clone)
        {
            // This resolves to ListAndCardPageInfo.CloneParams, which in turn calls the PageInfo
            // level, so the base state is assigned before the card fields.
            base.CloneParams(clone);

            clone.IsOnCloseFunctionCalled = IsOnCloseFunctionCalled;
            clone.OriginalCard = OriginalCard;
            // Writing _FieldControl rather than going through the FieldControl setter keeps the
            // clone's ModificationType as base.CloneParams copied it.
            clone._FieldControl = FieldControl;
            clone.WorkflowWizardHelper = WorkflowWizardHelper;
            clone.CloseNeeded = CloseNeeded;
            clone.AddType = AddType;
            clone.IsNavigationPossible = IsNavigationPossible;
            clone.Title = Title;
            clone.EditedByBarcodeScan = EditedByBarcodeScan;
            clone.FailedChangeLogItem = FailedChangeLogItem;
            clone.PredefinedFilters = PredefinedFilters;
            clone.SelectedCacheableImageIndex = SelectedCacheableImageIndex;
            clone.BarcodeFocusFieldName = BarcodeFocusFieldName;
            clone.IsUpdateStartedOnThisCard = IsUpdateStartedOnThisCard;
            // List references are assigned, so the clone and this page share the same presented
            // item lists. ChildHierarchyItem, ItemGroupsDefinition, BarcodeFromList and
            // FieldToEditByWorkflow are not assigned and keep the clone's constructor values.
            clone.PresentedCardItems = PresentedCardItems;
            clone.PresentedCacheableCardItems = PresentedCacheableCardItems;
            clone._OriginalBarcodableFields = _OriginalBarcodableFields;
            clone.IsRead = IsRead;
        }

        /// <summary>
        /// Produces the base description and a comma, then a line break, then the card's own text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}, ", base.ToString());
            sb.AppendLine();
            sb.Append(Card.ToString());
            return sb.ToString();
        }
    }

    /// <summary>
    /// Pairs a field with its editable and barcodable-and-editable flags, which are fixed at
    /// construction.
    /// </summary>
    public class PresentedCardItemInfo
    {
        public Field Field { get; private set; }
        public bool IsEditable { get; private set; }
        public bool IsBarcodableAndEditable { get; private set; }

        public PresentedCardItemInfo(Field field, bool isEditable, bool isBarcodableAndEditable)
        {
            Field = field;
            IsEditable = isEditable;
            IsBarcodableAndEditable = isBarcodableAndEditable;
        }
    }

    /// <summary>
    /// Card, Type and AddType are fixed by the constructor. The other values are optional and are
    /// set afterwards by whoever builds the page.
    /// </summary>
    public class CardPageInfoConstructorParam : ListAndCardPageInfoConstructorParam
    {
        public CardControllerType Type { get; private set; }
        public AldeLin.Card.Card Card { get; private set; }
        public AddType AddType { get; private set; }
        public string Title { get; set; }
        public bool IsNavigationPossible { get; set; }
        public int SelectedCacheableImageIndex { get; set; }
        public FieldsControl FieldControl { get; set; }
        public WorkflowWizardHelper WorkflowWizardHelper { get; set; }
        public List<CardItem> PresentedCardItems { get; set; }
        public List<CardItem> PresentedCacheableImageCardItems { get; set; }
        public ChangeLogHierarchyItem ChildHierarchyItem { get; set; }
        public CardItemGroupsDefinition ItemGroupsDefinition { get; set; }
        public bool? IsRead { get; set; }

        /// <summary>
        /// The page passed to the base comes from the card itself, so a card whose Page is null
        /// yields a page info with no page.
        /// </summary>
        public CardPageInfoConstructorParam(int index, string tagName, AldeLin.Card.Card card, CardControllerType type, AddType addType)
          : base(index, card.Page, tagName)
        {
            Card = card;
            Type = type;
            AddType = addType;
            // Any non-default add type counts as added, so the page starts as
            // Added. The default value leaves it NotModified.
            IsAdded = addType != default(AddType);
            SelectedCacheableImageIndex = -1;
        }
    }

    /// <summary>
    /// Holds either a single field or a group id with its fields. GroupId is null exactly when the
    /// field constructor was used, and FieldsOfGroup is then null.
    /// </summary>
    public class CardItemGroupOrItemId
    {
        public string GroupId { get; private set; }
        public List<Field> FieldsOfGroup { get; private set; }
        public Field Field { get; private set; }

        public CardItemGroupOrItemId(Field field)
        {
            Field = field;
        }

        public CardItemGroupOrItemId(string groupId)
        {
            GroupId = groupId;
            FieldsOfGroup = new List<Field>();
        }

        public override string ToString()
        {
            // A null GroupId marks the single-field form, so only Field is read. Otherwise each
            // group field name is appended after the id.
            if (GroupId == null)
                return "Field = " + Field.Name;
            else
            {
                StringBuilder stringBuilder = new StringBuilder("Group id = " + GroupId);
                foreach (var field in FieldsOfGroup)
                {
                    stringBuilder.AppendFormat(", field = {0}", field.Name);
                }
                return stringBuilder.ToString();
            }
        }
    }

    /// <summary>
    /// Home pages are always created with index 0. The added flag maps straight to Added or
    /// NotModified, and RowIds is left for callers to fill.
    /// </summary>
    public class HomePageInfo : PageInfo
    {
        public List<HomeGroupItem> Groups { get; private set; }
        public bool IsGroupItemSelectable { get; private set; }
        public bool IsRestored { get; set; }
        public Dictionary<int, HomeRowId> RowIds { get; set; }

        public HomePageInfo(bool isGroupItemSelectable, List<HomeGroupItem> groups, bool isRestored, bool added)
          : base(new PageInfoConstructorParam(0) { ModificationType = added ? PageModificationType.Added : PageModificationType.NotModified })
        {
            IsGroupItemSelectable = isGroupItemSelectable;
            IsRestored = isRestored;
            Groups = groups;
        }
    }

    /// <summary>
    /// Adds the page definition, tag, hierarchy item and open-mode flags shared by list and card
    /// pages. Derived types supply Reset.
    /// </summary>
    public abstract class ListAndCardPageInfo : PageInfo
    {
        public abstract void Reset();

        public string TagName { get; set; }
        public ChangeLogHierarchyItem HierarchyItem { get; private set; }
        public Page Page { get; private set; }
        public bool IsDefaultDrillDown { get; private set; }
        public FlowFieldListOpenType? OpenType { get; private set; }
        public bool IsReplaceNeeded { get; private set; }
        public bool IsRefreshNeeded { get; set; }
        public bool ParentCouldBeDeleted { get; set; }
        public ListAndCardControllerBase.FavoriteMenu HasFavoriteMenu { get; set; }
        public FavoriteId FavoriteId { get; set; }

        /// <summary>
        /// A page counts as appeared only while visible and either marked for replacement or opened
        /// with the WithScrollOrReplace mode.
        /// </summary>
        public bool IsAppeared { get { return IsVisible && (IsReplaceNeeded || WithScrollOrReplaceOpenType); } }
        /// <summary>
        /// A null OpenType counts as not WithScrollOrReplace.
        /// </summary>
        public bool WithScrollOrReplaceOpenType { get { return OpenType != null && OpenType.Value == FlowFieldListOpenType.WithScrollOrReplace; } }

        protected ListAndCardPageInfo(ListAndCardPageInfoConstructorParam p)
          : base(p)
        {
            Page = p.Page;
            TagName = p.TagName;
            HierarchyItem = p.HierarchyItem;
            IsDefaultDrillDown = p.IsDefaultDrillDown;
            IsReplaceNeeded = p.IsReplaceNeeded;
            OpenType = p.OpenType;
            HasFavoriteMenu = p.HasFavoriteMenu;
            FavoriteId = p.FavoriteId;
        }

        /// <summary>
        /// Assigns this level's fields after the PageInfo level. Page and HierarchyItem are
        /// assigned as they stand rather than cloned.
        /// </summary>
        protected void CloneParams(ListAndCardPageInfo clone)
        {
            base.CloneParams(clone);

            clone.TagName = TagName;
            clone.HierarchyItem = HierarchyItem;
            clone.Page = Page;
            clone.IsDefaultDrillDown = IsDefaultDrillDown;
            clone.OpenType = OpenType;
            clone.IsReplaceNeeded = IsReplaceNeeded;
            clone.IsRefreshNeeded = IsRefreshNeeded;
            clone.ParentCouldBeDeleted = ParentCouldBeDeleted;
            clone.HasFavoriteMenu = HasFavoriteMenu;
            clone.FavoriteId = FavoriteId;
        }

        public void ShowHide(bool show)
        {
            IsVisible = show;
        }

        /// <summary>
        /// Both a missing control and a missing caption fall back to the field's localized name, so
        /// the result depends on field.LocalizedName in those cases.
        /// </summary>
        public static string GetFieldCaptionByFC(FieldsControl fieldControl, Field field)
        {
            if (fieldControl == null)
                return field.LocalizedName;

            String label = fieldControl.GetValue(field.Name, FCItemType.Caption);
            return label == null ? field.LocalizedName : label;
        }
    }

    public class ListAndCardPageInfoConstructorParam : PageInfoConstructorParam
    {
        public string TagName { get; private set; }
        public Page Page { get; private set; }
        public ChangeLogHierarchyItem HierarchyItem { get; set; }
        public bool IsDefaultDrillDown { get; set; }
        public bool IsReplaceNeeded { get; set; }
        public FlowFieldListOpenType? OpenType { get; set; }
        public ListAndCardControllerBase.FavoriteMenu HasFavoriteMenu { get; set; }
        public FavoriteId FavoriteId { get; set; }
        /// <summary>
        /// Write-only shortcut for ModificationType. True gives Added, false gives NotModified, and
        /// null leaves the current value alone.
        /// </summary>
        public bool? IsAdded
        {
            set
            {
                if (value != null)
                    ModificationType = value.Value ? PageModificationType.Added : PageModificationType.NotModified;
            }
        }

        /// <summary>
        /// Defaults to the Add favorite menu and NotModified. A derived parameter that sets IsAdded
        /// afterwards overrides the modification type.
        /// </summary>
        public ListAndCardPageInfoConstructorParam(int index, Page page, string tagName)
          : base(index)
        {
            Page = page;
            TagName = tagName;
            HasFavoriteMenu = ListAndCardControllerBase.FavoriteMenu.Add;
            ModificationType = PageModificationType.NotModified;
        }
    }
}
