using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using AldeLin.Card;
using AldeLin.Common.ViewModelController;
using AldeLin.Home;
using AldeLin.List;
using AldeLin.Pages;
using AldeLin.State;
using AldeLin.Synchronization;
using AldeLin.Utils;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.ViewModelController;
using Xamarin.Forms.Platform.Android;
using Page = Xamarin.Forms.Page;

namespace AldeLin.And.Native.Pages
{
    /// <summary>
    /// The page strip after login, in its own activity: the pages controller opens the pages
    /// (home, lists, cards, synchronisation) and this activity shows the selected one. Activity
    /// results, key events and the back key go on to the parts that wait for them.
    /// </summary>
    [Activity(Label = "AldeLin", LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
    [IntentFilter(new[] { Android.Provider.CalendarContract.ActionHandleCustomEvent }, Categories = new[] { Intent.CategoryDefault }, DataScheme = "aldelin")]
    public class PagesView : MNActivityBase
    {
        private MyPagesViewModel _ViewModel;
        private PagesController _PagesController;
        private readonly List<Page> _Pages = new List<Page>();
        private FormsPageContainer _Shown;
        private FormsPageContainer _Titlebar;
        private Android.Widget.LinearLayout _Layout;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // a notification or a calendar entry's link tapped while the pages are not open goes to the login, which logs in for it
            if (Intent?.Action == PushNotification.AndroidPushNotificationHelper.ACTION || Intent?.Action == Android.Provider.CalendarContract.ActionHandleCustomEvent)
            {
                Finish();
                StartActivity(new Intent(this, typeof(MainActivity)).SetAction(Intent.Action).SetData(Intent.Data).PutExtra("extraData", Intent.GetStringExtra("extraData"))
                    .AddFlags(ActivityFlags.ClearTop));
                return;
            }
            object param = NavigationParamContainer.Inst.Get(NavigationViewType.Pages, out Action loggedOutAction);
            // the pages' own title bar (company, connection state, the common menu and the close) above the shown page
            _Layout = new Android.Widget.LinearLayout(this) { Orientation = Android.Widget.Orientation.Vertical };
            SetContentView(_Layout);
            _ViewModel = new MyPagesViewModel(0, null, (index, withScroll) => ShowPage(index), null, OnPageAdded, OnPageClosed, null);
            _PagesController = new PagesController(_ViewModel, ((App)Xamarin.Forms.Application.Current).Frame, param as AppState, param as PageActionProcessingResult, loggedOutAction);
            // with the progress of the pages' own work (the start-up actions, going offline) under it
            var progress = new AldeLin.Controls.ProgressControl { BindingContext = _ViewModel };
            progress.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, new Xamarin.Forms.Binding(nameof(PagesViewModel.IsProgressVisible)));
            var header = new AldeLin.Controls.HeaderControl { AutomationId = "App", BindingContext = _ViewModel.TitlebarDescriptor };
            _Titlebar = new Xamarin.Forms.ContentPage { Content = new Xamarin.Forms.StackLayout { Children = { header, progress } } }.ToView(this);
            _Layout.AddView(_Titlebar, 0);
            _ViewModel.OnLoaded();
        }

        private void OnPageAdded(PageControllerBase controller, bool withScroll)
        {
            _Pages.Add(CreatePage(controller.View));
            ShowPage(_Pages.Count - 1);
        }

        private void OnPageClosed(int index)
        {
            while (_Pages.Count > index)
                _Pages.RemoveAt(_Pages.Count - 1);
            ShowPage(_ViewModel.SelectedIndex);
        }

        /// <summary>
        /// The Forms page of a page controller's view model.
        /// </summary>
        private static Page CreatePage(object view)
        {
            switch (view)
            {
                case HomeViewModel home:
                    return new HomeViewAndroid(home);
                case AndroidCardViewModel card:
                    return new CardViewFormAndroid(card);
                case SynchronizationViewModel synchronization:
                    return new SynchronizationViewAndroid(synchronization);
                case ListViewModel list:
                    return new ListViewFormAndroid(list);
                default:
                    throw new NotSupportedException(view?.GetType().Name);
            }
        }

        private void ShowPage(int index)
        {
            if (index < 0 || index >= _Pages.Count || _Shown?.Page == _Pages[index])
                return;
            if (_Shown != null)
            {
                _Shown.Disappear();
                _Layout.RemoveView(_Shown);
            }
            _Shown = _Pages[index].ToView(this);
            _Layout.AddView(_Shown);
        }

        public bool RequestContactPermissions(Action<bool> callback)
        {
            return _PermissionManager.RequestContactPermissions(callback);
        }

        /// <summary>An NFC tag's intent (the reader's foreground dispatch) goes to the NFC reader; a calendar entry's link opens
        /// its card.</summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            if (intent.Action == PushNotification.AndroidPushNotificationHelper.ACTION)
                _ViewModel.HandlePushNotification(intent.GetStringExtra("extraData"));
            else if (intent.Action == Android.Provider.CalendarContract.ActionHandleCustomEvent)
                _ViewModel.HandleCalendarAction(intent.Data.ToString());
            else if (Barcode.BarcodeManager.IsNFCEnabled)
                ((Barcode.BarcodeReaderNFC)Barcode.BarcodeManager.NFCReaderInstance).OnNewIntent(intent);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (resultCode != Result.Ok)
                return;
            if (requestCode == RequestCode.BLOB_UPLOAD)
                ((PictureImportHandler)MNPlatform.Inst.PictureImportHandler).OnImageSelected?.Invoke(data);
            else if (requestCode == RequestCode.BLOB_UPLOAD_CAMERA)
                ((PictureImportHandler)MNPlatform.Inst.PictureImportHandler).OnImageTaken?.Invoke(data);
            else if (requestCode == RequestCode.CHOOSE_CONTACT)
                ((ContactImportExportHelper)MNPlatform.Inst.ContactImportExportHelper).OnContactSelected?.Invoke(data);
        }

        protected override bool HandleKeyEvent(MNKeyEventData data)
        {
            return _ViewModel.HandleKeyEvent(data);
        }

        /// <summary>
        /// The pages controller decides what back means (close the page, log out); the activity
        /// ends only through its logout.
        /// </summary>
        public override void OnBackPressed()
        {
            if (HandleOnBackPressed())
                return;
            _ViewModel.OnBackKeyPressed();
        }

        /// <summary>
        /// The app goes to the background: the time is noted; back after the lock's idle time, the lock screen shows
        /// (its result goes to the pages controller: unlocked, or logged out).
        /// </summary>
        protected override void OnStop()
        {
            base.OnStop();
            Lock.LockManager.Instance.SaveBusyTime();
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            Lock.LockManager.Instance.LockIfNeeded(_ViewModel.HandleUnlockResult);
        }

        protected override void OnDestroy()
        {
            _Titlebar?.Disappear();
            _Shown?.Disappear();
            base.OnDestroy();
        }
    }
}
