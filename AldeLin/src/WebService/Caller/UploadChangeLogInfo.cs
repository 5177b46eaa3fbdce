/*
 * Holds the data of one change-log entry: source device and query, its id and creation time, page,
 * card id and key, type and status, modified values, two display lines, error type and message,
 * and parent page, key, id, relation number and field. It also carries an index and a GPS
 * position, and has no behaviour beyond settable properties.
 */
using System;
using System.Collections.Generic;
using AldeLin.Card;
using AldeLin.GPSTracking;
using AldeLin.Offline;

namespace AldeLin.WebService.Caller
{
  public class UploadChangeLogInfo
  {
    public string DeviceId { get; set; }

    public string QueryId { get; set; }

    public int ChangeLogId { get; set; }

    public DateTime CreationTime { get; set; }

    public string PageName { get; set; }

    public OfflineCardId Id { get; set; }

    public string Key { get; set; }

    public CLType Type { get; set; }

    public CLStatus Status { get; set; }

    public IList<ChangeLogModifiedValue> Parameters { get; set; }

    public string FirstLine { get; set; }

    public string SecondLine { get; set; }

    public CLErrorType ErrorType { get; set; }

    public string ErrorMessage { get; set; }

    public string ParentPageName { get; set; }

    public string ParentKey { get; set; }

    public OfflineCardId ParentId { get; set; }

    public int ParentRelationNo { get; set; }

    public string ParentFieldName { get; set; }

    public int Index { get; set; }

    public GPSTrackingPosition GPSPosition { get; set; }

  }
}
