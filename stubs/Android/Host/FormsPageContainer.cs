// Stand-in for Xamarin.Forms' Android page hosting (the renderer that puts a Forms page into an activity's window):
// the native view that holds a Forms page. There is no renderer here: the page is parented to the running
// Xamarin.Forms Application (so its resources resolve) and told it appears when it is put into the window.
using Android.Content;
using Android.Widget;
using Xamarin.Forms;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsPageContainer : FrameLayout
    {
        public FormsPageContainer(Context context, Page page) : base(context)
        {
            Page = page;
            if (page.Parent == null && Application.Current != null && !ReferenceEquals(Application.Current.MainPage, page))
                page.Parent = Application.Current;
            ((IPageController)page).SendAppearing();
        }

        public Page Page { get; }

        /// <summary>The page leaves the window (its activity shows another page or ends).</summary>
        public void Disappear() => ((IPageController)Page).SendDisappearing();

        public override string Describe() => base.Describe() + " " + Page.GetType().Name;
    }

    public static class PageExtensions
    {
        /// <summary>The native view that shows the page in the activity's window.</summary>
        public static FormsPageContainer ToView(this Page page, Context context) => new FormsPageContainer(context, page);
    }
}
