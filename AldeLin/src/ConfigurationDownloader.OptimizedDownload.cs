/*
 * Downloads configuration pictures, printing templates, script templates, app icons and logos from
 * the server, and syncs the Android calendar after a configuration is loaded. Each download step
 * first picks what needs refreshing, deletes the local copies of those items, then makes one
 * cancellable SOAP call through _Cancellation. Image requests go out as one comma-separated string
 * built by AddRequestedImageString, prefixed with IMG_PNG_ONLY when the platform cannot show SVG.
 * Logo files are versioned, and old versions are only removed after the new download call returns.
 * The nested types hold state and results for the rest of the partial class.
 */
using AldeLin.Calendar;
using AldeLin.Card;
using AldeLin.List;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.Synchronization;
using AldeLin.Utils;
using AldeLin.Utils.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static AldeLin.ConfigurationDownloader;
using static AldeLin.ConfigurationDownloader.InitConfigResult;

namespace AldeLin
{
  /// <summary>
  /// Not thread safe.
  /// </summary>
  public partial class ConfigurationDownloader : ICancelable
  {
    /// <summary>
    /// Collects pages and fields whose pictures must be fetched (all of them when forceRefresh or
    /// forceToDownloadPictures is set) and the printing templates to fetch (forced only by
    /// forceRefresh). It deletes their local files and requests all of them in one GetConfigBlobs
    /// call. For example, with PNG-only needed, page "A" and field "B" of page "C", the request is
    /// IMG_PNG_ONLY followed by ",A,,C,B". Icon caches are cleared afterwards only when pictures
    /// were requested, so stale images are not shown.
    /// </summary>
    private void DownloadOptimizedConfigBlobs(bool forceRefresh, List<Page> pages, Version addonVersion, bool forceToDownloadPictures)
    {
      List<Page> pagePicturesToDownload;
      List<KeyValuePair<Page, Field>> fieldPicturesToDownload;

      // The non-short-circuit | evaluates both flags, and either one forces every picture to be
      // re-collected.
      CollectPageAndFieldPicturesToDownload(forceRefresh | forceToDownloadPictures,
        pages,
        out pagePicturesToDownload,
        out fieldPicturesToDownload);

      List<KeyValuePair<Page, Field>> printingTemplatesToDownload;
      CollectPrintingTemplatesToDownload(forceRefresh, pages, out printingTemplatesToDownload);

      _ProgressView.ProgressMessage = Strings.LOGIN_SAVEPICTURES;
      // Downloaded before the picture files are deleted; this step is separate from the blob
      // request built below.
      DownloadAppIcons(_Config, 0, addonVersion);

      // force to download pictures which needed (but also remove old files)
      foreach (var p in pagePicturesToDownload)
      {
        foreach (var fileName in _FileHelper.GetPageImages(p))
        {
          MNPlatform.Inst.SystemFileHelper.DeleteFile(fileName);
        }
      }

      foreach (var sp in fieldPicturesToDownload)
      {
        var p = sp.Key;
        var f = sp.Value;
        foreach (var fileName in _FileHelper.GetFieldImages(p, f))
        {
          MNPlatform.Inst.SystemFileHelper.DeleteFile(fileName);
        }
      }

      // Force to download templates
      foreach (var pt in printingTemplatesToDownload)
      {
        var p = pt.Key;
        var f = pt.Value;
        foreach (var fileName in _FileHelper.GetPrintingTemplates(p, f))
        {
          MNPlatform.Inst.SystemFileHelper.DeleteFile(fileName);
        }
      }

      // Order matters: the PNG-only marker must come first, so it is the first comma-separated
      // entry of the request.
      string requestedBlobs = "";

      if (IsPngImagesNeededOnly(addonVersion))
      {
        requestedBlobs += IMG_PNG_ONLY;
      }

      foreach (var p in pagePicturesToDownload)
      {
        // Page entries end with a comma, so they have the same "page,field" form as field entries
        // but with an empty field part.
        AddRequestedImageString(ref requestedBlobs, p.Name + ",");
      }

      foreach (var sp in fieldPicturesToDownload)
      {
        AddRequestedImageString(ref requestedBlobs, string.Format("{0},{1}", sp.Key.Name, sp.Value.Name));
      }

      foreach (var sp in printingTemplatesToDownload)
      {
        AddRequestedImageString(ref requestedBlobs, string.Format("{0},{1}", sp.Key.Name, sp.Value.Name));
      }

      // Wrapped in _Cancellation so the user can cancel the SOAP call.
      _Cancellation.CallSoap(() =>
      {
        SessionManager.Instance.ServerCaller.GetConfigBlobs(requestedBlobs);
      });

      if (pagePicturesToDownload.Count > 0 || fieldPicturesToDownload.Count > 0)
      {
        IconFactory.Instance.Clear(false, false, true, false, true, _FileHelper);
      }
    }

