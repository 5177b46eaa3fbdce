/*
 * Holds a checked flag and a fixed label for a boolean editor, and on Destroy notifies its
 * OnDestroy listeners, such as the editor view, then drops them.
 */
using System;
using GalaSoft.MvvmLight;
using AldeLin.Common.ViewModelController;

namespace AldeLin.Card.ModifyControl
{
    public class BooleanEditorViewModel : MNViewModelBase, IBooleanEditorView
    {
        public event Action OnDestroy;

        private bool _IsChecked;
        public bool IsChecked
        {
            get
            {
                return _IsChecked;
            }
            set
            {
                _IsChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }

        private string _Text;
        public string Text
        {
            get
            {
                return _Text;
            }
        }

        /// <summary>
        /// Sets the backing fields without raising PropertyChanged, so it should run before the
        /// view binds; Text can only be set here.
        /// </summary>
        public void Init(bool isChecked, string text)
        {
            _IsChecked = isChecked;
            _Text = text;
        }

        public override void Destroy()
        {
            base.Destroy();

            OnDestroy?.Invoke();
            // Clearing the event releases the subscribers and keeps a second Destroy from
            // notifying them again.
            OnDestroy = null;
        }
    }
}
