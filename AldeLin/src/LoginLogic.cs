/*
 * Plain data holders used by the login flow. PageSyncInfo records the last sync of a page.
 * LoginAndDownloadResult bundles the loaded configuration, the page action result and the unread
 * counts per page.
 */
using AldeLin.Card;
using AldeLin.List;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using System;
using System.Collections.Generic;

namespace AldeLin
{
  public class PageSyncInfo
  {
    public Page Page { get; set; }

    public DateTime LastSyncDate { get; set; }

    /// <summary>
    /// Record count - to detect the need of card page downloading
    /// </summary>
    public int? RecordCount { get; set; }

    public bool IsTableLastModifiedSyncType { get; set; }
  }

  public class LoginAndDownloadResult
  {
    public Configuration Configuration { get; set; }

    public PageActionProcessingResult ProcessingResult { get; set; }

    public Dictionary<Page, UnreadCountResult> UnreadCountResultsByPage { get; set; }
  }
}
