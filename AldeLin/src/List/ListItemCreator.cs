/*
 * Creates an RFIDListItem for RFID pages and a plain ListItem otherwise, passing the page's text
 * formats; the plain item is built with text rendering switched on.
 */
using System.Collections.Generic;
using AldeLin.Card;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Model.Configuration;
using AldeLin.RFID;
using Page = AldeLin.Model.Configuration.Page;

namespace AldeLin.List
{
  public class ListItemCreator
  {
    public static ListItem Create(Page page, int index, string key, IList<ListItemField> values, List<ListItemFieldVisibility> valueVisibilities, 
      OfflineCardId offlineCardId, int? fieldControlFieldIndex, RFIDFieldIndices rfidFieldIndices)
    {
      if (page.IsRFIDPage)
      {
        return new RFIDListItem(index, key, values, page.TextFormats, valueVisibilities, offlineCardId, fieldControlFieldIndex, rfidFieldIndices);
      }
      return new ListItem(index, key, values, page.TextFormats, valueVisibilities, offlineCardId, fieldControlFieldIndex, true);
    }
  }
}
