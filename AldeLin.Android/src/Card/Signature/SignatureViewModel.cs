/*
 * View model for a signature view. It sizes the drawing area at 800×480, or to the screen on a
 * small UWP screen. It stores the clear-image path and forwards save and re-show requests to
 * callbacks set by its owner. SaveCallback is used once and then dropped. Destroy notifies
 * OnDestroy subscribers and then releases every callback.
 */
using System;
using AldeLin.Common.ViewModelController;
using AldeLin.Utils;

namespace AldeLin.Card.Signature
{
    public class SignatureViewModel : MNViewModelBase, ISignatureView, IViewBase
    {
        public Action<string, Action> SaveCallback;
        public Action ReShowCallback;

        public event Action OnDestroy;

        public double Width
        {
            get
            {
                // Only a UWP app on a small screen uses the screen width; everything else gets
                // 800.
                var isUwpWithSmallSize = IsUWPApp && IsScreenSmall();
                if (isUwpWithSmallSize)
                {
                    return MNPlatform.Inst.PlatformBehavior.ScreenWidth;
                }

                return 800;
            }
        }
        public double Height
        {
            get
            {
                var isUwpWithSmallSize = IsUWPApp && IsScreenSmall();
                if (isUwpWithSmallSize)
                {
                    // Screen height minus 160, for example 1024 becomes 864.
                    return MNPlatform.Inst.PlatformBehavior.ScreenHeight - 160;
                }

                return 480;
            }
        }

        public string ClearImagePath { get; private set; }

        public void Init(string clearImagePath)
        {
            ClearImagePath = clearImagePath;
        }

        bool _OldSize = false;

        /// <summary>
        /// Small means narrower than 800 or shorter than 480, for example 720×1280 counts as small.
        /// The result is also stored in _OldSize.
        /// </summary>
        private bool IsScreenSmall() => _OldSize = MNPlatform.Inst.PlatformBehavior.ScreenWidth < 800
            || MNPlatform.Inst.PlatformBehavior.ScreenHeight < 480;

        public void SaveSignature(string fileName, Action savedCallback)
        {
            // SaveCallback is invoked and then cleared, so it serves one save.
            SaveCallback(fileName, savedCallback);
            SaveCallback = null;
        }

        public void OnReShow()
        {
            ReShowCallback?.Invoke();
        }

        public override void Destroy()
        {
            // The base cleanup runs first, then subscribers are notified, and then all callbacks
            // and handlers are released.
            base.Destroy();

            OnDestroy?.Invoke();

            SaveCallback = null;
            ReShowCallback = null;
            OnDestroy = null;
        }
    }
}
