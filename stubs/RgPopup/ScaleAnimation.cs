// Stand-in for Rg.Plugins.Popup's ScaleAnimation and its MoveAnimationOptions: scales the popup content
// in from ScaleIn and out to ScaleOut, fading the page background when HasBackgroundAnimation is set.
// With no screen to animate on, each step sets its end state at once.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Rg.Popup.Interfaces;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom
    }
}

namespace Rg.Plugins.Popup.Animations
{
    public class ScaleAnimation : IPopupAnimation
    {
        /// <summary>
        /// DurationIn, DurationOut, EasingIn and EasingOut are never read here, whereas the library
        /// uses them to time and shape its animations.
        /// </summary>
        public uint DurationIn { get; set; } = 200;
        public uint DurationOut { get; set; } = 200;
        public Easing EasingIn { get; set; } = Easing.Linear;
        public Easing EasingOut { get; set; } = Easing.Linear;
        public bool HasBackgroundAnimation { get; set; } = true;
        /// <summary>
        /// PositionIn and PositionOut are never read here. The library's ScaleAnimation also slides
        /// the content in from, or out to, this side when it is not Center.
        /// </summary>
        public MoveAnimationOptions PositionIn { get; set; } = MoveAnimationOptions.Center;
        public MoveAnimationOptions PositionOut { get; set; } = MoveAnimationOptions.Center;
        public double ScaleIn { get; set; } = 0.8;
        public double ScaleOut { get; set; } = 0.8;

        private double _DefaultOpacity;

        public void Preparing(View content, PopupPage page)
        {
            if (HasBackgroundAnimation)
                page.Opacity = 0;
            if (content != null)
            {
                _DefaultOpacity = content.Opacity;
                content.Scale = ScaleIn;
                content.Opacity = 0;
            }
        }

        public void Disposing(View content, PopupPage page)
        {
            page.Opacity = 1;
            if (content != null)
            {
                content.Scale = 1;
                content.Opacity = _DefaultOpacity;
            }
        }

        public Task Appearing(View content, PopupPage page)
        {
            page.Opacity = 1;
            if (content != null)
            {
                content.Scale = 1;
                content.Opacity = _DefaultOpacity;
            }
            return Task.CompletedTask;
        }

        public Task Disappearing(View content, PopupPage page)
        {
            if (HasBackgroundAnimation)
                page.Opacity = 0;
            if (content != null)
            {
                content.Scale = ScaleOut;
                content.Opacity = 0;
            }
            return Task.CompletedTask;
        }
    }
}