    /// <summary>
    /// Thin adapter that feeds the shared CollectBlobsToDownload routine. It passes the menu
    /// picture version as the page version, the _FileHelper lookups for existing page and field
    /// images, and the image path builders. It also passes the HTMLTemplate and ZplTemplate mobile
    /// types. Results come back through the two out lists.
    /// </summary>
    private void CollectPageAndFieldPicturesToDownload(bool forceRefresh, List<Page> pages,
      out List<Page> pagePicturesToDownload,
      out List<KeyValuePair<Page, Field>> fieldPicturesToDownload)
    {
      CollectBlobsToDownload(
          Strings.LOGIN_SAVEPICTURES,
          forceRefresh,
          true,
          true,
          p => p.MenuPictureVersion,
          _FileHelper.GetPageImages,
          _FileHelper.GetFieldImages,
          _FileHelper.GetPageImages,
          _FileHelper.GetFieldImages,
          new Func<Page, string>[] {
            page => _FileHelper.GetPageImagePath(page, true),
            page => _FileHelper.GetPageImagePath(page, false)
          },
          new Func<Page, Field, string>[] {
            (page, field) => _FileHelper.GetFieldImagePath(page, field, true),
            (page, field) => _FileHelper.GetFieldImagePath(page, field, true)
          },
          null,
          new List<MobileType> { MobileType.HTMLTemplate, MobileType.ZplTemplate },
          pages,
          out pagePicturesToDownload,
          out fieldPicturesToDownload);
    }

    /// <summary>
    /// Script templates are fetched as one set. The per-page files of every page that needs a
    /// refresh are deleted. If any page needs one, the three global template files are also deleted
    /// and GetJSTemplates reloads everything. When no page needs a refresh, nothing is requested.
    /// </summary>
    private void DownloadOptimizedScriptTemplates(bool forceRefresh, List<Page> pages)
    {
      _ProgressView.ProgressMessage = Strings.LOGIN_DOWNLOAD_SCRIPT_TEMPLATES;

      List<Page> pagesToDownload;
      CollectJSScriptTemplatesToDownload(forceRefresh, pages, out pagesToDownload);

      foreach (var p in pagesToDownload)
      {
        foreach (var fileName in _FileHelper.GetScriptTemplates(p))
        {
          MNPlatform.Inst.SystemFileHelper.DeleteFile(fileName);
        }
      }

      if (pagesToDownload.Count == 0)
      {
        return;
      }

      // Delete global template files
      var globalTemplateFile = _FileHelper.GetGlobalScriptTemplatePath();
      var globalTemplateWithoutDoworkFile = _FileHelper.GetGlobalScriptTemplateWithoutDoWorkFilePath();
      var doworkFile = _FileHelper.GetGlobalScriptTemplateDoWorkFilePath();

      if (MNPlatform.Inst.SystemFileHelper.IsFileExists(globalTemplateFile))
      {
        MNPlatform.Inst.SystemFileHelper.DeleteFile(globalTemplateFile);
      }

      if (MNPlatform.Inst.SystemFileHelper.IsFileExists(globalTemplateWithoutDoworkFile))
      {
        MNPlatform.Inst.SystemFileHelper.DeleteFile(globalTemplateWithoutDoworkFile);
      }

      if (MNPlatform.Inst.SystemFileHelper.IsFileExists(doworkFile))
      {
        MNPlatform.Inst.SystemFileHelper.DeleteFile(doworkFile);
      }

      _Cancellation.CallSoap(() =>
      {
        SessionManager.Instance.ServerCaller.GetJSTemplates();
      });
    }

