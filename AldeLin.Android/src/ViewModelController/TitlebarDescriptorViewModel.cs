/*
 * Wraps a TitlebarDescriptor for binding, with each property reading straight through to the
 * descriptor, some combining several of its flags. Reads are not cached, so the view sees new
 * descriptor values only when Update raises PropertyChanged for the names it receives and for the
 * derived names that depend on them. The left, right and full-screen commands are created in the
 * parameterless constructor and pass clicks to the descriptor. ShowButtons and
 * ShowConnectionControls write descriptor flags without raising any notification.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using AldeLin.Common.ViewModelController;
using AldeLin.Style;
using System.Collections.Generic;

namespace AldeLin.ViewModelController
{
    public class TitlebarDescriptorViewModel : ViewModelBase
    {
        /// <summary>
        /// Set only by the one-argument constructor; it has to be non-null for any read-through
        /// property or command handler to work.
        /// </summary>
        public TitlebarDescriptor Descriptor { get; private set; }

        public string FirstLine => Descriptor.FirstLine;
        public string SecondLine => Descriptor.SecondLine;
        public string LeftIconPath => Descriptor.LeftIconPath;
        public string RightIconPath => Descriptor.RightIconPath;
        public FontStyle FirstLineStyle => Descriptor.FirstLineStyle;
        public FontStyle SecondLineStyle => Descriptor.SecondLineStyle;
        public bool IsFullScreenButtonVisible => Descriptor.IsFullScreenButtonVisible;

        public string FullScreenButtonImagePath => Descriptor.FullScreenButtonImagePath;

        public bool IsSingleLine => Descriptor.DisplaySingleLine;
        /// <summary>
        /// The inverse of DisplaySingleLine, so the second line and the single-line layout are
        /// never both reported visible.
        /// </summary>
        public bool IsSecondLineVisible => !IsSingleLine;
        public bool IsDefaultCloseVisible => Descriptor.IsDefaultCloseVisible;
        public bool IsDefaultCloseNotVisible => !Descriptor.IsDefaultCloseVisible;
        public bool IsLeftIconEnabled => Descriptor.IsLeftIconEnabled;
        public bool IsRightIconEnabled => Descriptor.IsRightIconEnabled;
        /// <summary>
        /// An icon is visible only when its own flag and AreButtonsShown are both true; for
        /// example, IsRightIconVisible true with AreButtonsShown false gives false.
        /// </summary>
        public bool IsRightIconVisible => Descriptor.IsRightIconVisible  && Descriptor.AreButtonsShown;
        public bool IsLeftIconVisible => Descriptor.IsLeftIconVisible && Descriptor.AreButtonsShown;
        /// <summary>
        /// Each status indicator has a left and a right variant, and IsStatusOnRight decides which
        /// side can be true, so at most one of the pair is true; IsConnectionStatusShown false
        /// makes both false. For example, IsOffline true, IsStatusOnRight false and
        /// IsConnectionStatusShown true give IsOfflineLeft true and IsOfflineRight false.
        /// </summary>
        public bool IsOfflineLeft => Descriptor.IsOffline && !Descriptor.IsStatusOnRight && Descriptor.IsConnectionStatusShown;
        public bool IsBGSyncInProgressLeft => Descriptor.IsBGSyncInProgress && !Descriptor.IsStatusOnRight && Descriptor.IsConnectionStatusShown;
        public bool IsBGSyncErrorLeft => Descriptor.IsBGSyncError && !Descriptor.IsStatusOnRight && Descriptor.IsConnectionStatusShown;
        public bool IsBGSyncWarningLeft => Descriptor.IsBGSyncWarning && !Descriptor.IsStatusOnRight && Descriptor.IsConnectionStatusShown;
        public string BGSyncErrorIconPath => Descriptor.BGSyncErrorIconPath;
        public string BGSyncInProgressIconPath => Descriptor.BGSyncInProgressIconPath;
        public string BGSyncWarningIconPath => Descriptor.BGSyncWarningIconPath;
        public bool IsOfflineRight => Descriptor.IsOffline && Descriptor.IsStatusOnRight && Descriptor.IsConnectionStatusShown;
        public bool IsBGSyncInProgressRight => Descriptor.IsBGSyncInProgress && Descriptor.IsStatusOnRight && Descriptor.IsConnectionStatusShown;
        public bool IsBGSyncErrorRight => Descriptor.IsBGSyncError && Descriptor.IsStatusOnRight && Descriptor.IsConnectionStatusShown;
        public bool IsBGSyncWarningRight => Descriptor.IsBGSyncWarning && Descriptor.IsStatusOnRight && Descriptor.IsConnectionStatusShown;

        public int ButtonSize => Descriptor.ButtonSize;

        public RelayCommand<MNRect> LeftIconCommand { get; set; }
        public RelayCommand<MNRect> RightIconCommand { get; set; }
        public RelayCommand FullscreenIconCommand { get; set; }

        public TitlebarDescriptorViewModel()
        {
            LeftIconCommand = new RelayCommand<MNRect>(OnLeftIconCommand);
            RightIconCommand = new RelayCommand<MNRect>(OnRightIconCommand);
            FullscreenIconCommand = new RelayCommand(OnFullScreenIconCommand);
        }

        /// <summary>
        /// Chains to the parameterless constructor so the commands exist before the descriptor is
        /// assigned.
        /// </summary>
        public TitlebarDescriptorViewModel(TitlebarDescriptor descriptor) : this()
        {
            Descriptor = descriptor;
        }

        public void Update(IEnumerable<TitlebarProperty> titlebarProperties)
        {
            // The sequence is enumerated once; a property listed twice is announced twice.
            foreach (var property in titlebarProperties)
            {
                // StatusChange announces all eight left and right status properties, since any of
                // the descriptor's status flags may have moved.
                if (property == TitlebarProperty.StatusChange)
                {
                    RaisePropertyChanged(nameof(IsOfflineLeft));
                    RaisePropertyChanged(nameof(IsBGSyncInProgressLeft));
                    RaisePropertyChanged(nameof(IsBGSyncErrorLeft));
                    RaisePropertyChanged(nameof(IsBGSyncWarningLeft));

                    RaisePropertyChanged(nameof(IsOfflineRight));
                    RaisePropertyChanged(nameof(IsBGSyncInProgressRight));
                    RaisePropertyChanged(nameof(IsBGSyncErrorRight));
                    RaisePropertyChanged(nameof(IsBGSyncWarningRight));
                }
                else if (property == TitlebarProperty.AreButtonsShown)
                {
                    RaisePropertyChanged(nameof(IsRightIconVisible));
                    RaisePropertyChanged(nameof(IsLeftIconVisible));
                }

                // Every entry, including the two special cases, is also announced under its enum
                // name, so the view updates only for enum names that equal a property name on this
                // class.
                RaisePropertyChanged(property.ToString());
            }
        }

        public void OnRightIconCommand(MNRect rect)
        {
            // Passes the rectangle reported by the view straight to the descriptor's click
            // handler.
            Descriptor.RightIconClick(rect);
        }

        public void OnLeftIconCommand(MNRect rect)
        {
            Descriptor.LeftIconClick(rect);
        }

        public void OnFullScreenIconCommand()
        {
            Descriptor.FullScreenButtonClick();
        }

        public void ShowButtons(bool show)
        {
            // Writes the descriptor flag only; the icon visibility properties are announced only
            // when Update later receives TitlebarProperty.AreButtonsShown.
            Descriptor.AreButtonsShown = show;
        }

        public void ShowConnectionControls(bool show)
        {
            // Writes the descriptor flag only; the status properties are announced only when
            // Update later receives TitlebarProperty.StatusChange.
            Descriptor.IsConnectionStatusShown = show;
        }

    }
}
