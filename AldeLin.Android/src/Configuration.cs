/*
 * Holds the configured pages and answers lookups over them by name, by table number, and as the
 * ordered main-menu list for a connection mode. For the menu, a page whose Order holds several
 * comma-separated values becomes one clone per value. Each clone takes the matching entry of the
 * page's ###-separated localized category names. The expanded list is then filtered and sorted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using System.Xml.Serialization;
using AldeLin.Utils;
using AldeLin.Card;
using AldeLin.Model.Configuration;

namespace AldeLin
{
    public class Configuration
    {
        public Configuration(IList<Page> pages)
        {
            _Pages = pages;
        }

        public IOrderedEnumerable<Page> GetMainPages(CurrentConnectionMode connMode)
        {
            var expandedPages = new List<Page>();
            foreach (var page in _Pages)
            {
                // Example: Order "3,7" gives two clones, with orders 3 and 7 and the first and
                // second category names. A null or empty Order splits into one element, so it
                // takes the else branch.
                var c = (page.Order ?? string.Empty).Split(',');
                if (c.Count() > 1)
                {
                    for (int i = 0; i < c.Count(); i++)
                    {
                        // Needs at least as many category names as order values, or indexing by i
                        // fails.
                        var categoryLocalizedNames = GetCategoryCodes(page);
                        Trace.LogDebug("Main menu build: Page: {0}, Localized category code: {1}, order: {2}",
                                            page.Name, categoryLocalizedNames[i], c[i]);
                        var newPage = page.Clone();
                        newPage.Order = c[i];
                        newPage.CategoryLocalizedName = categoryLocalizedNames[i];
                        expandedPages.Add(newPage);
                    }
                }
                else
                {
                    // Menu pages with no order get "0" so the numeric sort does not meet an empty
                    // string. This writes to the stored page itself.
                    if (page.DisplayInMenu && string.IsNullOrEmpty(page.Order))
                        page.Order = "0";
                    expandedPages.Add(page);
                }
            }

            bool isOffline = (connMode != CurrentConnectionMode.Online);
            bool connModeAutoOnlineOffline = ConnectionModeHelper.IsCurrentConnectionModeAutoOnlineOffline(connMode);
            // In auto online/offline mode every menu page is kept. Otherwise offline mode keeps
            // only offline non-report pages and online mode keeps the rest. The query is deferred
            // and sorts by number, then by localized name.
            var res = from p in expandedPages
                      where p.DisplayInMenu && (connModeAutoOnlineOffline || ((p.IsOffline && !p.IsReportPage) == isOffline))
                      orderby Convert.ToInt32(p.Order),
                              p.LocalizedName
                      select p;
            return res;
        }

        public static string[] GetCategoryCodes(Page page)
        {
            return StringHelper.Split(page.CategoryLocalizedName, "###", false);
        }

        public IList<Page> Pages { get { return _Pages; } }

        public Page GetPageByName(string name)
        {
            return (from p in _Pages
                    where p.Name == name
                    select p).FirstOrDefault();
        }

        public IList<Page> GetPagesByTableNo(int tableNo)
        {
            return (from p in _Pages
                    where p.TableNo == tableNo
                    select p).ToList();
        }

        private IList<Page> _Pages;
    }
}