    /// <summary>
    /// Decides per logo size whether to download, deletes local logos where the version check
    /// reported NoFile, and requests the small and large logos and the app icons in one
    /// GetAppImages call. The large logo is never requested on Android. When icons are requested,
    /// the icons directory and the icon caches are cleared first.
    /// </summary>
    private void DownloadOptimizedAppIconsAndLogos(Config config, bool needDownloadAppIcons, Version addonVersion)
    {
      IDictionary<LogoSize, DownloadNeeded> downloadNeededForLogoHash =
          this.IsNewLogosDownloadNeeded(new Dictionary<LogoSize, int>
        {
          { LogoSize.Small, config.LogoVersions.Small },
          { LogoSize.Large, config.LogoVersions.Large },
        });

      if (needDownloadAppIcons)
      {
        // if icon downloading needed - we also need the small logo, from same server call
        DownloadNeeded downloadNeededForSmall;
        // The small logo is forced to Yes when its entry is missing or No, because it comes from
        // the same server call as the icons. A NoFile entry is left as it is.
        if (!downloadNeededForLogoHash.TryGetValue(LogoSize.Small, out downloadNeededForSmall))
        {
          downloadNeededForLogoHash.Add(LogoSize.Small, DownloadNeeded.Yes);
        }
        else if (downloadNeededForSmall == DownloadNeeded.No)
        {
          downloadNeededForLogoHash[LogoSize.Small] = DownloadNeeded.Yes;
        }
      }

      // Delete old versions of files, wich are on the device
      if (downloadNeededForLogoHash[LogoSize.Small] == DownloadNeeded.NoFile)
      {
        // Delete the file, if there is at least one file
        this.DeleteAllLogoFiles(LogoSize.Small, -1);
      }

      if (downloadNeededForLogoHash[LogoSize.Large] == DownloadNeeded.NoFile)
      {
        // Delete the file, if there is at least one file
        this.DeleteAllLogoFiles(LogoSize.Large, -1);
      }

      // Nothing to fetch: neither logo is Yes and no icons are needed, so no server call is made.
      if (downloadNeededForLogoHash[LogoSize.Small] != DownloadNeeded.Yes && downloadNeededForLogoHash[LogoSize.Large] != DownloadNeeded.Yes && !needDownloadAppIcons)
      {
        return;
      }

      /////////////////////////////////-----------------------
      // Download 
      /////////////////////////////////

      string requestedImages = "";

      // S = small logo, AppIcons = Icons
      if (IsPngImagesNeededOnly(addonVersion))
      {
        requestedImages += IMG_PNG_ONLY;
      }

      if (downloadNeededForLogoHash[LogoSize.Small] == DownloadNeeded.Yes)
      {
        AddRequestedImageString(ref requestedImages, "S");
      }

      if (downloadNeededForLogoHash[LogoSize.Large] == DownloadNeeded.Yes && MNPlatform.Inst.PlatformType != MNPlatformType.Android)
      {
        AddRequestedImageString(ref requestedImages, "L");
      }

      if (needDownloadAppIcons)
      {
        // GetImageNameWithSize is also passed to GetAppImages below, so the server call can
        // resolve the size-specific names.
        AddRequestedImageString(ref requestedImages, GetImageNameWithSize("Icons"));
        MNPlatform.Inst.SystemFileHelper.DeleteDirectory(_FileHelper.GetIconsDirectory());

        // live icons and card icon is cleared in IconFactory:
        IconFactory.Instance.Clear(false, needDownloadAppIcons, false, false, true, _FileHelper);
      }

      _Cancellation.CallSoap(() =>
      {
        SessionManager.Instance.ServerCaller.GetAppImages(requestedImages, GetImageNameWithSize);
      });

      // Delete online logo after download new, because of download fail should not affect app.
      if (downloadNeededForLogoHash[LogoSize.Small] == DownloadNeeded.Yes)
      {
        DeleteOldLogoFiles(LogoSize.Small, config);
      }

      if (downloadNeededForLogoHash[LogoSize.Large] == DownloadNeeded.Yes)
      {
        DeleteOldLogoFiles(LogoSize.Large, config);
      }
    }

    /// <summary>
    /// Appends one entry with a comma separator, except when the string is still empty. Example: ""
    /// plus "S" gives "S", then plus "L" gives "S,L".
    /// </summary>
    private static void AddRequestedImageString(ref string requestedImages, string requestedImage)
    {
      if (!string.IsNullOrEmpty(requestedImages))
      {
        requestedImages += ",";
      }

      requestedImages += requestedImage;
    }

