using AldeLin.Model.Configuration;
using AldeLin.Utils;
using AldeLin.WebService.Parser;
using System;
using System.Collections.Generic;
using System.Linq;
namespace AldeLin
{
    /// <summary>
    /// Holds the loaded pages and metadata and builds the main menu from them.
    /// </summary>
    public class Configuration
    {
        private IList<Page> _Pages;

        /// <summary>
        /// Loaded Metadata.
        /// </summary>
        public MetadataInfo MetadataInfo { get; private set; }

        /// <summary>
        /// The page list is kept by reference, and GetMainPages writes back into those same page
        /// objects.
        /// </summary>
        public Configuration(IList<Page> pages, MetadataInfo metadataInfo)
        {
            _Pages = pages;
            MetadataInfo = metadataInfo;
        }

        /// <summary>
        /// Method to get the main pages. The settings are 'IsOffline' and
        /// 'DisplayInMenu' and order of the pages. Only valid pages should be returned,
        /// if a page has not the right user permission for the user it should be not returned,
        /// otherwise the web service returns an error.
        /// </summary>
        public IOrderedEnumerable<Page> GetMainPages(CurrentConnectionMode connMode)
        {
            // A page listing several comma separated orders becomes one clone per order. For
            // example, Order "10,20" with categories "A###B" gives one clone ordered 10 in A and
            // one ordered 20 in B.
            IList<Page> expandedPages = new List<Page>();
            foreach (Page page in _Pages)
            {
                // Page can have multiple categories -> add a page for each category with the right order
                string[] orders = page.Order.Split(',');
                if (orders.Count() > 1)
                {
                    for (int i = 0; i < orders.Count(); i++)
                    {
                        // The i-th order pairs with the i-th category code. Fewer codes than
                        // orders throws IndexOutOfRangeException.
                        string[] categoryCodes = GetCategoryCodes(page);
                        Trace.LogDebug("Main menu build: Page: {0}, Localized category code: {1}, order: {2}", page.Name, categoryCodes[i], orders[i]);
                        Page clonedPage = page.Clone();
                        clonedPage.Order = orders[i];
                        clonedPage.CategoryLocalizedName = categoryCodes[i];
                        expandedPages.Add(clonedPage);
                    }
                }
                else
                {
                    // A single-order menu page with no order defaults to "0" so that
                    // Convert.ToInt32 below can sort it. This also changes the stored page itself.
                    if (page.DisplayInMenu && string.IsNullOrEmpty(page.Order))
                    {
                        page.Order = "0";
                    }
                    expandedPages.Add(page);
                }
            }

            // Every mode other than Online counts as offline here, including the automatic mode
            // that is handled separately.
            bool isOffline = connMode != CurrentConnectionMode.Online;
            bool isConnModeAutoOnlineOffline = ConnectionModeHelper.IsCurrentConnectionModeAutoOnlineOffline(connMode);

            // Orders must parse as integers. A non-numeric value, or an empty order on a page
            // hidden from the menu, is not defaulted and throws FormatException when the result is
            // enumerated. Pages with equal order are sorted by localized name.
            return expandedPages
                .Where(p =>
                    p.DisplayInMenu &&
                    IsPagePageIsValidForConnectionMode(p, isOffline, isConnModeAutoOnlineOffline)).
                OrderBy(p => Convert.ToInt32(p.Order)).
                ThenBy(p => p.LocalizedName);
        }

        /// <summary>
        /// Checks if this <see cref="Page" /> is valid for the given <see cref="CurrentConnectionMode" />.
        /// </summary>
        /// <param name="page">The <see cref="Page" /> page.</param>
        /// <param name="currentConnectionMode">The current <see cref="CurrentConnectionMode" /> type indicates if we offline.</param>
        public static bool IsPagePageIsValidForConnectionMode(Page page, CurrentConnectionMode currentConnectionMode)
        {
            bool isOffline = currentConnectionMode != CurrentConnectionMode.Online;
            bool isConnModeAutoOnlineOffline = ConnectionModeHelper.IsCurrentConnectionModeAutoOnlineOffline(currentConnectionMode);

            return IsPagePageIsValidForConnectionMode(page, isOffline, isConnModeAutoOnlineOffline);
        }

        /// <summary>
        /// In automatic online/offline mode every page passes. Otherwise a page counts as offline
        /// only if it is marked offline and is not a report page, and it is shown only when that
        /// matches the mode. So report pages appear only online.
        /// </summary>
        private static bool IsPagePageIsValidForConnectionMode(Page page, bool isOffline, bool isConnModeAutoOnlineOffline)
        {
            if (isConnModeAutoOnlineOffline)
                // Show all pages
                return true;

            return (page.IsOffline && !page.IsReportPage) == isOffline;
        }

        /// <summary>
        /// Get the category codes of the given page.
        /// </summary>
        /// <param name="page">The menu page.</param>
        /// <returns>The get category codes.</returns>
        public static string[] GetCategoryCodes(Page page)
        {
            return StringHelper.Split(page.CategoryLocalizedName, "###", false);
        }

        /// <summary>
        /// All pages from the configuration.
        /// </summary>
        public IList<Page> Pages
        {
            get { return _Pages; }
        }

        /// <summary>
        /// Return a page by unique name from the configuration.
        /// </summary>
        /// <param name="name">The unique name of the page.</param>
        public Page GetPageByName(string name)
        {
            // Returns the first match, or null when no page has that name.
            return _Pages.Where(p => p.Name == name).FirstOrDefault();
        }

        /// <summary>
        /// Gets all pages from the configuration for the page object table no.
        /// </summary>
        /// <param name="page">The menu page.</param>
        public IList<Page> GetPagesByTableNo(Page page)
        {
            return _Pages.Where(p => p.TableNo == page.TableNo).ToList();
        }

        /// <summary>
        /// Gets other offline pages from the configuration for the page object table no.
        /// </summary>
        public IList<Page> GetOtherOfflinePagesByTableNo(Page page)
        {
            // Excludes the given page by name, so other pages sharing its name are dropped too.
            return GetPagesByTableNo(page).Where(p => p.IsOffline && p.Name != page.Name).ToList();
        }
    }
}
