/*
 * Defines the saved state of an open card page and its workflow progress, for XML serialization.
 * CardState names the page, list, favorite and key, and keeps the user's edits as
 * CardStateModifiedItem entries. Each entry captures a field's original and modified real values
 * from a CardItem. WorkFlowState nests per-field states, and each of those holds a per-stage list
 * of mandatory and validation flags. Short element names such as CS, FS and SS keep the XML
 * compact, and renaming them would stop earlier saved state from mapping back.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using AldeLin.Card;

namespace AldeLin.State
{
    public class CardStateModifiedItem
    {
        public string FieldName { get; set; }
        public string ValueRealOriginal { get; set; }
        public string ValueRealModified { get; set; }
        /// <summary>
        /// XmlSerializer needs this parameterless constructor.
        /// </summary>
        public CardStateModifiedItem()
        {
        }

        /// <summary>
        /// Takes a snapshot of the field name and both GetReal strings at construction. Later edits
        /// to the card item do not show here.
        /// </summary>
        public CardStateModifiedItem(CardItem cardItem)
        {
            FieldName = cardItem.Field.Name;
            ValueRealOriginal = cardItem.ValueOriginal.GetReal();
            ValueRealModified = cardItem.ValueModified.GetReal();
        }
    }

    public class WorkFlowState
    {
        public WorkFlowState() { }
        [XmlElement(ElementName = "CS")]
        public uint CurrentStage { get; set; }
        [XmlElement(ElementName = "PCC")]
        public int PreviousClickedCount { get; set; }
        [XmlElement(ElementName = "SR")]
        public int StageRestarted { get; set; }
        /// <summary>
        /// FieldStates has no default list, so it stays null until it is assigned.
        /// </summary>
        [XmlArray("FSs", IsNullable = false)]
        [XmlArrayItem(typeof(WorkFlowFieldStates), ElementName = "FS")]
        public List<WorkFlowFieldStates> FieldStates { get; set; }
        public bool IsNewCreated { get; set; }
    }

    public class WorkFlowFieldStates
    {
        public WorkFlowFieldStates() { }
        [XmlElement(ElementName = "FN")]
        public string FieldName { get; set; }
        [XmlArray("SSs", IsNullable = false)]
        [XmlArrayItem(typeof(WorkFlowFieldStageState), ElementName = "SS")]
        public List<WorkFlowFieldStageState> StageStates { get; set; }
    }

    public class WorkFlowFieldStageState
    {
        [XmlElement(ElementName = "St")]
        public uint Stage { get; set; }
        [XmlElement(ElementName = "IM")]
        public bool IsMandatory { get; set; }
        [XmlElement(ElementName = "IV")]
        public bool IsValidated { get; set; }
        [XmlElement(ElementName = "MS")]
        public WorkflowWizardHelper.MandatoryFieldState MandatoryState { get; set; }

        public WorkFlowFieldStageState() { }

        /// <summary>
        /// In the parameter list, isValidated comes before mandatoryState, so positional callers
        /// must follow that order.
        /// </summary>
        public WorkFlowFieldStageState(UInt32 stage, Boolean isMandatory, Boolean isValidated, WorkflowWizardHelper.MandatoryFieldState mandatoryState)
        {
            Stage = stage;
            IsMandatory = isMandatory;
            MandatoryState = mandatoryState;
            IsValidated = isValidated;
        }
    }

    public class CardState
    {
        public string PageName { get; set; }
        public string ListPageName { get; set; }
        public int? FavoriteId { get; set; }
        public string TagName { get; set; }
        public CardControllerType Type { get; set; }
        public bool NavigationEnabled { get; set; }
        public List<CardStateModifiedItem> ModifiedItems { get; set; }
        public List<StateFilter> Filters { get; set; }
        public int? OfflineCardId { get; set; }
        public string Key { get; set; }
        public ParentHierarchyItemState ParentHierarchyItem { get; set; }
        public int? FailedChangeLogItemId { get; set; }
        public bool JustCreated { get; set; }
        public int SelectedCacheableImageIndex { get; set; }
        [XmlElement(ElementName = "WFS")]
        public WorkFlowState WorkFlowState { get; set; }
        public bool OpenedByDefaultDrillDown { get; set; }
        public bool IsVisible { get; set; }

        /// <summary>
        /// Filters and ModifiedItems start empty. WorkFlowState and ParentHierarchyItem stay null
        /// until they are set.
        /// </summary>
        public CardState()
        {
            Filters = new List<StateFilter>();
            ModifiedItems = new List<CardStateModifiedItem>();
        }
    }
}
