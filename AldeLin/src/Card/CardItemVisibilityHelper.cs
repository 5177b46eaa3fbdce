using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Style;
using AldeLin.ViewModelController;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeLin.Card
{
    /// <summary>
    /// Decides whether a card field is shown as a row and whether it can be edited, from the
    /// controller type, any running workflow, the page's field control groups and the delayed
    /// creation phase.
    /// </summary>
    public class CardItemVisibilityHelper : ICardItemVisibility
    {
        /// <summary>
        /// The card to check against
        /// </summary>
        private Card _Card;


        /// <summary>
        /// The type of the CardControllerType
        /// </summary>
        private CardControllerType _Type;

        /// <summary>
        /// The failed change log item for cardcontroller type equal to CardControllerType.SyncFailed
        /// </summary>
        private ChangeLogItem _FailedChangeLogItem;

        /// <summary>
        /// Predefined filters. CardController::PredefinedFilters
        /// </summary>
        private IList<FilterCriteria> _PredefinedFilters;

        public FieldsControl FieldControl { get; set; }

        public WorkflowWizardHelper WorkflowWizardHelper { get; set; }

        public CardItemVisibilityHelper(CardPageInfo cardPageInfo) :
            this(cardPageInfo.Card, cardPageInfo.Type, (ChangeLogItem)cardPageInfo.FailedChangeLogItem, cardPageInfo.PredefinedFilters, cardPageInfo.FieldControl, cardPageInfo.WorkflowWizardHelper)
        {}
        public CardItemVisibilityHelper(Card card, CardControllerType type, ChangeLogItem failedChangeLogItem, IList<FilterCriteria> predefinedFilters)
            : this(card, type, failedChangeLogItem, predefinedFilters, null, null)
        {
        }
        public CardItemVisibilityHelper(Card card, CardControllerType type, ChangeLogItem failedChangeLogItem,
            IList<FilterCriteria> predefinedFilters, FieldsControl fieldControl, WorkflowWizardHelper workflowWizardHelper) : base()
        {
            this._Card = card;
            this.FieldControl = fieldControl;
            this.WorkflowWizardHelper = workflowWizardHelper;
            this._Type = type;
            this._FailedChangeLogItem = failedChangeLogItem;
            this._PredefinedFilters = predefinedFilters;
        }

        private bool IsNotSyncReOpen { get { return CardController.IsTypeNotSyncReOpen(_Type); } } //For type != CardControllerType.SyncFailed

        bool ICardItemVisibility.IsCardItemRowVisibleByConfig(Field field)
        {
            return IsCardItemRowVisibleByConfig(_Card, _Card.GetCardItemByField(field), FieldControl, this.WorkflowWizardHelper, _Type);
        }

        bool ICardItemVisibility.IsCardItemRowVisibleByConfig(Field field, bool checkFieldControl)
        {
            return IsCardItemRowVisibleByConfig(_Card, _Card.GetCardItemByField(field), FieldControl, this.WorkflowWizardHelper, _Type, checkFieldControl);
        }

        bool ICardItemVisibility.IsCardItemEditable(Field field, bool forWorkflow)
        {
            return IsCardItemEditable(_Type, _FailedChangeLogItem, _PredefinedFilters, _Card, _Card.GetCardItemByField(field), FieldControl, this.WorkflowWizardHelper, forWorkflow);
        }

        public static bool IsCardItemEditable(CardControllerType cardControllerType, ChangeLogItem failedChangeLogItem, IList<FilterCriteria> predefinedFilters,
            Card card, CardItem item, FieldsControl fieldsControl, WorkflowWizardHelper workflowWizardHelper, bool forWorkflow)
        {
            // When we are on the review sync failed parent page the card item is never editable
            if (cardControllerType == CardControllerType.SyncFailedParent)
            {
                return false;
            }
            /// If it is the review sync failed page then check if the field is part of the changelog when the record creation was offline
            /// The  card item is editable when returns true
            /// It was part of the modifed columns for the create change log
            /// It is not a predefined filter
            if (cardControllerType == CardControllerType.SyncFailed)
            {
                // In the sync-failed review, only fields that were modified in the failed change
                // can be edited. For a creation, predefined filter fields are excluded as well.
                return failedChangeLogItem != null &&
                       failedChangeLogItem.ModifiedValues.Any(mv => mv.FieldName == item.Field.Name) && //It was part of the modifed columns for the create change log
                       (failedChangeLogItem.Type != CLType.Creation || predefinedFilters == null || !predefinedFilters.Any(pf => pf.Field.Name == item.Field.Name)); //safety check there won't be any predefined filters when creation since it is immediate

            }

           // Page update permission is required as well. A workflow can validate a non-editable
           // field only when forWorkflow is set.
           if 
               (//IsEditable: If the field is not editable them it should not be editable of course;)
                //IsWorkflowToValidate: Fields workflow value are validated if marker as such
                (item.Field.IsEditable || (forWorkflow && item.Field.IsWorkflowToValidate)) &&
                card.Page.UpdateAllowed
                )
            {
                if (workflowWizardHelper != null && workflowWizardHelper.IsFieldReadOnly(item.Field))
                {
                    return false;
                }
                // The read-only group of the field control is checked last; without a field
                // control, the field stays editable.
                return fieldsControl == null || !fieldsControl.Is(item.Field.Name, FCItemType.ReadOnly);
            }
            return false;
        }

        public static bool IsCardItemRowVisibleByConfig(Card card, CardItem item, FieldsControl fieldControl, WorkflowWizardHelper workflowWizardHelper, CardControllerType type)
        {
            return IsCardItemRowVisibleByConfig(card, item, fieldControl, workflowWizardHelper, type, true);
        }
        public static bool IsCardItemRowVisibleByConfig(Card card, CardItem item, FieldsControl fieldControl, WorkflowWizardHelper workflowWizardHelper, CardControllerType type, bool checkFieldControl)
        {
            return IsCardItemRowVisibleByConfig(card, item, fieldControl, workflowWizardHelper, type, checkFieldControl, false);
        }
        public static bool IsCardItemRowVisibleByConfig(Card card, CardItem item, FieldsControl fieldControl, WorkflowWizardHelper workflowWizardHelper, CardControllerType type, bool checkFieldControl, bool skipCacheableImage)
        {
            //IsVisible: Fields that are not marked as visible should not appear
            //IsFlowFilter: Flow filter fields should not appear
            //IsDisplayInMenu: Fields displayed in the menu only appear as rows when they are cacheable images,
            //               unless skipCacheableImage is set
            if (!item.Field.IsVisible || item.Field.IsFlowFilter)
            {
                return false;
            }
            if (item.Field.IsDisplayInMenu)
            {
                // Operator precedence reads this as !cacheable || (skip && cacheable). A menu
                // field is therefore shown only when it is a cacheable image and
                // skipCacheableImage is false.
                if (!item.Field.IsCacheableImage || skipCacheableImage && item.Field.IsCacheableImage)
                {
                    return false;
                }
            }

            bool visibleByConfig = true;

            //otherwise that would override the hidden behaviour
            bool? isWorkflowInProgress = null;
            //For non-CardControllerType.SyncFailed check if the field is part of a running workflow. The workflow wizard helper determines what should appear
            if (CardController.IsTypeNotSyncReOpen(type) && workflowWizardHelper != null && workflowWizardHelper.IsInProgress)
            {
                // A running workflow decides visibility. Setting isWorkflowInProgress here also
                // turns off the delayed-creation rule below, although the hidden group can still
                // hide the field.
                isWorkflowInProgress = visibleByConfig = workflowWizardHelper.IsFieldVisible(item.Field);
            }

            //We should not display the fields which are in the hidden control group for the page
            if (checkFieldControl && fieldControl != null && fieldControl.Is(item.Field.Name, FCItemType.Hidden))
            {
                visibleByConfig = false;
            }

            //If we are in a delayed creation phase en can not chage pages the only visible fields are the required ones
            if (CardController.IsTypeNotSyncReOpen(type) && isWorkflowInProgress == null && card.IsInDelayedCreationPhase())
            {
                // This overwrites the earlier results, including the hidden group, so in the
                // delayed creation phase fields required for insert are shown even if they are in
                // the hidden group.
                visibleByConfig = item.Field.IsRequiredForInsert;
            }
            return visibleByConfig;
        }

        public bool IsCardItemEditable(CardItem item, bool forWorkFlow)
        {
            return IsCardItemEditable(_Type, _FailedChangeLogItem, _PredefinedFilters, _Card, item, FieldControl, this.WorkflowWizardHelper, forWorkFlow);
        }

        /// <summary>
        /// Checks if the CardItem is barcodeable and editable for write into page
        /// </summary>
        /// <param name="item">The card item to check</param>
        public bool IsCardItemBarcodeableAndEditable(CardItem item, bool itHasRegexEditableField)
        {
            // WorkflowWizardHelper and FieldControl may be null here, as in the other members.
            // A missing one counts as not in progress and not read-only.
            return (item.IsBarcodeableAndEditable(this.WorkflowWizardHelper != null && this.WorkflowWizardHelper.IsInProgress, this.WorkflowWizardHelper != null && this.WorkflowWizardHelper.IsFieldReadOnly(item.Field), FieldControl != null && FieldControl.Is(item.Field.Name, FCItemType.ReadOnly)))
                 || ( itHasRegexEditableField && _Card.Page.UpdateAllowed && AldeLin.Barcode.BarcodeManager.IsInitialized && AldeLin.Barcode.BarcodeManager.IsEnabled );
        }

        public bool IsCardItemRequiredForInsert(CardItem item)
        {
            return IsNotSyncReOpen && _Card.IsInDelayedCreationPhase() && item.Field.IsRequiredForInsert;
        }
    }
}
