/*
 * Holds the state a modal dialog view binds to: title and icon, a content view model, up to three
 * buttons, size limits, background colour and an enabled flag. The constructor sets the size mode,
 * sizes the dialog through Resize, places the buttons in slots and ties Enabled to the progress
 * state of a progress content. Every button press, whether it comes from ButtonCommand, Cancel or
 * Accept, goes to the one callback the caller supplies. Destroy tears down the content and drops
 * the callback and buttons, so it has to come after any other call.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using AldeLin.Common.ViewModelController;
using AldeLin.Resources.Strings;
using AldeLin.Style;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using System;
using System.Collections.Generic;

namespace AldeLin.Utils.Modal
{
    public class ModalViewModel : ViewModelBase, ITopMost
    {
        /// <summary>
        /// The single handler for every button press. It is set once in the constructor and cleared
        /// by Destroy.
        /// </summary>
        private Action<ModalDialogButton> _ButtonClicked;
        private double _MaxWidth;
        private double _MaxHeight;
        private bool _Enabled;
        private bool _IsTopMost;
        private string _TitleIconPath;

        public string Title { get; set; }
        public MNViewModelBase Content { get; set; }
        public ModalDialogButton Button1 { get; private set; }
        public ModalDialogButton Button2 { get; private set; }
        public ModalDialogButton Button3 { get; private set; }
        public bool is1RoundedButton { get; private set; }
        public bool is2RoundedButtons { get; private set; }
        public RelayCommand<ModalDialogButton> ButtonCommand { get; set; }
        public bool IsMessageBox { get; set; }
        public ModalDialogSize ModalDialogSize { get; set; }
        public FontStyle TitleFontStyle { get; private set; }
        public bool IsTitleBarVisible { get; set; }
        public bool IsButtonBarVisible { get; set; }

        /// <summary>
        /// Like the other notifying properties here, it raises a change only when the value
        /// actually differs.
        /// </summary>
        public double MaxWidth
        {
            get { return _MaxWidth; }
            set
            {
                if (value == _MaxWidth) return;
                _MaxWidth = value;
                RaisePropertyChanged(nameof(MaxWidth));
            }
        }

        public double MaxHeight
        {
            get { return _MaxHeight; }
            set
            {
                if (value == _MaxHeight) return;
                _MaxHeight = value;
                RaisePropertyChanged(nameof(MaxHeight));
            }
        }

        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                if (_Enabled == value) return;
                _Enabled = value;
                RaisePropertyChanged(nameof(Enabled));
            }
        }

        public MNColor BackgroundColor { get; private set; }

        public bool IsTopMost
        {
            get { return _IsTopMost; }
            set
            {
                if (value == _IsTopMost) return;
                _IsTopMost = value;
                RaisePropertyChanged(nameof(IsTopMost));
            }
        }

        public bool IsTitleIconVisible => !string.IsNullOrEmpty(TitleIconPath);

        public string TitleIconPath
        {
            get => _TitleIconPath;
            // Notifies even when the value is unchanged, and also notifies IsTitleIconVisible
            // because that value is derived from the path.
            set
            {
                _TitleIconPath = value;
                RaisePropertyChanged(nameof(TitleIconPath));
                RaisePropertyChanged(nameof(IsTitleIconVisible));
            }
        }

        public ModalViewModel(bool first, string text, MNViewModelBase contentVm, IList<ModalDialogButton> buttons, Action<ModalDialogButton> buttonClicked, ModalDialogSize modalDialogSize, double screenWidth, double screenHeight, FontStyle titleFontStyle, bool isTitleBarVisible, bool isButtonBarVisible, MNColor backgroundColor, string titleIconPath, bool isMessageBox = false)
        {
            Title = text;
            Content = contentVm;
            IsMessageBox = isMessageBox;
            ModalDialogSize = modalDialogSize;
            TitleFontStyle = titleFontStyle;
            IsButtonBarVisible = isButtonBarVisible;
            IsTitleBarVisible = isTitleBarVisible;
            TitleIconPath = titleIconPath;
            // Resize reads and may rewrite ModalDialogSize, so it must run after that property is
            // set above.
            Resize(screenWidth, screenHeight);

            // With two buttons the second goes to Button3 and Button2 stays null, which leaves the
            // middle slot empty. Any other count, including zero or more than three, leaves all
            // three slots null.
            if (buttons.Count == 1)
            {
                Button1 = buttons[0];
            }
            else if (buttons.Count == 2)
            {
                Button1 = buttons[0];
                Button3 = buttons[1];
            }
            else if (buttons.Count == 3)
            {
                Button1 = buttons[0];
                Button2 = buttons[1];
                Button3 = buttons[2];
            }
            ButtonCommand = new RelayCommand<ModalDialogButton>(OnButtonCommand);

            _ButtonClicked = buttonClicked;
            // A progress content starts the dialog disabled while its progress shows. The handler
            // then keeps Enabled in step, replacing any handler already on the content. The
            // backing field is set directly so that no change event fires during construction.
            if (contentVm is ProgressViewModelBase)
            {
                ProgressViewModelBase progressViewModel = (ProgressViewModelBase)contentVm;
                _Enabled = !progressViewModel.IsProgressVisible;
                progressViewModel.ProgressVisibilityChanged = () => Enabled = !progressViewModel.IsProgressVisible;
            }
            else
            {
                _Enabled = true;
            }

            BackgroundColor = backgroundColor;
            // Only on iOS, with the full menu shown in landscape, is the caller's colour replaced
            // by half-transparent black.
            if(MNPlatform.Inst.PlatformType == MNPlatformType.iOS && MNPlatform.Inst.PlatformBehavior.FullMenuOnPage && MNPlatform.Inst.PlatformBehavior.IsLandScape)
            {
                BackgroundColor = GetHalfTransparentColor();
            }
            IsTopMost = true;
        }

        /// <summary>
        /// Sets MaxWidth and MaxHeight from the screen size and ModalDialogSize. Because it may
        /// rewrite ModalDialogSize on iOS, a later call can start from a different size mode than
        /// the first one did.
        /// </summary>
        public void Resize(double screenWidth, double screenHeight)
        {
            int defaultWidth = 450;
            double defaultHeight = 740;

            // Only on an iOS tablet does the size change; on every other platform the dialog keeps
            // 450 wide and 740 high, or the full screen for FullScreen.
            if (MNPlatform.Inst.PlatformType == MNPlatformType.iOS)
            {
                if (MNPlatform.Inst.PlatformBehavior.FullMenuOnPage)
                {
                    // With the full menu shown, Normal becomes FullScreen in portrait and
                    // FullWidth in landscape, while FullScreen always becomes FullWidth.
                    if (ModalDialogSize == ModalDialogSize.Normal)
                    {
                        ModalDialogSize = ModalDialogSize.FullScreen;
                        if (MNPlatform.Inst.PlatformBehavior.IsLandScape)
                        {
                            ModalDialogSize = ModalDialogSize.FullWidth; // indicate that this is a landscape content
                        }
                    }
                    else if (ModalDialogSize == ModalDialogSize.FullWidth)
                    {
                        defaultWidth = Convert.ToInt32(screenWidth);
                    }
                    else if (ModalDialogSize == ModalDialogSize.FullScreen)
                    {
                        ModalDialogSize = ModalDialogSize.FullWidth; // indicate that this is a landscape content
                    }
                }
                else
                {
                    // Caps the height at the screen; e.g. a 600-high screen gives 600 instead of
                    // 740.
                    defaultHeight = defaultHeight > screenHeight ? screenHeight : defaultHeight;
                }
            }

            // Holds -1 for the side a size mode leaves without a given limit.
            double naDouble = -1;
            // FullScreen takes the screen width and FullWidth gets -1; any other mode gets
            // defaultWidth, e.g. Normal gives 450.
            MaxWidth = ModalDialogSize == ModalDialogSize.FullScreen ? screenWidth : ModalDialogSize == ModalDialogSize.FullWidth ? naDouble : defaultWidth;
            // FullScreen takes the screen height and Normal gets defaultHeight; any other mode,
            // FullWidth included, gets -1.
            MaxHeight = ModalDialogSize == ModalDialogSize.FullScreen ? screenHeight : ModalDialogSize == ModalDialogSize.Normal ? defaultHeight : naDouble;
        }

        public void OnButtonCommand(ModalDialogButton button)
        {
            _ButtonClicked(button);
        }

        /// <summary>
        /// Presses the first cancel button found, checking Button1, then Button2, then Button3. If
        /// none qualifies, nothing happens.
        /// </summary>
        public void Cancel()
        {
            if(IsButtonCancel(Button1))
            {
                _ButtonClicked(Button1);
                return;
            }

            if (IsButtonCancel(Button2))
            {
                _ButtonClicked(Button2);
                return;
            }
             
            if (IsButtonCancel(Button3))
            {
                _ButtonClicked(Button3);
                return;
            }
        }

        /// <summary>
        /// A button counts as cancel if it is a round button of Cancel type, or a text button whose
        /// text equals the localized cancel string. Any other button type never counts.
        /// </summary>
        private static bool IsButtonCancel(ModalDialogButton button)
        {
            if (button == null)
                return false;
            
            if(button is ModalDialogButtonRound roundButton && roundButton.Type == ModalDialogButtonType.Cancel)
            {
                return true;
            }

            if (button is ModalDialogButtonText textButton && textButton.Text == Strings.CANCEL_BUTTON_TEXT)
            {
                return true;
            }


            return false;
        }

        private static MNColor GetHalfTransparentColor()
        {
            return new MNColor(0, 0, 0, 127);
        }

        /// <summary>
        /// The content may veto first, and then false is returned without pressing anything.
        /// Otherwise the first button with IsAccept set is pressed, searching Button1, Button2 and
        /// Button3 in order. Returns true only when such a button exists.
        /// </summary>
        internal bool Accept()
        {
            if(!Content.HandleAcceptButton())
            {
                return false;
            }

            if (IsButtonAccept(Button1))
            {
                _ButtonClicked(Button1);

                return true;
            }

            if (IsButtonAccept(Button2))
            {
                _ButtonClicked(Button2);

                return true;
            }

            if (IsButtonAccept(Button3))
            {
                _ButtonClicked(Button3);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Empty slots are null, so they never count as accept buttons.
        /// </summary>
        private bool IsButtonAccept(ModalDialogButton button)
        {
            if (button == null)
                return false;

            return button.IsAccept;
        }

        /// <summary>
        /// Key events go straight to the content view model, whose result is returned unchanged.
        /// </summary>
        public bool HandleKeyEvent(MNKeyEventData keyEventData)
        {
            return Content.HandleKeyEvent(keyEventData);
        }

        public override void Cleanup()
        {
            // Releases the content and the handlers before the base class runs its own cleanup.
            Destroy();
            base.Cleanup();
        }

        /// <summary>
        /// Content must implement IViewBase, or the cast throws. The progress handler set in the
        /// constructor is cleared so the content stops updating Enabled on this dialog. With
        /// Content nulled at the end, a second call throws.
        /// </summary>
        public void Destroy()
        {
            ((IViewBase)Content).Destroy();

            if(Content is ProgressViewModelBase)
            {
                ((ProgressViewModelBase)Content).ProgressVisibilityChanged = null;
            }

            Content = null;
            _ButtonClicked = null;
            Button1 = null;
            Button2 = null;
            Button3 = null;
            ButtonCommand = null;
        }
    }
}
