/*
 * Base view model that adds platform queries, an optional key-event handler and an optional
 * on-loaded callback to the MvvmLight view model. The platform properties read MNPlatform.Inst on
 * every access instead of caching. The key handler and the loaded callback are each held in a
 * single slot that setters overwrite and Destroy clears, so both should be set before use and are
 * dead after teardown.
 */
using System;
using AldeLin.Utils;

namespace AldeLin.Common.ViewModelController
{
    public class MNViewModelBase : GalaSoft.MvvmLight.ViewModelBase, IViewBase, IDestroyed
    {
        /// <summary>
        /// When this is null, HandleKeyEvent reports the key as not handled.
        /// </summary>
        protected Func<MNKeyEventData, bool> _OnKeyEventOccured = null;

        /// <summary>
        /// Both SetOnLoadedDelegate overloads write here, so the most recent call wins.
        /// </summary>
        private Action<Action> _OnLoadedDelegate = null;

        public Action Destroyed { get; set; }

        public bool IsUIReady { get { return true; } }

        public bool IsPhone
        {
            get
            {
                return AldeLin.Utils.MNPlatform.Inst.PlatformBehavior.FullMenuOnPage;
            }
        }

        public bool IsUWPApp
        {
            get
            {
                return AldeLin.Utils.MNPlatform.Inst.PlatformType == MNPlatformType.UWP;
            }
        }

        public bool IsInLandScape
        {
            get
            {
                return AldeLin.Utils.MNPlatform.Inst.PlatformBehavior.IsLandScape;
            }
        }

        public double ScreenWidth
        {
            get
            {
                return AldeLin.Utils.MNPlatform.Inst.PlatformBehavior.ScreenWidth;
            }
        }

        public void SetOnKeyEventOccured(Func<MNKeyEventData, bool> onKeyEventOccured)
        {
            _OnKeyEventOccured = onKeyEventOccured;
        }

        public bool HandleKeyEvent(MNKeyEventData keyEventData)
        {
            // The handler's return value tells the caller whether the key was consumed.
            return _OnKeyEventOccured != null && _OnKeyEventOccured(keyEventData);
        }

        public virtual bool HandleAcceptButton()
        {
            // Reads a per-login setting and returns true when the setting has never been stored.
            return SessionManager.Instance.SettingsByLogin.LoadSettingBool("CloseWindowOnEnterEsc", defaultValue: true);
        }

        public virtual InterfaceOrientationMask SupportedInterfaceOrientations
        {
            get { return InterfaceOrientationMask.All; }
        }

        public virtual bool ShouldAutorotate
        {
            get { return true; }
        }

        public virtual bool ShouldResizeByKeyboard
        {
            get { return false; }
        }

        protected void SetOnLoadedDelegate(Action onLoadedDel)
        {
            // The wrapper ignores its argument, so a finishedAction passed to OnLoaded is never
            // invoked on this path.
            _OnLoadedDelegate = (x) => { ActionHelper.Call(onLoadedDel); };
        }

        public void SetOnLoadedDelegate(Action<Action> onLoadedDel)
        {
            _OnLoadedDelegate = onLoadedDel;
        }

        public virtual void OnLoaded()
        {
            OnLoaded(null);
        }

        public virtual void OnLoaded(Action finishedAction)
        {
            // With no delegate set, nothing runs, including finishedAction.
            if (_OnLoadedDelegate != null)
            {
                _OnLoadedDelegate(finishedAction);
            }
        }

        public virtual void Destroy()
        {
            _OnKeyEventOccured = null;
            // Subscribers are notified before the property is cleared, so a second Destroy call
            // raises nothing.
            Destroyed?.Invoke();
            Destroyed = null;
            _OnLoadedDelegate = null;
            // MvvmLight's Cleanup runs last, after every delegate held here has been released.
            Cleanup();
        }
    }
}
