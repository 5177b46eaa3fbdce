/*
 * Builds the sort keys offered for a page. It downloads the key records for the page's table,
 * reads each record's number and its comma-separated list of field numbers, and turns each field
 * number into a field with a localized name. Offline pages look up fields only on the page itself,
 * while other pages search the configured pages that share its table.
 */
using System.Collections.Generic;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Model.Sort;

namespace AldeLin.List.Sort
{
    /// <summary>
    /// Parses orderkeys
    /// </summary>
    public static class OrderKeyManager
    {
        public static List<OrderKey> GetOrderKeys(Page page)
        {
            var ld = new ListDownloader();
            var fcList = new List<FilterCriteriaCommon> { new FilterCriteriaCommon("TableNo", page.TableNo.ToString()) };
            var keysList = ld.LoadAldeLinKey(fcList, SessionManager.Instance.Configuration);

            var retList = new List<OrderKey>();
            foreach (var keyItem in keysList)
            {
                // No becomes the key number, and KeyByField holds field numbers such as "1,3".
                // Each one goes through int.Parse, so a non-numeric entry throws and ends the
                // whole load.
                var key = int.Parse(keyItem.GetFieldByName("No").Value);
                var keyname = keyItem.GetFieldByName("KeyByField").Value;
                var fields = keyname.Split(',');
                var navKeys = new List<AldeLinKey>();
                foreach (var field in fields)
                {
                    if (page.IsOffline)
                    {
                        var fieldItem = page.GetFieldByNo(int.Parse(field));
                        if (fieldItem != null)
                        {
                            navKeys.Add(new AldeLinKey(fieldItem.No, fieldItem.LocalizedName));
                        }    
                    }
                    else
                    {
                        var pages = SessionManager.Instance.Configuration.GetPagesByTableNo(page);
                        foreach (var tablePage in pages)
                        {
                            var fieldItem = tablePage.GetFieldByNo(int.Parse(field));
                            if (fieldItem != null)
                            {
                                navKeys.Add(new AldeLinKey(fieldItem.No, fieldItem.LocalizedName));
                                // Stop at the first page that has the field, so each field adds at
                                // most one key part.
                                break;
                            }
                        }    
                    }
                    
                }
                // A key is kept only when every listed field was found. For example, "1,3" with
                // field 3 missing gives one part for two fields, so the key is dropped.
                if (navKeys.Count == fields.Length)
                    retList.Add(new OrderKey(key, navKeys));
            }

            return retList;
        }
    }
}
