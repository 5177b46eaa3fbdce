using System;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Synchronization
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SynchronizationView : ContentPage
    {
        private SynchronizationViewModel _ViewModel;        

        public SynchronizationView(SynchronizationViewModel viewModel)
        {
            InitializeComponent();
            _ViewModel = viewModel;
            BindingContext = _ViewModel;

            LayoutRoot.ItemSelected += OnLayoutRootItemSelected;
            viewModel.ItemsChanged += SynchronizationViewItemsChanged;
            viewModel.OnLoaded();
            viewModel.GetToolbarButtonRectFunc = GetToolbarButtonRect;
            viewModel.OnDestroy += OnDestroy;
            SizeChanged += OnSizeChanged;
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            _Header.Margin = HeaderMargin;
        }

        public Thickness HeaderMargin
        {
            get
            {
                int size = 0;
#if IOS
                size = 20;
#endif
                return new Thickness(0, size, 0, 0);
            }
        }

        public Thickness Separator
        {
            get
            {
                return new Thickness(0, _ViewModel == null ? 1 : _ViewModel.PageStyle.CellStyle.Separator, 0, 0);
            }
        }

        public Thickness Margin
        {
            get
            {
                if (_ViewModel == null)
                    return new Thickness(0);
                return new Thickness(_ViewModel.PageStyle.CellStyle.Padding);
            }
        }

        public Thickness PaddingHorizontal
        {
            get
            {
                if (_ViewModel == null)
                    return new Thickness(0);
                return new Thickness(_ViewModel.PageStyle.CellStyle.Padding, 0, _ViewModel.PageStyle.CellStyle.Padding, 0);
            }
        }

        public Thickness PaddingVertical
        {
            get
            {
                if (_ViewModel == null)
                    return new Thickness(0);
                return new Thickness(0, _ViewModel.PageStyle.CellStyle.Padding, 0, _ViewModel.PageStyle.CellStyle.Padding);
            }
        }

        public Thickness PaddingBottom
        {
            get
            {
                if (_ViewModel == null)
                    return new Thickness(0);
                return new Thickness(0, 0, 0, _ViewModel.PageStyle.CellStyle.Padding);
            }
        }

        private void SynchronizationViewItemsChanged()
        {
            MNPlatform.Inst.BeginInvoke(() =>
            {
                if (BindingContext != null && ((SynchronizationViewModel)BindingContext).Items.Count > ((SynchronizationViewModel)BindingContext).SelectedIndex)
                {
                    LayoutRoot.ScrollTo(((SynchronizationViewModel)BindingContext).SelectedItem, ScrollToPosition.Start, false);
                }
            });
        }

        private MNRect GetToolbarButtonRect(int index)
        {
            return new MNRect(0, 0, 0, 0);
        }

        void OnLayoutRootItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).ScrollTo(e.SelectedItem, ScrollToPosition.Start, true);
        }

        private void OnSyncItemClicked(object sender, ItemTappedEventArgs e)
        {
            ((SynchronizationViewModel)BindingContext).OnItemButtonCommand((VisibleChangelogItemRowViewModel)e.Item);
        }

        private void OnDestroy()
        {
            if (BindingContext != null)
                ((SynchronizationViewModel)BindingContext).OnDestroy -= OnDestroy;
            Destroy();
        }

        private void Destroy()
        {
            if (BindingContext != null)
            {
                ((SynchronizationViewModel)BindingContext).ItemsChanged -= SynchronizationViewItemsChanged;
            }
            LayoutRoot.ItemSelected -= OnLayoutRootItemSelected;
            
            SizeChanged -= OnSizeChanged;
            _Toolbar.Destroy();
            _Header.Destroy();

            _ViewModel = null;
            BindingContext = null;
            Content = null;
        }
    }
}
