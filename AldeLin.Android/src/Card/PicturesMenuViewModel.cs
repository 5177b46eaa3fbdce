/*
 * Backs a picture-size menu: Init chooses which size options are visible and supplies one
 * callback, and each of the four commands forwards a PictureSize to that callback. Destroy runs
 * the base teardown, notifies and then clears OnDestroy listeners, and nulls the commands and
 * callback, so Init must run before any command fires and none may fire after Destroy.
 */
using System;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using AldeLin.Common.ViewModelController;

namespace AldeLin.Card
{
    public class PicturesMenuViewModel : MNViewModelBase, IPicturesMenuView
    {
        /// <summary>
        /// These are set only through Init, which raises no PropertyChanged, so bound views see
        /// them only if Init runs before binding.
        /// </summary>
        public bool IsSmallPictureVisible { get; private set; }
        public bool IsMediumPictureVisible { get; private set; }
        public bool IsLargePictureVisible { get; private set; }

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
                // Raised on every assignment, even when the value is unchanged.
                RaisePropertyChanged("IsChecked");
            }
        }

        public event Action OnDestroy;

        public PicturesMenuViewModel()
        {
            // With keepTargetAlive false, each RelayCommand holds its handler through a weak
            // reference to this view model.
            this.ResizeSmallPictureCommand = new RelayCommand(OnSmallPictureResizeMenuButtonPressed, false);
            this.ResizeMediumPictureCommand = new RelayCommand(OnMediumPictureResizeMenuButtonPressed, false);
            this.ResizeLargePictureCommand = new RelayCommand(OnLargePictureResizeMenuButtonPressed, false);
            this.OriginalPictureCommand = new RelayCommand(OnOriginalPictureResizeMenuButtonPressed, false);
        }

        /// <summary>
        /// Shared by all four commands; it is null until Init and again after Destroy, and invoking
        /// it then would throw NullReferenceException.
        /// </summary>
        private Action<PictureSize> _PictureButtonPressed;

        public void Init(bool smallPictureVisible, bool mediumPictureVisible, bool largePicturevisible, Action<PictureSize> menuButtonPressed)
        {
            this.IsSmallPictureVisible = smallPictureVisible;
            this.IsMediumPictureVisible = mediumPictureVisible;
            this.IsLargePictureVisible = largePicturevisible;
            _PictureButtonPressed = menuButtonPressed;
        }        


        public RelayCommand ResizeSmallPictureCommand { get; set; }
        private void OnSmallPictureResizeMenuButtonPressed()
        {
            _PictureButtonPressed(PictureSize.Image_Small);
        }

        public RelayCommand ResizeMediumPictureCommand { get; set; }
        private void OnMediumPictureResizeMenuButtonPressed()
        {
            _PictureButtonPressed(PictureSize.Image_Medium);
        }

        public RelayCommand ResizeLargePictureCommand { get; set; }
        private void OnLargePictureResizeMenuButtonPressed()
        {
            _PictureButtonPressed(PictureSize.Image_Large);
        }

        public RelayCommand OriginalPictureCommand { get; set; }
        private void OnOriginalPictureResizeMenuButtonPressed()
        {
            // Unlike the other three options, this one has no visibility property set by Init.
            _PictureButtonPressed(PictureSize.Image_Original);
        }

        public override void Destroy()
        {
            base.Destroy();

            // Listeners run after the base teardown but before the commands and callback are
            // cleared.
            OnDestroy?.Invoke();
            OnDestroy = null;

            this.ResizeSmallPictureCommand = null;
            this.ResizeMediumPictureCommand = null;
            this.ResizeLargePictureCommand = null;
            this.OriginalPictureCommand = null;
            _PictureButtonPressed = null;
        }
    }
}
