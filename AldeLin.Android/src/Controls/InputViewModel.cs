/*
 * View model for a single text prompt: a description, an editable value, a password flag and an
 * optional checkbox. The view supplies SetFocus and subscribes to OnDestroy. SetDescription reuses
 * the prompt by clearing the value, notifying bindings and asking the view to refocus. Destroy
 * notifies the view and drops both delegates.
 */
using AldeLin.Common.ViewModelController;
using AldeLin.Utils;
using System;

namespace AldeLin.Controls
{
    public class InputViewModel : MNViewModelBase, IInputView
    {
        bool _IsCheckboxChecked;
        public event Action OnDestroy;

        public string Description { get; private set; }
        public string Value { get; set; }
        public bool IsPassword { get; set; }
        public Action SetFocus { get; set; }
        public string CheckboxLabel { get; set; }
        public bool IsCheckboxVisible { get; set; }
        public bool IsCheckboxChecked
        {
            get
            {
                return _IsCheckboxChecked;
            }
            set
            {
                _IsCheckboxChecked = value;
                RaisePropertyChanged("IsCheckboxChecked");
            }
        }
        public bool IsCheckboxEditable { get; set; }
        
        public void Init(string value, string description, bool isPassword, string checkboxLabel, bool checkboxEditable)
        {
            Value = value;
            Description = description;
            IsPassword = isPassword;
            // The checkbox is shown only when a label is given; otherwise CheckboxLabel is left
            // unchanged.
            IsCheckboxVisible = !string.IsNullOrEmpty(checkboxLabel);
            IsCheckboxEditable = checkboxEditable;
            // A non-editable checkbox is forced to checked, while an editable one keeps its
            // current state.
            if (!IsCheckboxEditable)
                IsCheckboxChecked = true;
            if (IsCheckboxVisible)
                CheckboxLabel = checkboxLabel;
        }

        public void SetDescription(string description)
        {
            Description = description;
            // The old value is cleared so the new description starts with an empty input.
            Value = string.Empty;
            RaisePropertyChanged("Description");
            RaisePropertyChanged("Value");
            ActionHelper.Call(SetFocus);
        }

        public override void Destroy()
        {
            base.Destroy();
            if (OnDestroy != null)
                OnDestroy();
            // Cleared after raising the event so the model and view stop referencing each other.
            SetFocus = null;
            OnDestroy = null;
        }
    }
}
