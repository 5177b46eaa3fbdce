/*
 * Keeps a message box's title, message and checkbox text in a nested view model, along with one to
 * three buttons, and exposes their texts and button-count flags for binding. A bound command
 * receives a button's position as a string and runs that button's action.
 */
using AldeLin.Common.ViewModelController;
using AldeLin.Utils.Modal;
using GalaSoft.MvvmLight.Command;
using System;

namespace AldeLin.Utils.MessageBox
{
    public class MessageBoxViewModel : MNViewModelBase
    {
        private ModalDialogButton[] _Buttons;

        public MessageBoxWithCheckboxViewModel ViewModel { get; private set; }

        /// <summary>
        /// Assumes the array holds at least one button; an empty array throws here.
        /// </summary>
        public string FirstButtonText { get { return _Buttons[0].Text; } }
        public string SecondButtonText { get { return _Buttons.Length > 1 ? _Buttons[1].Text : ""; } }
        public string ThirdButtonText { get { return _Buttons.Length == 3 ? _Buttons[2].Text : ""; } }
        public bool IsOneButton { get { return _Buttons.Length == 1; } }
        public bool IsTwoButton { get { return _Buttons.Length == 2; } }
        public bool IsThreeButton { get { return _Buttons.Length == 3; } }

        /// <summary>
        /// The checkbox shows only when the nested view model has non-empty checkbox text.
        /// </summary>
        public bool IsCheckboxVisible { get { return !string.IsNullOrEmpty(ViewModel.CheckBoxText); } }
        public RelayCommand<string> ButtonClicked { get; set; }

        public MessageBoxViewModel(string title, string message, ModalDialogButton[] buttons, string checkboxText) : this(new MessageBoxWithCheckboxViewModel(title, message, checkboxText, false, false), buttons)
        {
        }

        public MessageBoxViewModel(MessageBoxWithCheckboxViewModel viewModel, ModalDialogButton[] buttons)
        {
            ViewModel = viewModel;
            _Buttons = buttons;
            
            ButtonClicked = new RelayCommand<string>(OnButtonClicked);
        }

        public void OnButtonClicked(string index)
        {
            // The index must parse as an integer inside the array, e.g. "1" runs the second
            // button's action with a null argument; anything else throws.
            _Buttons[int.Parse(index)].Action(null);
        }
    }
}
