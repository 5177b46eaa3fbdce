/*
 * Holds the text and state for a message box that carries a checkbox. The title, question and
 * checkbox label are set once in the constructor. The checked and scrollable flags can change
 * later and notify bound views when they do.
 */
using Xamarin.Forms;
using AldeLin.Controls;
using GalaSoft.MvvmLight.Command;
using AldeLin.Common.ViewModelController;

namespace AldeLin.Utils.Modal
{
    public class MessageBoxWithCheckboxViewModel : MNViewModelBase, IViewBase, ITopMost
    {
        /// <summary>
        /// Title, Question and CheckBoxText have no setters and raise no change notification, so a
        /// view shows them exactly as they were passed to the constructor.
        /// </summary>
        public string Title { get { return _Title; } }
        public string Question { get { return _Question; } }
        public string CheckBoxText { get { return _CheckBoxText; } }
        public bool IsChecked
        {
            get { return _IsChecked; }
            set
            {
                _IsChecked = value;
                // The name string must match the property for bindings to refresh, because a
                // renamed property would not be picked up here.
                base.RaisePropertyChanged("IsChecked");
            }
        }
        public bool IsScrollable
        {
            get { return _IsScrollable; }
            set
            {
                _IsScrollable = value;
                base.RaisePropertyChanged("IsScrollable");
            }
        }
        public bool IsTopMost { get; set; }

        private string _Title;
        private string _Question;
        private string _CheckBoxText;
        private bool _IsChecked;
        private bool _IsScrollable;

        public MessageBoxWithCheckboxViewModel(string title, string question, string checkBoxText, bool isChecked, bool isScrollable)
        {
            _Title = title;
            _Question = question;
            _CheckBoxText = checkBoxText;
            _IsChecked = isChecked;
            _IsScrollable = isScrollable;
            // IsTopMost is a plain auto-property that raises no change notification, so a later
            // assignment is not reported to bindings.
            this.IsTopMost = true;
        }

        public override void Destroy()
        {   
            base.Destroy();
        }
    }
}
