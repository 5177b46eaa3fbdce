using AldeLin.Model.Configuration;

namespace AldeLin.List
{
  /// <summary>
  /// Adds download options; image caching is on by default.
  /// </summary>
  public class ListDownloadParam : ListLoadParam
  {
    public ListDownloadParam(Page page) : base(page)
    {
      IsCacheableImagesDownloadingNeeded = true;
    }
    public bool ForceDownload { get; set; }
    /// <summary>
    /// Indicates whether the client is connected to online, but should not be connected to online database since it is marked to be offline
    /// </summary>
    public bool IsConnectedOffline { get; set; }
    public bool IsCacheableImagesDownloadingNeeded { get; set; }
  }
}
