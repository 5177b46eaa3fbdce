/*
 * Serializable state for open modal dialogs. The base type carries no data and exists so the XML
 * serializer can write and read its filter, lookup-list and sort subtypes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AldeLin.State
{
  /// <summary>
  /// These XmlInclude entries are how XmlSerializer learns each subtype where a ModalDialogState is
  /// declared, so any new subtype has to be listed here too.
  /// </summary>
  [XmlInclude(typeof(FilterDialogState))]
  [XmlInclude(typeof(LookupListDialogState))]
  [XmlInclude(typeof(SortDialogState))]
  public class ModalDialogState
  {
  }

  public class FilterDialogState : ModalDialogState
  {
    [XmlArray("FIS")]
    [XmlArrayItem(ElementName = "F", Type = typeof(FilterItemState))]
    public List<FilterItemState> FilterItems { get; set; }
  }

  public class LookupListDialogState : ModalDialogState
  {
    public ListState ListState { get; set; }
    public string FieldName { get; set; }
    public int RelationNo { get; set; }
  }

  public class SortDialogState : ModalDialogState
  {
  }
}
