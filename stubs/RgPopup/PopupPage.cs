// Stand-in for Rg.Plugins.Popup's PopupPage: a Xamarin.Forms ContentPage shown above the current page
// by PopupNavigation, with the appearing/disappearing animation hooks the library calls around it.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Rg.Popup.Interfaces;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage));

        public IPopupAnimation Animation
        {
            get { return (IPopupAnimation)GetValue(AnimationProperty); }
            set { SetValue(AnimationProperty, value); }
        }

        /// <summary>
        /// The host calls this when the dimmed background around the popup is tapped; the popup closes
        /// unless OnBackgroundClicked says otherwise.
        /// </summary>
        public async Task SendBackgroundClick()
        {
            if (OnBackgroundClicked())
                await PopupNavigation.Instance.RemovePageAsync(this);
        }

        protected virtual bool OnBackgroundClicked()
        {
            return true;
        }

        /// <summary>
        /// A popup is not a modal page of the application: back only asks the page whether to keep it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        internal void PreparingAnimation(bool animate)
        {
            if (animate)
                Animation?.Preparing(Content, this);
        }

        internal void DisposingAnimation(bool animate)
        {
            if (animate)
                Animation?.Disposing(Content, this);
        }

        internal async Task AppearingAnimation(bool animate)
        {
            OnAppearingAnimationBegin();
            await OnAppearingAnimationBeginAsync();
            if (animate && Animation != null)
                await Animation.Appearing(Content, this);
            OnAppearingAnimationEnd();
            await OnAppearingAnimationEndAsync();
        }

        internal async Task DisappearingAnimation(bool animate)
        {
            OnDisappearingAnimationBegin();
            await OnDisappearingAnimationBeginAsync();
            if (animate && Animation != null)
                await Animation.Disappearing(Content, this);
            OnDisappearingAnimationEnd();
            await OnDisappearingAnimationEndAsync();
        }

        protected virtual void OnAppearingAnimationBegin()
        {
        }

        protected virtual void OnAppearingAnimationEnd()
        {
        }

        protected virtual void OnDisappearingAnimationBegin()
        {
        }

        protected virtual void OnDisappearingAnimationEnd()
        {
        }

        protected virtual Task OnAppearingAnimationBeginAsync()
        {
            return Task.CompletedTask;
        }

        protected virtual Task OnAppearingAnimationEndAsync()
        {
            return Task.CompletedTask;
        }

        protected virtual Task OnDisappearingAnimationBeginAsync()
        {
            return Task.CompletedTask;
        }

        protected virtual Task OnDisappearingAnimationEndAsync()
        {
            return Task.CompletedTask;
        }
    }
}
