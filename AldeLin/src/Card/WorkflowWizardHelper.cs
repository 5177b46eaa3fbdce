/*
 * Runs a staged, wizard-style workflow over a card page. It decides which stage is current, which
 * fields are visible, read-only or still open, and whether back, next, skip or finish apply.
 * Static methods parse page and field configuration strings and build the per-stage field lists
 * that an instance later reads through its card. Per-field, per-stage progress lives in one
 * name-to-stage-to-state map: scan, edit, cancel and explicit validation calls write it, and
 * CheckStage and CalculateMaxAvailableStage read it to advance the stage automatically. Several
 * methods swap the current stage to evaluate another one and restore it in a finally block, and
 * GetStateInfo plus the second constructor carry the state across instances.
 */
namespace AldeLin.Card
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using AldeLin.Model;
    using AldeLin.Model.Configuration;
    using AldeLin.Utils;
    using AldeLin.Card.FieldValues;
    using AldeLinConfiguration = AldeLin.Model.AldeLinConfiguration;

    public class WorkflowWizardHelper
    {
        /// <summary>
        /// Maps a field name to stage index to that field's state at the stage. A field can hold
        /// states for several stages, and IsFieldValidated treats a validated state at any earlier
        /// stage as still valid.
        /// </summary>
        private class FieldStates : Dictionary<string, Dictionary<uint, FieldState>>
        {
            public FieldStates()
            {
            }

            /// <summary>
            /// Copies only the outer entries. The inner per-stage dictionaries are the same
            /// instances as in the argument, so the restored helper and the caller share them.
            /// </summary>
            public FieldStates(IDictionary<string, Dictionary<uint, FieldState>> fieldStatesDict)
            {
                foreach (var fieldStates in fieldStatesDict)
                {
                    this.Add(fieldStates.Key, fieldStates.Value);
                }
            }

            /// <summary>
            /// Debug dump: a Field line per field, then a Stage line and the FieldState text for
            /// each of its stage entries.
            /// </summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                foreach (var pair in this)
                {
                    sb.AppendFormat("Field = {0}", pair.Key);
                    sb.AppendLine();

                    foreach (var v in pair.Value)
                    {
                        sb.AppendFormat(" Stage = {0}", v.Key);
                        sb.AppendLine();

                        sb.Append(v.Value);
                        sb.AppendLine();
                    }
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// State of one field at one stage. IsValidated drives stage completion, while
        /// MandatoryState tracks the automatic edit prompt that GetFieldToEdit opens and that the
        /// cancel and edit handlers close.
        /// </summary>
        public class FieldState
        {
            public bool IsMandatory { get; private set; }

            public bool IsValidated { get; set; }
            public MandatoryFieldState MandatoryState { get; set; }

            /// <summary>
            /// Non-mandatory state whose MandatoryState keeps the enum default NotEdited; scan
            /// validation and the reset in Restart use it.
            /// </summary>
            public FieldState(bool isValidated)
            {
                this.IsMandatory = false;
                this.IsValidated = isValidated;
            }

            /// <summary>
            /// Mandatory state that is not validated yet, as GetFieldToEdit records when it opens
            /// an editor.
            /// </summary>
            public FieldState(MandatoryFieldState mandatoryState)
                : this(false, mandatoryState)
            {
            }

            public FieldState(bool isValidated, MandatoryFieldState mandatoryState)
            {
                this.IsMandatory = true;
                this.MandatoryState = mandatoryState;
                this.IsValidated = isValidated;
            }

            public FieldState(bool isMandatory, bool isValidated, MandatoryFieldState mandatoryState)
            {
                this.IsMandatory = isMandatory;
                this.MandatoryState = mandatoryState;
                this.IsValidated = isValidated;
            }

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(" Man = {0}", this.IsMandatory);
                sb.AppendLine();
                sb.AppendFormat(" Val = {0}", this.IsValidated);
                sb.AppendLine();
                sb.AppendFormat(" ManSt = {0}", this.MandatoryState.ToString());
                return sb.ToString();
            }
        }

        /// <summary>
        /// Progress of the automatic edit prompt for a mandatory field at one stage. GetFieldToEdit
        /// reopens only NotEdited entries or fields with no entry; EditingCanceled and Edited
        /// entries are passed over, so a canceled prompt is not reopened at that stage.
        /// </summary>
        public enum MandatoryFieldState { NotEdited, EditingInProgress, EditingCanceled, Edited }

        /// <summary>
        /// Result of CheckStage: NotValidated when a required field is still open, Skippable when
        /// only skippable fields are open, Validated otherwise. Only Validated lets
        /// CalculateMaxAvailableStage count the stage as passed.
        /// </summary>
        public enum NextStageEnum { NotValidated, Validated, Skippable }

        public bool IsInProgress
        {
            get
            {
                // A stage index past the last title means the workflow is over, which is exactly
                // what Finish sets. With no titles, Length - 1 is -1; the uint/int comparison is
                // done as long, so the result is false instead of wrapping.
                return IsConfigured && _CurrentStage <= _Card.Page.WorkflowStageTitles.Length - 1;
            }
        }

        public bool IsBackVisible
        {
            get
            {
                // Hidden on stage 0 because GoToPreviousStage subtracts one from an unsigned
                // stage.
                return IsBackNextVisible && _CurrentStage != 0;
            }
        }

        public bool IsNextVisible
        {
            get
            {
                // Next shows when later stages are already reachable, e.g. current 1 with stages 0
                // to 2 validated gives max 3. It also shows when only skippable fields block the
                // current stage, which GoToNextStage(true) then marks validated. The skippable
                // branch does not depend on WorkflowBackNextVisible.
                return (IsBackNextVisible && _CurrentStage < CalculateMaxAvailableStage()) || IsCurrentStageSkippable();
            }
        }

        public string Title
        {
            get
            {
                if (!IsInProgress)
                {
                    return null;
                }

                if (_Card.Page.WorkflowStageTitles == null || _Card.Page.WorkflowStageTitles.Length == 0)
                {
                    return null;
                }

                // Indexing is in range because IsInProgress holds; an empty title is reported as
                // null.
                var result = _Card.Page.WorkflowStageTitles[_CurrentStage];
                return string.IsNullOrEmpty(result) ? null : result;
            }
        }

        public bool IsFinishVisible
        {
            get
            {
                // _StageRestarted stays -1 until Restart wraps the workflow back, so Finish
                // appears only on the restart stage after at least one full pass.
                return IsInProgress && _StageRestarted == _CurrentStage && _Card.Page.WorkflowBackNextVisible;
            }
        }

        private bool IsConfigured
        {
            get
            {
                // Requires a card, a staging behavior that applies to this card (Standard, or
                // CreationOnly for a newly created card) and at least one stage list built by
                // SetWorkflowInfoToPage. The null check comes first so the page is never read from
                // a missing card.
                return _Card != null && IsPageConfigurated && PageHasStages;
            }
        }

        private bool IsPageConfigurated
        {
            get
            {
                return _Card.Page.WorkflowStagingBehavior == WFStagingBehavior.Standard
                   || (_IsNewCreated && _Card.Page.WorkflowStagingBehavior == WFStagingBehavior.CreationOnly);
            }
        }

        private bool PageHasStages
        {
            get
            {
                return _Card.Page.WorkflowFieldsOfStages != null && _Card.Page.WorkflowFieldsOfStages.Count > 0;
            }
        }

        private bool IsBackNextVisible
        {
            get
            {
                return IsInProgress && _Card.Page.WorkflowBackNextVisible && _CurrentStage < _Card.Page.WorkflowStageTitles.Length;
            }
        }

        private bool IsAutoNextStageEnabled
        {
            get
            {
                return IsInProgress && _Card.Page.WorkflowAutoNextStage;
            }
        }

        private Card _Card;
        private ICardItemVisibility _CardItemVisibility;
        /// <summary>
        /// Index into the page's stage lists, equal to the stage count once finished. Several
        /// methods overwrite it temporarily to evaluate another stage.
        /// </summary>
        private uint _CurrentStage;
        /// <summary>
        /// Counts GoToPreviousStage calls made while auto-advance is on. GoToNextStage subtracts
        /// the stages it jumps, UpdateCard drops states from the current stage on while it is
        /// positive, and a positive value makes Start keep the restored stage.
        /// </summary>
        private int _PreviousClickedCount;
        private FieldStates _FieldStates = new FieldStates();
        /// <summary>
        /// Stage index Restart jumped back to, or -1 before any restart; IsFinishVisible compares
        /// it with the current stage.
        /// </summary>
        private int _StageRestarted = -1;
        private bool _IsNewCreated;
        /// <summary>
        /// Stage left by the last stage change, or -1. GetBarcodableFieldsFromLastStage reads it
        /// once and resets it.
        /// </summary>
        private int _PreviousStage = -1;

        public WorkflowWizardHelper(Card card, ICardItemVisibility cardItemVisibility, bool isNewCard)
        {
            this._Card = card;
            this._CardItemVisibility = cardItemVisibility;
            this._IsNewCreated = isNewCard;
        }

        /// <summary>
        /// Restores state saved by GetStateInfo. Without saved states only the card, the visibility
        /// helper and the new-card flag are taken. _PreviousStage is copied from _CurrentStage
        /// while it still holds 0, before the saved stage is assigned.
        /// </summary>
        public WorkflowWizardHelper(Card card, ICardItemVisibility cardItemVisibility, Dictionary<string, Dictionary<uint, FieldState>> fieldStates, uint currentStage, int previousClickedCount, int stageRestarted, bool isNewCard)
            : this(card, cardItemVisibility, isNewCard)
        {
            if (fieldStates != null)
            {
                this._FieldStates = new FieldStates(fieldStates);
                this._PreviousStage = (int)this._CurrentStage;
                this._CurrentStage = currentStage;
                this._PreviousClickedCount = previousClickedCount;
                this._StageRestarted = stageRestarted;
            }
        }

        /// <summary>
        /// Positions the workflow when a card is opened. A restored helper with a nonzero stage or
        /// pending back-clicks keeps its position. Otherwise auto-advance jumps over every stage
        /// already satisfied by the card's values, and without auto-advance the workflow starts at
        /// 0.
        /// </summary>
        public void Start()
        {
            if (!IsConfigured)
            {
                return;
            }

            if (_PreviousClickedCount > 0 || _CurrentStage > 0)
            {
                return;
            }

            _PreviousStage = (int)_CurrentStage;
            _CurrentStage = IsAutoNextStageEnabled ? CalculateMaxAvailableStage() : 0;
        }

        public void UpdateCardItemVisibility(ICardItemVisibility cardItemVisibilityHelper)
        {
            _CardItemVisibility = cardItemVisibilityHelper;
        }

        /// <summary>
        /// Processes a batch of modified fields, each paired with a flag, and returns whether any
        /// field state or the stage changed. Unless updateNeeded is set, a batch with no flag set
        /// is ignored. The new card replaces the stored one before any field check reads it.
        /// </summary>
        public bool UpdateCard(Card card, IList<KeyValuePair<Field, bool>> modifiedFields, out Field fieldToEdit, bool updateNeeded, bool getFieldToEdit)
        {
            fieldToEdit = null;
            if (!IsInProgress)
            {
                return false;
            }

            _Card = card;
            if (!updateNeeded)
            {
                if (!modifiedFields.Any(mf => { return mf.Value; }))
                {
                    // no update is needed. No non-scanning modified field.
                    return false;
                }
            }

            // After the user stepped back with auto-advance on, states for the current and all
            // later stages are dropped, so those stages must be satisfied again before
            // auto-advance passes them.
            if (IsAutoNextStageEnabled && _PreviousClickedCount > 0)
            {
                ClearFieldStates();
                _PreviousClickedCount = 0;
            }

            // first have to check for scanning only fields,
            // and after that can check for mandatory fields being edited
            var bChangedIfScan = SignBarcodeFieldsAsValidated(_CurrentStage, modifiedFields);
            var bChangedIfEdit = SignMandatoryFieldsAsEdited(_CurrentStage, modifiedFields);

            // Runs after both marking steps so the new validations are counted; it only moves when
            // auto-advance is on.
            var bChangedIfNext = GotoNextStageIfPossible();

            // Chosen after any move, so the prompt belongs to the stage that is now current.
            if (getFieldToEdit)
            {
                fieldToEdit = this.GetFieldToEdit();
            }

            return bChangedIfScan || bChangedIfEdit || bChangedIfNext;
        }

        /// <summary>
        /// Swaps in another card: all field states and back-clicks are dropped and the stage is
        /// recomputed from the new card's values, even when auto-advance is off.
        /// </summary>
        public void ReplaceCard(Card card)
        {
            if (!IsConfigured)
            {
                return;
            }

            _Card = card;
            _FieldStates.Clear();
            _PreviousClickedCount = 0;
            _PreviousStage = (int)_CurrentStage;
            _CurrentStage = CalculateMaxAvailableStage();
        }

        /// <summary>
        /// Treats a rescan of an unchanged value as a fresh scan. The field is passed with its flag
        /// set, so a filled field is validated at the current stage and auto-advance may follow.
        /// </summary>
        public bool HandleSameValueScanned(Field field, bool getFieldToEdit, out Field fieldToEdit)
        {
            fieldToEdit = null;
            if (!IsInProgress)
            {
                return false;
            }

            if (!field.IsWorkflowScanningOnly && !field.IsWorkflowMandatory)
            {
                return false;
            }

            var bChangedIfScan = SignBarcodeFieldsAsValidated(_CurrentStage, new List<KeyValuePair<Field, bool>>() { new KeyValuePair<Field, bool>(field, true) });
            var bChangedIfNext = GotoNextStageIfPossible();

            if (getFieldToEdit)
            {
                fieldToEdit = this.GetFieldToEdit();
            }

            return bChangedIfScan || bChangedIfNext;
        }

        /// <summary>
        /// Keeps changed values of fields whose validation behavior matches. For ScanToValidate and
        /// ScanOrManualEntryToValidate a change alone qualifies. For other behaviors the card item
        /// must also have a value, so a change that leaves it without one is dropped.
        /// </summary>
        public IList<BarcodedValue> GetChangedScannedValues(IList<BarcodedValue> barcodedValues, ValidationBehavior validationBehavior)
        {
            if (!IsInProgress)
            {
                return new BarcodedValue[0];
            }

            var result = new List<BarcodedValue>();
            foreach (var barcodedValue in barcodedValues)
            {
                if (barcodedValue.Field.WorkflowValidationBehavior != validationBehavior)
                {
                    continue;
                }

                if (barcodedValue.Changed)
                {
                    switch (validationBehavior)
                    {
                        case ValidationBehavior.ScanToValidate:
                        case ValidationBehavior.ScanOrManualEntryToValidate:
                            break;

                        default:
                            if (!_Card.GetCardItemByField(barcodedValue.Field).ValueModified.HasValue)
                            {
                                continue;
                            }
                            break;
                    }

                    result.Add(barcodedValue);
                }
            }

            return result;
        }

        public bool IsOnlyEditingWithScanEnabled(Field field)
        {
            if (!IsInProgress)
            {
                return false;
            }

            // True only for Scan and ScanWithChangeConfirm, and never outside a running workflow.
            return field.WorkflowValidationBehavior == ValidationBehavior.Scan || field.WorkflowValidationBehavior == ValidationBehavior.ScanWithChangeConfirm;
        }

        /// <summary>
        /// With withSkip, the open fields of the current stage are marked validated first, without
        /// auto-advance, so that CalculateMaxAvailableStage can pass the stage.
        /// </summary>
        public void GoToNextStage(bool withSkip)
        {
            var previousStage = this._CurrentStage;
            if (withSkip)
            {
                SetStageValidation(true, previousStage, false);
            }

            if (this.IsAutoNextStageEnabled)
            {
                _CurrentStage = CalculateMaxAvailableStage();
                // Back-clicks are paid off by the stages jumped, never below zero: 2 pending
                // clicks and a jump from stage 1 to 3 leave 0.
                _PreviousClickedCount = Math.Max(_PreviousClickedCount - (int)(_CurrentStage - previousStage), 0);
            }
            else
            {
                // Without auto-advance the step is exactly one stage, whether or not the stage is
                // validated.
                _CurrentStage = _CurrentStage + 1;
            }

            if (previousStage != _CurrentStage)
            {
                _PreviousStage = (int)previousStage;
            }

            // Restart may wrap the stage back when this step moved past the last stage.
            Restart();
        }

        /// <summary>
        /// The stage must be above 0, which IsBackVisible checks, because the unsigned stage would
        /// otherwise wrap. Field states are kept; with auto-advance the back-click is counted so
        /// the next UpdateCard clears states from here on.
        /// </summary>
        public void GoToPreviousStage()
        {
            if (this.IsAutoNextStageEnabled)
            {
                _PreviousClickedCount++;
            }

            _PreviousStage = (int)_CurrentStage;
            _CurrentStage = _CurrentStage - 1;
        }

        /// <summary>
        /// Removes every state at the current stage or later from each field and keeps earlier
        /// ones. Keys are gathered first because a dictionary can't be changed while it is
        /// enumerated.
        /// </summary>
        private void ClearFieldStates()
        {
            List<uint> stages = new List<uint>();
            foreach (var fieldState in _FieldStates)
            {
                stages.Clear();
                foreach (var stateKV in fieldState.Value)
                {
                    if (stateKV.Key >= _CurrentStage)
                    {
                        stages.Add(stateKV.Key);
                    }
                }

                while (stages.Count > 0)
                {
                    fieldState.Value.Remove(stages[0]);
                    stages.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Outside the Portal platform, editing can always be opened. On Portal the card must be
        /// past its delayed creation phase, and the field must be marked IsNotBlobRelatedFunction
        /// or its card item must be a flow field or flow field report.
        /// </summary>
        private bool CanRunFieldEditing(Field field)
        {
            if (MNPlatform.Inst.PlatformType != MNPlatformType.Portal)
            {
                return true;
            }

            var item = _Card.GetCardItemByField(field);
            return !this._Card.IsInDelayedCreationPhase() && (field.IsNotBlobRelatedFunction || item.IsFlowFieldReport || item.IsFlowField);
        }

        /// <summary>
        /// Returns the first field in page order whose editor should open automatically, marks it
        /// EditingInProgress at the current stage, and returns null when none qualifies. Candidates
        /// are mandatory fields without the manual-edit flag that are shown on the toolbar as
        /// Mandatory or in a visible editable row and are not validated at this or an earlier
        /// stage.
        /// </summary>
        private Field GetFieldToEdit()
        {
            if (!IsInProgress)
            {
                return null;
            }

            foreach (var field in _Card.Page.Fields)
            {
                if (field.IsWorkflowMandatory && !field.IsWorkflowMandatoryWithManualEdit)
                {
                    // Grouping is A || (B && C): toolbar display alone qualifies; otherwise the
                    // row must be both visible and editable.
                    if (IsDisplayOnToolbarInCurrentStage(field, ValidationBehavior.Mandatory)
                        || _CardItemVisibility.IsCardItemRowVisibleByConfig(field)
                        && _CardItemVisibility.IsCardItemEditable(field, true))
                    {
                        if (!IsFieldValidated(field))
                        {
                            Dictionary<uint, FieldState> stageStates;
                            if (!_FieldStates.TryGetValue(field.Name, out stageStates))
                            {
                                stageStates = new Dictionary<uint, FieldState>();
                                _FieldStates[field.Name] = stageStates;
                            }

                            FieldState fieldState;
                            if (!stageStates.TryGetValue(_CurrentStage, out fieldState))
                            {
                                // When editing can't be opened, no state is stored, so the field
                                // is tried again on the next call.
                                if (CanRunFieldEditing(field))
                                {
                                    stageStates[_CurrentStage] = new FieldState(MandatoryFieldState.EditingInProgress);
                                    return field;
                                }
                            }
                            else
                            {
                                switch (fieldState.MandatoryState)
                                {
                                    case MandatoryFieldState.NotEdited:
                                        if (!CanRunFieldEditing(field))
                                        {
                                            continue;
                                        }
                                        fieldState.MandatoryState = MandatoryFieldState.EditingInProgress;
                                        return field;

                                    // A non-toolbar field still marked in progress means no edit,
                                    // cancel or same-value call closed the previous prompt, and an
                                    // exception names the field. Toolbar fields in progress are
                                    // passed over.
                                    case MandatoryFieldState.EditingInProgress:
                                        if (!IsDisplayOnToolbarInCurrentStage(field, null))
                                        {
                                            throw new Exception("Workflow: mandatory field editing is in progress: " + field.Name);
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// For each flagged mandatory field, the current stage's state is replaced by an Edited
        /// one, validated only if IsFieldFilled holds; a mandatory Integer edited to 0 becomes
        /// Edited but not validated. Returns true whenever such a field was written, even if the
        /// state is unchanged.
        /// </summary>
        private bool SignMandatoryFieldsAsEdited(uint stage, IList<KeyValuePair<Field, bool>> modifiedFields)
        {
            var result = false;
            foreach (var modifiedField in modifiedFields)
            {
                if (modifiedField.Value)
                {
                    var field = modifiedField.Key;
                    if (field.IsWorkflowMandatory)
                    {
                        Dictionary<uint, FieldState> stageStates;
                        if (!_FieldStates.TryGetValue(field.Name, out stageStates))
                        {
                            stageStates = new Dictionary<uint, FieldState>();
                            _FieldStates[field.Name] = stageStates;
                        }

                        stageStates[stage] = new FieldState(IsFieldFilled(field), MandatoryFieldState.Edited);
                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Moves only an EditingInProgress prompt at the current stage to EditingCanceled, so
        /// GetFieldToEdit will not reopen it at this stage. Other states and fields without states
        /// are left alone.
        /// </summary>
        public void HandleEditingCanceled(Field field)
        {
            if (!IsInProgress)
            {
                return;
            }

            if (!field.IsWorkflowMandatory)
            {
                return;
            }

            Dictionary<uint, FieldState> stageStates;
            if (!_FieldStates.TryGetValue(field.Name, out stageStates))
            {
                return;
            }

            FieldState fieldState;
            if (!stageStates.TryGetValue(_CurrentStage, out fieldState) || fieldState.MandatoryState != MandatoryFieldState.EditingInProgress)
            {
                return;
            }

            fieldState.MandatoryState = MandatoryFieldState.EditingCanceled;
        }

        /// <summary>
        /// Confirming an unchanged value still counts as an edit: the state becomes Edited, with
        /// validation taken from IsFieldFilled. Returns true when that flips the validated flag at
        /// this stage or when the stage moved.
        /// </summary>
        public bool HandleSameValueEdited(Field field, out Field fieldToEdit, bool getFieldToEdit)
        {
            fieldToEdit = null;
            if (!IsInProgress)
            {
                return false;
            }

            if (!field.IsWorkflowMandatory)
            {
                return false;
            }

            Dictionary<uint, FieldState> stageStates;
            if (!_FieldStates.TryGetValue(field.Name, out stageStates))
            {
                stageStates = new Dictionary<uint, FieldState>();
                _FieldStates[field.Name] = stageStates;
            }

            FieldState fieldState;
            bool wasValidated = false;
            if (stageStates.TryGetValue(_CurrentStage, out fieldState))
            {
                wasValidated = fieldState.IsValidated;
            }

            fieldState = new FieldState(IsFieldFilled(field), MandatoryFieldState.Edited);
            stageStates[_CurrentStage] = fieldState;

            var bChangedIfNext = GotoNextStageIfPossible();

            if (getFieldToEdit)
            {
                fieldToEdit = this.GetFieldToEdit();
            }

            return (wasValidated != fieldState.IsValidated) || bChangedIfNext;
        }

        /// <summary>
        /// With auto-advance, the stage becomes the first stage that is not fully validated. That
        /// can also be lower than the current stage if an earlier stage lost a validation. Any move
        /// records the previous stage and lets Restart wrap; without auto-advance nothing moves and
        /// false is returned.
        /// </summary>
        private bool GotoNextStageIfPossible()
        {
            var prevStage = _CurrentStage;
            if (IsAutoNextStageEnabled)
            {
                _CurrentStage = CalculateMaxAvailableStage();
            }

            if (prevStage != _CurrentStage)
            {
                _PreviousStage = (int)prevStage;
                Restart();
            }

            return !(prevStage == _CurrentStage);
        }

        public bool IsFieldVisible(Field field)
        {
            return IsFieldVisibleInStage(field, _CurrentStage, true);
        }

        /// <summary>
        /// Outside a running workflow every field is visible, and fields not listed for the stage
        /// are visible too. withReadOnly true accepts Visible and ReadOnly entries; false accepts
        /// only Visible, which SetStageValidation uses to skip read-only fields.
        /// </summary>
        private bool IsFieldVisibleInStage(Field field, uint stage, bool withReadOnly)
        {
            if (!IsInProgress)
            {
                return true;
            }

            var reference = _Card.Page.WorkflowFieldsOfStages[(int)stage].FirstOrDefault(fv => fv.Field.Name == field.Name);
            if (reference == null || withReadOnly)
            {
                return reference == null || reference.Visibility != WFFieldVisibility.Hidden;
            }
            else
            {
                return reference.Visibility == WFFieldVisibility.Visible;
            }
        }

        public bool IsFieldReadOnly(Field field)
        {
            if (!IsInProgress)
            {
                return false;
            }

            // True only when the current stage lists the field as ReadOnly; unlisted fields give
            // false.
            var reference = _Card.Page.WorkflowFieldsOfStages[(int)_CurrentStage].FirstOrDefault(fv => fv.Field.Name == field.Name);
            return (reference != null && reference.Visibility == WFFieldVisibility.ReadOnly);
        }

        public bool IsFieldValidated(Field field)
        {
            return IsFieldValidated(field, _CurrentStage);
        }

        /// <summary>
        /// A validation at any stage up to and including the given one counts. A field validated at
        /// stage 0 is still validated when stage 2 is checked, but not the reverse.
        /// </summary>
        private bool IsFieldValidated(Field field, uint stage)
        {
            Dictionary<uint, FieldState> stageStates;
            if (!_FieldStates.TryGetValue(field.Name, out stageStates))
            {
                return false;
            }

            return stageStates.Any(v => v.Value.IsValidated && v.Key <= stage);
        }

        /// <summary>
        /// Null counts as empty. Decimal and Integer values also count as empty when zero, and any
        /// other non-null value counts as filled.
        /// </summary>
        public bool IsFieldFilled(Field field)
        {
            if (_Card.GetCardItemByField(field).ValueModified.IsNull)
            {
                return false;
            }

            if (field.Type != FieldType.Decimal && field.Type != FieldType.Integer)
            {
                return true;
            }

            if (field.Type == FieldType.Decimal)
            {
                return ((DecimalFieldValue)_Card.GetCardItemByField(field).ValueModified).RealObject.Value != 0.0;
            }
            else
            {
                return ((IntegerFieldValue)_Card.GetCardItemByField(field).ValueModified).RealObject.Value != 0;
            }
        }

        /// <summary>
        /// Reads the helper's stored card and checks HasValue, without the zero rule of the other
        /// overload.
        /// </summary>
        public bool IsFieldFilled(Card card, Field field)
        {
            return this._Card.GetCardItemByField(field).ValueModified.HasValue;
        }

        /// <summary>
        /// Handles scanning-only and mandatory fields. An empty value removes the current stage's
        /// state and reports a change whenever the field has a state map at all. A filled value
        /// ensures a map exists, and with the flag set it writes a validated non-mandatory state at
        /// the stage; a filled field without the flag keeps its existing states.
        /// </summary>
        private bool SignBarcodeFieldsAsValidated(uint stage, IList<KeyValuePair<Field, bool>> modifiedFields)
        {
            var result = false;
            foreach (var modifiedField in modifiedFields)
            {
                var field = modifiedField.Key;
                if (!field.IsWorkflowScanningOnly && !field.IsWorkflowMandatory)
                {
                    continue;
                }

                Dictionary<uint, FieldState> stageStates;
                _FieldStates.TryGetValue(field.Name, out stageStates);
                if (!IsFieldFilled(field))
                {
                    if (stageStates != null)
                    {
                        result = true;
                        stageStates.Remove(stage);
                    }
                }
                else
                {
                    if (stageStates == null)
                    {
                        stageStates = new Dictionary<uint, FieldState>();
                        _FieldStates[field.Name] = stageStates;
                    }

                    if (modifiedField.Value)
                    {
                        stageStates[stage] = new FieldState(true);
                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// With behaviorToCheck null, Mandatory and MandatoryToValidate fields qualify; otherwise
        /// only the given behavior does. The field must also be shown in the menu and be visible,
        /// read-only included, in the current stage.
        /// </summary>
        public bool IsDisplayOnToolbarInCurrentStage(Field field, ValidationBehavior? behaviorToCheck)
        {
            return IsInProgress && field.IsDisplayInMenu
                && IsFieldVisible(field)
                && ((behaviorToCheck == null && (field.WorkflowValidationBehavior == ValidationBehavior.Mandatory || field.WorkflowValidationBehavior == ValidationBehavior.MandatoryToValidate))
                    || field.WorkflowValidationBehavior == behaviorToCheck);
        }

        /// <summary>
        /// True when only skippable fields are left open in the current stage.
        /// </summary>
        public bool IsCurrentStageSkippable()
        {
            return IsInProgress && CheckStage(this._CurrentStage) == NextStageEnum.Skippable;
        }

        /// <summary>
        /// Evaluates a stage by temporarily making it current, because the toolbar and visibility
        /// checks read _CurrentStage. The finally block restores it even when a check throws.
        /// </summary>
        private NextStageEnum CheckStage(uint stage)
        {
            var originalCurrentStage = _CurrentStage;
            _CurrentStage = stage;

            var skippableFieldExists = false;
            try
            {
                foreach (var field in _Card.Page.Fields)
                {
                    // The page's last modified field never blocks a stage.
                    if (_Card.Page.IsLastModifiedField(field))
                    {
                        continue;
                    }

                    // Fields that are neither on the toolbar nor in a visible editable row are
                    // ignored, as are fields without a validation behavior.
                    if (!IsDisplayOnToolbarInCurrentStage(field, null)
                        && (!_CardItemVisibility.IsCardItemRowVisibleByConfig(field)
                        || !_CardItemVisibility.IsCardItemEditable(field, true)))
                    {
                        continue;
                    }

                    if (field.WorkflowValidationBehavior == ValidationBehavior.NotSpecified)
                    {
                        continue;
                    }

                    if (IsFieldValidated(field, stage))
                    {
                        continue;
                    }

                    // An open skippable field does not stop the scan, while one open non-skippable
                    // field makes the stage NotValidated at once.
                    if (field.WorkflowSkippable)
                    {
                        skippableFieldExists = true;
                        continue;
                    }

                    return NextStageEnum.NotValidated;
                }
            }
            finally
            {
                _CurrentStage = originalCurrentStage;
            }

            return skippableFieldExists ? NextStageEnum.Skippable : NextStageEnum.Validated;
        }

        /// <summary>
        /// Marks or unmarks a field at the current stage, then tries auto-advance; returns whether
        /// the stage moved.
        /// </summary>
        public bool SetFieldValidate(Field field, bool setToValidate)
        {
            return SetFieldValidate(field, setToValidate, true);
        }

        private bool SetFieldValidate(Field field, bool setToValidate, bool checkForNextStagePossible)
        {
            if (!IsInProgress)
            {
                return false;
            }

            Dictionary<uint, FieldState> stageStates;
            _FieldStates.TryGetValue(field.Name, out stageStates);
            if (stageStates == null)
            {
                stageStates = new Dictionary<uint, FieldState>();
                _FieldStates[field.Name] = stageStates;
            }

            // Replaces the whole state for this stage. Validating also marks it Edited;
            // unvalidating marks it NotEdited, so GetFieldToEdit may prompt for it again.
            stageStates[_CurrentStage] = new FieldState(setToValidate, setToValidate ? MandatoryFieldState.Edited : MandatoryFieldState.NotEdited);
            return checkForNextStagePossible && GotoNextStageIfPossible();
        }

        /// <summary>
        /// Finds the first stage whose category code equals stageCode (ordinal comparison) and
        /// validates or unvalidates its fields; an unknown code returns false.
        /// </summary>
        public bool StageValidate(string stageCode, bool setToValidate)
        {
            if (!IsInProgress)
            {
                return false;
            }

            uint stage = 0;
            var stageFound = false;
            for (uint i = 0; i < _Card.Page.WorkflowStageCategoryCodes.Length; i++)
            {
                if (_Card.Page.WorkflowStageCategoryCodes[i] != stageCode)
                {
                    continue;
                }

                stageFound = true;
                stage = i;
                break;
            }

            if (!stageFound)
            {
                return false;
            }

            return this.SetStageValidation(setToValidate, stage, true);
        }

        /// <summary>
        /// Works on the given stage by making it current. Only fields that are on the toolbar or in
        /// a visible editable row, have a validation behavior and are strictly Visible in that
        /// stage are touched.
        /// </summary>
        private bool SetStageValidation(bool setToValidate, uint stage, bool goToNextStage)
        {
            var originalCurrentStage = _CurrentStage;
            _CurrentStage = stage;

            var bChanged = false;
            var bMovedForward = false;
            try
            {
                foreach (var field in _Card.Page.Fields)
                {
                    if (!IsDisplayOnToolbarInCurrentStage(field, null)
                        && (!_CardItemVisibility.IsCardItemRowVisibleByConfig(field, false)
                        || !_CardItemVisibility.IsCardItemEditable(field, true)))
                    {
                        continue;
                    }

                    if (field.WorkflowValidationBehavior == ValidationBehavior.NotSpecified)
                    {
                        continue;
                    }

                    if (!IsFieldVisibleInStage(field, stage, false))
                    {
                        continue;
                    }

                    // Validating writes a validated state only for fields not yet validated up to
                    // this stage.
                    if (setToValidate)
                    {
                        if (!IsFieldValidated(field, stage))
                        {
                            SetFieldValidate(field, true, false);
                            bChanged = true;
                        }
                    }
                    else
                    {
                        // Unvalidating overwrites only this stage's entry, so a validated entry at
                        // an earlier stage still makes IsFieldValidated true afterwards.
                        if (IsFieldValidated(field, stage))
                        {
                            SetFieldValidate(field, false, false);
                            bChanged = true;
                        }
                        else
                        {
                            // Fields that are not validated get a NotEdited entry if they already
                            // have a state map, so a canceled or finished prompt can open again.
                            Dictionary<uint, FieldState> stageStates;
                            _FieldStates.TryGetValue(field.Name, out stageStates);
                            if (stageStates != null)
                            {
                                stageStates[stage] = new FieldState(false, MandatoryFieldState.NotEdited);
                            }
                        }
                    }
                }

                // Auto-advance starts from the given stage, not the original one, because
                // _CurrentStage was switched above. The return value is fixed before the finally
                // block runs.
                if (bChanged && goToNextStage)
                {
                    bMovedForward = GotoNextStageIfPossible();
                    return bMovedForward;
                }
                else
                {
                    return false;
                }
            }
            finally
            {
                // After unvalidating, the stage is not restored, so the workflow stays on the
                // given stage and the CheckStage result is discarded. After validating, the
                // original stage returns unless auto-advance moved on.
                if (!setToValidate)
                {
                    CheckStage(_CurrentStage);
                }
                else if (!bMovedForward)
                {
                    // restore stage if next was not possible
                    _CurrentStage = originalCurrentStage;
                }
            }
        }

        /// <summary>
        /// Sets the stage to the stage count, which ends IsInProgress; field states are kept.
        /// </summary>
        public void Finish()
        {
            if (!IsInProgress)
            {
                return;
            }

            _PreviousStage = (int)_CurrentStage;
            _CurrentStage = (uint)_Card.Page.WorkflowFieldsOfStages.Count;
        }

        /// <summary>
        /// Clears all states and returns to stage 0 without auto-advance.
        /// </summary>
        public void Reset()
        {
            if (!IsConfigured)
            {
                return;
            }

            _FieldStates.Clear();
            _PreviousStage = (int)_CurrentStage;
            _CurrentStage = 0;
        }

        /// <summary>
        /// Wraps the workflow when the stage has just passed the last category code and a restart
        /// code is set. The stage becomes the first one with that code, and states at that stage
        /// and every later one are replaced by unvalidated ones. With codes A, B, C and restart B,
        /// reaching 3 goes back to 1 and resets stages 1 and 2.
        /// </summary>
        private void Restart()
        {
            if (_Card.Page.WorkflowRestartFromCategoryCode != null && _CurrentStage == _Card.Page.WorkflowStageCategoryCodes.Count())
            {
                for (int i = 0; i < _Card.Page.WorkflowStageCategoryCodes.Count(); ++i)
                {
                    if (_Card.Page.WorkflowStageCategoryCodes[i] == _Card.Page.WorkflowRestartFromCategoryCode)
                    {
                        _StageRestarted = (int)i;
                        break;
                    }
                }

                _CurrentStage = (uint)_StageRestarted;

                // Only existing entries are replaced, so fields with no state at a stage stay
                // without one.
                for (int i = _Card.Page.WorkflowStageCategoryCodes.Count() - 1; i >= _CurrentStage; --i)
                {
                    foreach (var field in _Card.Page.Fields)
                    {
                        Dictionary<uint, FieldState> stageStates;
                        FieldState state;
                        if (_FieldStates.TryGetValue(field.Name, out stageStates) && stageStates.TryGetValue((uint)i, out state))
                        {
                            stageStates[(uint)i] = new FieldState(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns barcode fields that were visible but not editable in the stage last left, judged
        /// by temporarily making that stage current; returns null when no stage change is recorded.
        /// Clearing _PreviousStage afterwards makes each change reported only once.
        /// </summary>
        public List<Field> GetBarcodableFieldsFromLastStage()
        {
            if (_PreviousStage == -1)
            {
                return null;
            }

            var stage = _CurrentStage;
            List<Field> result = new List<Field>();
            try
            {
                _CurrentStage = (uint)this._PreviousStage;
                foreach (var field in this._Card.Page.Fields)
                {
                    if (_CardItemVisibility.IsCardItemRowVisibleByConfig(field))
                    {
                        if (!_CardItemVisibility.IsCardItemEditable(field, true))
                        {
                            if (field.IsBarcode)
                            {
                                result.Add(field);
                            }
                        }
                    }
                }
            }
            finally
            {
                _CurrentStage = stage;
            }

            _PreviousStage = -1;

            return result;
        }

        /// <summary>
        /// Counts the leading stages that are fully Validated; a Skippable or NotValidated stage
        /// stops the count. With three stages where 0 and 1 are Validated and 2 is Skippable the
        /// result is 2. All three Validated gives 3, one past the last index.
        /// </summary>
        private uint CalculateMaxAvailableStage()
        {
            uint result = 0;
            for (uint i = 0; i < _Card.Page.WorkflowFieldsOfStages.Count; ++i)
            {
                if (CheckStage(i) != NextStageEnum.Validated)
                {
                    break;
                }

                result = i + 1;
            }

            return result;
        }

        /// <summary>
        /// Builds page.WorkflowFieldsOfStages by grouping each field's per-stage visibility under
        /// its stage key. A page without any staged field keeps its previous lists. Every stage
        /// must list at least one Visible field, and the stage count must equal the title count, or
        /// a configuration exception is thrown.
        /// </summary>
        public static void SetWorkflowInfoToPage(Page page)
        {
            var stagesFields = new Dictionary<uint, List<WFFieldWithVisibility>>();
            bool hasWfFields = false;
            foreach (var field in page.Fields)
            {
                if (field.WorkflowVisibilityOFStages == null || field.WorkflowVisibilityOFStages.Count == 0)
                {
                    continue;
                }

                hasWfFields = true;
                foreach (var visibility in field.WorkflowVisibilityOFStages)
                {
                    List<WFFieldWithVisibility> fieldList;
                    if (!stagesFields.TryGetValue(visibility.Key, out fieldList))
                    {
                        fieldList = new List<WFFieldWithVisibility>();
                        stagesFields[visibility.Key] = fieldList;
                    }

                    fieldList.Add(new WFFieldWithVisibility(field, visibility.Value));
                }
            }

            if (!hasWfFields)
            {
                return;
            }

            if (stagesFields.Count(v => v.Value.Any(r => r.Visibility == WFFieldVisibility.Visible)) != stagesFields.Count)
            {
                throw new Exception("Invalid Workflow configuration for Page = " + page.Name + ": there are stages without editable field.");
            }

            if (page.WorkflowStageTitles.Length != stagesFields.Count())
            {
                throw new Exception("Invalid Workflow configuration for Page = " + page.Name + ": titles don't match to stages.");
            }

            foreach (var field in page.Fields)
            {
                if (field.WorkflowValidationBehavior != ValidationBehavior.NotSpecified)
                {
                    AldeLin.Utils.Trace.LogDebug("Workflow: Page = {0}, Field = {1}, validation behavior = {2}", page.Name, field.Name, field.WorkflowValidationBehavior.ToString());
                }
            }

            // Lists are ordered by stage key and indexed by position, so keys 0 and 2 with no 1
            // become indices 0 and 1.
            page.WorkflowFieldsOfStages = stagesFields.OrderBy(v => v.Key).Select(v => v.Value).ToList();
        }

        /// <summary>
        /// Returns null when no codes are configured. Otherwise splits on "###" and requires as
        /// many codes as there are titles split the same way.
        /// </summary>
        public static string[] ParseCategoryCodes(AldeLinConfiguration.AldeLinPage page)
        {
            string[] codes = null;

            if (string.IsNullOrEmpty(page.WorkflowStageCodes))
            {
                return codes;
            }

            AldeLin.Utils.Trace.LogDebug("Workflow: Page = {0}, Category Codes = {1}", page.Name, page.WorkflowStageCodes);
            codes = StringHelper.Split(page.WorkflowStageCodes, "###", false);

            if (codes.Count() != StringHelper.Split(page.WorkflowStageTitles, "###", false).Count())
            {
                throw new Exception("Invalid Workflow configuration for Page = " + page.Name + ": the category codes and stage titles is not match.");
            }

            return codes;
        }

        /// <summary>
        /// Null when no titles are configured, else the titles split on "###".
        /// </summary>
        public static string[] ParseTitles(AldeLinConfiguration.AldeLinPage page)
        {
            string[] titles = null;

            if (!string.IsNullOrEmpty(page.WorkflowStageTitles))
            {
                AldeLin.Utils.Trace.LogDebug("Workflow: Page = {0}, titles = {1}", page.Name, page.WorkflowStageTitles);
                titles = StringHelper.Split(page.WorkflowStageTitles, "###", false);
            }

            return titles;
        }

        /// <summary>
        /// Turns a comma list into a map from stage index to visibility. Without a list, the field
        /// is Visible in every title's stage, or gets no map at all when there are no titles.
        /// </summary>
        public static IDictionary<uint, WFFieldVisibility> ParseWorkflowVisibleInStages(AldeLinConfiguration.AldeLinField field, string[] titles)
        {
            if (string.IsNullOrEmpty(field.WorkflowVisibleInStages))
            {
                if (titles == null || titles.Length == 0)
                {
                    return null;
                }
            }

            AldeLin.Utils.Trace.LogDebug("Workflow: Page = {0}, Field = {1}, visibility = {2}, validation behavior = {3}", field.PageName, field.Name, field.WorkflowVisibleInStages ?? string.Empty, field.WorkflowValidationBehavior);
            var visibilityDict = new Dictionary<uint, WFFieldVisibility>();
            if (string.IsNullOrEmpty(field.WorkflowVisibleInStages))
            {
                for (uint i = 0; i < titles.Length; ++i)
                {
                    visibilityDict[i] = WFFieldVisibility.Visible;
                }
                return visibilityDict;
            }

            // Position in the list is the stage index and tokens are case-insensitive: " ,r,H"
            // gives 0 Visible, 1 ReadOnly and 2 Hidden. Stages past the list get no entry, which
            // IsFieldVisibleInStage treats as visible, and any other token throws.
            var visibilities = field.WorkflowVisibleInStages.Split(',');
            for (uint i = 0; i < visibilities.Length; ++i)
            {
                var v = visibilities[i].Trim();
                if (v.Length == 0)
                {
                    visibilityDict[i] = WFFieldVisibility.Visible;
                }
                else if (v.ToLower() == "h")
                {
                    visibilityDict[i] = WFFieldVisibility.Hidden;
                }
                else if (v.ToLower() == "r")
                {
                    // A read-only field that is shown in the menu is hidden instead.
                    if (field.IsDisplayInMenu.HasValue && field.IsDisplayInMenu.Value)
                    {
                        visibilityDict[i] = WFFieldVisibility.Hidden;
                    }
                    else
                    {
                        visibilityDict[i] = WFFieldVisibility.ReadOnly;
                    }
                }
                else
                {
                    throw new Exception("Invalid configuration: Page = " + field.PageName + ", Field = " + field.Name + "\nWorkflowVisibleInStages contains invalid value: " + field.WorkflowVisibleInStages);
                }
            }

            return visibilityDict;
        }

        /// <summary>
        /// Exports what the second constructor restores. The map is handed out by reference, so
        /// later changes on this helper show through it, and _PreviousStage is not exported.
        /// </summary>
        public void GetStateInfo(out Dictionary<string, Dictionary<uint, FieldState>> fieldStates, out uint currentStage, out int previousClickedCount, out int stageRestarted, out bool isNewCreated)
        {
            fieldStates = _FieldStates;
            currentStage = _CurrentStage;
            previousClickedCount = _PreviousClickedCount;
            stageRestarted = _StageRestarted;
            isNewCreated = _IsNewCreated;
        }

        /// <summary>
        /// Releases only the visibility helper; the card and the field states stay.
        /// </summary>
        public void Destroy()
        {
            this._CardItemVisibility = null;
        }
    }
}
