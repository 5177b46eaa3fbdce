/*
 * Describes one page action: its type, which serializes to JSON through an enum converter, the
 * page it targets, and an optional parameter object derived from the empty base class.
 */
using System;
using Newtonsoft.Json;

namespace AldeLin.ListAndCard.ActionProcessing
{
  public class PageActionTypeInfo
  {
    [JsonConverter(typeof(JsonEnumConverter<PageActionType>))]
    public PageActionType Type { get; set; }

    public PageInfo PageInfo { get; set; }
    public PageActionTypeInfoParamBase Parameter { get; set; }
  }

  public class PageActionTypeInfoParamBase
  {
  }
}
