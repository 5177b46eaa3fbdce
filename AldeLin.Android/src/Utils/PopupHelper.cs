/*
 * Gives the app one shared entry point to the Rg.Plugins.Popup library, created on first use
 * through Instance. It initializes the library with an Android context and forwards back-button
 * presses to it. It also pushes and removes popup pages on the library's navigation stack, logging
 * each change.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace AldeLin.Utils
{
    public class PopupHelper
    {
        private static PopupHelper __Instance = null;
        /// <summary>
        /// True only while Reinit is re-running library initialization.
        /// </summary>
        public bool ReIniting { get; private set; }

        public static PopupHelper Instance => __Instance ?? (__Instance = new PopupHelper());

        public void Init(Context context, Bundle savedInstanceState)
        {
            Rg.Plugins.Popup.Popup.Init(context, savedInstanceState);
        }

        /// <summary>
        /// Initializes the library again without saved state; the flag is raised before the call
        /// and cleared once it returns.
        /// </summary>
        public async void Reinit(Context context)
        {
            ReIniting = true;
            Rg.Plugins.Popup.Popup.Init(context, null);
            ReIniting = false;
        }

        /// <summary>
        /// Returns whether an open popup consumed the back press, so the caller can skip its
        /// default handling.
        /// </summary>
        public bool HandleOnBackPressed()
        {
            bool handle = Rg.Plugins.Popup.Popup.SendBackPressed();
            return handle;
        }

        /// <summary>
        /// Callers cannot await this method; the log line is written only after the push completes.
        /// </summary>
        public async void Add(PopupPage page, bool animate = true)
        {
            await PopupNavigation.Instance.PushAsync(page, animate);
            if (page.AutomationId != null)
                Trace.LogError("popup added: " + page.AutomationId);
            else
                Trace.LogError("popup added, automationId null");
        }

        public async System.Threading.Tasks.Task Remove(PopupPage page)
        {
            if (page.AutomationId != null)
                Trace.LogError("popup removed: " + page.AutomationId);
            else
                Trace.LogError("popup removed, automationId null");
            await PopupNavigation.Instance.RemovePageAsync(page, true);
        }

        public IReadOnlyList<PopupPage> PopupStack => PopupNavigation.Instance.PopupStack;
    }
}
