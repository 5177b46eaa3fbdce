/*
 * Holds the shared test helpers and the page-action tests. NullView stands in for any interface
 * through DispatchProxy, recording calls and letting a delegate answer them. TestPlatform
 * registers a platform by calling MNPlatform.Create through reflection with mostly default
 * arguments, then builds the theme's styles. The tests build page infos directly, wrap them in
 * ShownPage controllers and drive PageActionStarter, reading the outcome from the processing
 * events' last result.
 */
using System.Collections.Generic; using System.Linq; using System.Reflection;
using AldeLin.Card; using AldeLin.Home; using AldeLin.List; using AldeLin.List.Filter; using AldeLin.ListAndCard;
using AldeLin.ListAndCard.ActionProcessing; using AldeLin.Model.Configuration; using AldeLin.Pages; using AldeLin.State; using AldeLin.ViewModelController; using Xunit;
namespace AldeLin.Tests.Core
{
    /// <summary>A view or listener interface whose calls return defaults; calls can be recorded.</summary>
    public class NullView : DispatchProxy
    {
        /// <summary>
        /// Calls records each method name in call order. Answer, when set, may supply a result, and
        /// returning null from it falls back to the defaults below.
        /// </summary>
        public List<string> Calls = new List<string>(); public System.Func<MethodInfo, object[], object> Answer;
        /// <summary>
        /// The cast reaches the NullView behind the returned T, so callers can set Answer and read
        /// Calls. answer may be null.
        /// </summary>
        public static T Create<T>(out NullView proxy, System.Func<MethodInfo, object[], object> answer = null)
        { T view = DispatchProxy.Create<T, NullView>(); proxy = (NullView)(object)view; proxy.Answer = answer; return view; }
        protected override object Invoke(MethodInfo method, object[] args)
        {
            // The name is recorded before Answer runs. Answer can fill out parameters through
            // args.
            Calls.Add(method.Name); object answer = Answer == null ? null : Answer(method, args);
            if (answer != null) return answer;
            // Value types other than void get a zeroed instance, e.g. false for bool or 0 for int.
            // void and reference types get null.
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? System.Activator.CreateInstance(method.ReturnType) : null;
        }
    }
    /// <summary>The platform registry with only what the page frame reads (icon sizes, default styles).</summary>
    public static class TestPlatform
    {
        /// <summary>
        /// Each parameter is filled by name from given, otherwise with its type's default. A
        /// ConstructorInfo is constructed, and any other method is invoked as static.
        /// </summary>
        static object Call(MethodBase method, Dictionary<string, object> given)
        {
            var args = method.GetParameters().Select(p => given.ContainsKey(p.Name) ? given[p.Name]
                : (p.ParameterType.IsValueType ? System.Activator.CreateInstance(p.ParameterType) : null)).ToArray();
            return method is ConstructorInfo ctor ? ctor.Invoke(args) : method.Invoke(null, args);
        }
        public static void Create()
        {
            // The behaviour comes from the constructor with the fewest parameters, with paging
            // type Single and every other argument defaulted.
            var behavior = Call(typeof(AldeLin.Utils.MNPlatformBehavior).GetConstructors().OrderBy(c => c.GetParameters().Length).First(),
                new Dictionary<string, object> { { "pagingType", AldeLin.Utils.PagingType.Single } });
            // Default icon sizes, with a font scale of 1 for any size.
            System.Func<bool, AldeLin.Utils.UI.IconSizeParams> iconSizes = d => new AldeLin.Utils.UI.IconSizeParams { IconSizes = new AldeLin.Utils.UI.IconSizes(), GetScaleFromFont = s => 1 };
            Call(typeof(AldeLin.Utils.MNPlatform).GetMethod("Create"), new Dictionary<string, object> { { "platformBehavior", behavior }, { "getIconSizes", iconSizes },
                { "createIconFactory", (System.Func<AldeLin.Utils.UI.IIconFactory>)(() => NullView.Create<AldeLin.Utils.UI.IIconFactory>(out _)) },
                { "createSessionManagerInstanceHandler", (System.Func<AldeLin.Utils.ISingletonInstance<SessionManager>>)(() => new AldeLin.Utils.SimpleSingletonInstance<SessionManager>()) } });
            // Runs after Create has registered the platform.
            AldeLin.Utils.ThemeManager.Instance.GenerateDefaultStyles(); AldeLin.Utils.ThemeManager.Instance.RecalculateIconSizes();
        }
    }
    public class PageActionTests
    {
        public PageActionTests() { TestPlatform.Create(); }
        /// <summary>A page of the frame as its controller reports it to the page actions.</summary>
        class ShownPage : PageControllerBase
        {
            private readonly PageInfo _PageInfo;
            public ShownPage(PageInfo pageInfo) : base(NullView.Create<IPageView>(out _), true, pageInfo.Index, null, null) { _PageInfo = pageInfo; }
            public override PageInfo GetPageInfo(int index) { return _PageInfo; }
            public override List<MNMenuItem> GetMainMenuItems() { return new List<MNMenuItem>(); }
            public override void OnMainMenuItemClicked(string id) { }
            public override TitlebarDescriptor GetTitle() { return null; }
            public override string GetSingleLineTitle() { return null; }
            public override string GetPageImagePath() { return null; }
        }
        class Session : SessionManager
        {
            public Session()
            {
                // The database is a NullView, so its calls return defaults. The favourites manager
                // is a new instance set by reflection.
                DatabaseManager = NullView.Create<AldeLin.Database.IDatabaseManager>(out _);
                typeof(SessionManager).GetProperty("FavoritesManager").SetValue(this, new AldeLin.Favorite.FavoritesManager());
            }
        }
        /// <summary>
        /// Keeps the last processed result for the assertions.
        /// </summary>
        class ProcessingEvents : IPageActionProcessingEvents
        { public PageActionProcessingResult Result; public void OnPageActionProcessingStarted() { } public void OnPageActionProcessed(PageActionProcessingResult res) { Result = res; } }
        [Fact]
        public void ClosingTheCardOpenedFromAList_LeavesTheListAsLastPage()
        {
            // The list's RelatedPage is the card page, and the card shows row C1.
            var cardPage = new Page("Customer"); var listPage = new Page("Customers") { RelatedPage = cardPage };
            var home = new HomePageInfo(false, new List<HomeGroupItem>(), false, false);
            var items = new List<ListItem> { new ListItem(0, "C1", new List<ListItemField>(), listPage.TextFormats, new List<ListItemFieldVisibility>(), null) };
            var list = new ListPageInfo(new ListPageInfoConstructorParam(1, listPage, "LIST", items, new ListFilter(), null, null, ListController.CreateDefaultQuickFilterSettings(listPage)));
            var card = PageActionBase.CreateCardPageInfo(2, "CARD", CardControllerType.Normal, new Card.Card(cardPage, listPage, new List<CardItem>(), "C1", null, false, false),
                null, AddType.AddedExisting, false, true, FlowFieldListOpenType.WithScrollOrReplace, ListAndCardControllerBase.FavoriteMenu.Add, null, true);
            var events = new ProcessingEvents();
            // Controllers at indexes 0, 1 and 2 hold home, list and card.
            var starter = new PageActionStarter(new List<PageControllerBase> { new ShownPage(home), new ShownPage(list), new ShownPage(card) }, events, null, NullView.Create<IProgressView>(out _), null);
            bool? closed = null;
            // CloseFast closes page 2 and reports through the callback whether it closed.
            starter.CloseFast(2, c => closed = c);
            Assert.True(closed); Assert.Null(events.Result.Ex);
            // The card's last info is Closed. The list's last info is the same list object, and
            // that object is not marked Closed.
            Assert.Equal(PageModificationType.Closed, events.Result.AllPageInfos[2].Last().ModificationType);
            Assert.Same(list, events.Result.AllPageInfos[1].Last());
            Assert.NotEqual(PageModificationType.Closed, list.ModificationType);
        }
        [Fact]
        public void RestoringAFavouriteList_OffersToRemoveTheFavourite()
        {
            // The session singleton keeps the handler of the first platform made in this process.
            var sessions = (AldeLin.Utils.ISingletonInstance<SessionManager>)typeof(SessionManager).GetField("_InstanceHandler", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // From here the session singleton returns a session with a null-view database and an
            // empty favourites manager.
            sessions.Instance = new Session();
            var pages = new PagesState { FocusState = new FocusState() };
            // One list state at index 1 for Customers, saved as favourite 7, visible and marked
            // for an initial refresh.
            pages.Lists.Add(1, new ListState { PageName = "Customers", FavoriteId = 7, InitialRefresh = true, IsVisible = true,
                ModifiedValues = new List<ListItemModifiedValuesState>() });
            var events = new ProcessingEvents();
            // No open pages, and the focus manager sees an empty page list.
            var starter = new PageActionStarter(new List<PageControllerBase>(), events, new FocusManager(() => new List<PageInfo>(), null), NullView.Create<IProgressView>(out _), null);
            starter.RestorePages(new AppState { Version = AppState.CURRENT_VERSION, Pages = pages }, false, new Configuration(new List<Page> { new Page("Customers") }, null),
                CurrentConnectionMode.Online, null, false, false, null, null);
            Assert.Null(events.Result.Ex);
            // The restored list came from favourite 7, so its favourite menu offers Remove.
            Assert.Equal(ListAndCardControllerBase.FavoriteMenu.Remove, ((ListPageInfo)events.Result.AllPageInfos[1].Last()).HasFavoriteMenu);
        }
    }
}