    /// <summary>
    /// True only when this platform cannot render SVG but the addon version can serve SVG, so PNG
    /// must be asked for explicitly.
    /// </summary>
    private bool IsPngImagesNeededOnly(Version addonVersion)
    {
      return !MNPlatform.Inst.PlatformBehavior.IsSvgSupported && AddonVersionHelper.IsSvgSupported(addonVersion);
    }

    /// <summary>
    /// Keeps the current and newer logo versions of a size and deletes older ones. Example: config
    /// version 5 with files at versions 3 and 5 deletes only the version 3 file.
    /// </summary>
    private void DeleteOldLogoFiles(LogoSize size, Config config)
    {
      int version = config.LogoVersions.Get(size);
      foreach (var file in _FileHelper.GetLogoImagePathes(size))
      {
        LogoSize logoSize;
        int logoVersion;
        _FileHelper.GetLogoImageInfos(file, out logoSize, out logoVersion);
        if (logoVersion < version)
        {
          MNPlatform.Inst.SystemFileHelper.DeleteFile(file);
        }
      }
    }

    /// <summary>
    /// Deletes every file which does not contain a skipVersion
    /// </summary>
    /// <param name="skipVersion">version to ignore</param>
    private void DeleteAllLogoFiles(LogoSize size, int? skipVersion)
    {
      // With skipVersion null, every file of the size is deleted without being parsed. With -1, as
      // the callers pass, each file is parsed and only files whose version parses as -1 are kept.
      foreach (var file in _FileHelper.GetLogoImagePathes(size))
      {
        if (skipVersion.HasValue)
        {
          LogoSize logoSize;
          int logoVersion;
          _FileHelper.GetLogoImageInfos(file, out logoSize, out logoVersion);
          if (logoVersion == skipVersion.Value)
          {
            continue;
          }
        }

        MNPlatform.Inst.SystemFileHelper.DeleteFile(file);
      }
    }

    private string GetSchemaVersionForAddon()
    {
      return this.GetSchemaVersionForAddon(SessionManager.Instance.AddonVersionHelper.Version);
    }

    /// <summary>
    /// Maps the server addon version to a schema version string. Because Version compares
    /// numerically, 4.9 is below 4.10 and gives "4.9". 4.10 up to below 5.0 gives "4.11", 5.0 up to
    /// below 9.0 gives "10.0", and 9.0 or later gives the platform's own version.
    /// </summary>
    private string GetSchemaVersionForAddon(Version serverSchemaVersion)
    {
      if (serverSchemaVersion < new Version("4.10"))
      {
        return "4.9";
      }
      else if (serverSchemaVersion < new Version("5.0"))
      {
        return "4.11";
      }
      else if (serverSchemaVersion < new Version("9.0"))
      {
        return "10.0";
      }
      else
      {
        return MNPlatform.Inst.Version;
      }
    }

    #region Android Calendar Integration
    // Do not update cache of "CheckCalendarPages"
    // because a page can be added only on main thread
    // but this method is called in init,
    // when pages can be added to MasterDetail.AllLazyPages
    // and can be raced with AssignToMasterDetailPages,
    // which called on Main Thread.
    private void SyncCalendar(LoginInfo loginInfo, Configuration configuration, bool isConfigChanged)
    {
      if (configuration == null)
      {
        return;
      }

      // Calendar sync only runs when the integration is enabled in the settings for this login.
      if (!CalendarIntegration.IsEnabled(SessionManager.Instance.SettingsByLogin, null))
      {
        return;
      }

      // Calendar pages are rechecked only when the configuration changed.
      if (isConfigChanged)
      {
        bool isEnabled = CalendarIntegration.IsEnabled(null);
        MNPlatform.Inst.CalendarManager.CheckCalendarPages(
          _LoginConfiguration.ConfigurationName, SessionManager.Instance.AppDataBaseManager, configuration.Pages, isEnabled);
      }

      // downloadable pages (offline? + online?)
      bool isOffline = loginInfo.Type != LoginType.Online;
      // Offline downloadable pages are chosen for offline and refresh logins, and online ones only
      // for an Online login.
      var pagesToRefreshCalendarExport = GetDownloadablePages(!isOffline, configuration.Pages).Where(p => p.IsCalendarSupported).ToList();

      // others
      if (loginInfo.IsOnline || loginInfo.IsAutoOnlineOffline)
      {
        pagesToRefreshCalendarExport.AddRange(
          configuration.Pages.Where(p => !p.IsOffline && p.IsCalendarSupported).ToArray());
      }

      if (pagesToRefreshCalendarExport.Count == 0)
      {
        return;
      }

      foreach (Page p in pagesToRefreshCalendarExport)
      {
        IList<FilterCriteria> filters;
        IList<FilterCriteria> aggregateFilters;
        // Each page's list is loaded locally or downloaded, and its filters are passed on so the
        // calendar export matches the list.
        var list = new ListDownloader().LoadOrDownload(p, configuration, _ProgressView, out filters, out aggregateFilters);
        MNPlatform.Inst.CalendarManager.Refresh(p, list, filters, aggregateFilters, SessionManager.Instance.AppDataBaseManager);
      }
    }
    #endregion

    /// <summary>
    /// Holds the server and live versions of a card while they are compared, and starts in the
    /// NotLoaded state.
    /// </summary>
    private class LoadedCards
    {
      public LoadedCards()
      {
        this.ServerCardState = ServerCardState.NotLoaded;
      }

      public Card.Card ServerCard { get; set; }

      public ServerCardState ServerCardState { get; set; }

      public Card.Card ActiveLiveCard { get; set; }

      public Card.Card DeletedActiveLiveCard { get; set; }

      public bool ActiveLiveCardLoaded { get; set; }
    }

    /// <summary>
    /// Carries the InitConfigResult out of a login flow when the login mode changes.
    /// </summary>
    public class LoginModeChangedException : Exception
    {
      public LoginModeChangedException(InitConfigResult initConfigResult)
      {
        this.InitConfigResult = initConfigResult;
      }

      public InitConfigResult InitConfigResult { get; private set; }
    }

    /// <summary>
    /// Immutable result of configuration initialization: the config and the flow filter string
    /// still to be uploaded.
    /// </summary>
    public class InitConfigResult
    {
      public InitConfigResult(Config config, string flowFiltersStringToUpload)
      {
        Config = config;
        FlowFiltersStringToUpload = flowFiltersStringToUpload;
      }

      public Config Config { get; private set; }

      public string FlowFiltersStringToUpload { get; private set; }
    }

    private class CardCreationDeletionInfo
    {
      public enum CreationType
      {
        Created,
        CreatedAndDeleted,
      }

      public CreationType Type { get; set; }

      public UnifiedCardId ParentCardId { get; set; }
    }

    /// <summary>
    /// Change log items sorted into three buckets; each list starts empty, so callers can add to it
    /// without null checks.
    /// </summary>
    private class FilteredChangeLogItems
    {
      public FilteredChangeLogItems()
      {
        NotDownloadedCreations = new List<ChangeLogItem>();
        NotDownloadedDeletions = new List<ChangeLogItem>();
        NotSynchedCreations = new List<ChangeLogItem>();
      }

      public List<ChangeLogItem> NotDownloadedCreations { get; set; }

      public List<ChangeLogItem> NotDownloadedDeletions { get; set; }

      public List<ChangeLogItem> NotSynchedCreations { get; set; }
    }

    /// <summary>
    /// Event sink that keeps only the last processing result reported; the start event is ignored.
    /// </summary>
    private class PageActionResultListener : IPageActionProcessingEvents
    {
      public PageActionProcessingResult Res { get; set; }

      void IPageActionProcessingEvents.OnPageActionProcessingStarted()
      {
      }

      void IPageActionProcessingEvents.OnPageActionProcessed(PageActionProcessingResult res)
      {
        Res = res;
      }
    }

    /// <summary>
    /// Result of a logo version check. Yes means fetch, and NoFile makes the caller delete every
    /// local logo file of that size.
    /// </summary>
    private enum DownloadNeeded
    {
      Yes,
      No,
      NoFile,
    }

    private enum GroupSynchState
    {
      Unknown,
      NotSynchronized,
      Synchronized,
      NotUploadNeededOnly,
    }

    private enum ServerCardState
    {
      Loaded,
      NotLoaded,
      Deleted,
    }
  }
}
