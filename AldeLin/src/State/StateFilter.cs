/*
 * Serializable snapshots of list filter criteria and their values. StateFilter copies a
 * criterion's field name, value and flags. FieldValueState keeps the real value plus the original
 * and processed expressions. ExpressionPartState keeps each part's type and operators and, when
 * present, a nested FieldValueState, so nested expressions are copied recursively. FilterItemState
 * is a compact name, value and search-type triple used by the filter dialog state.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using AldeLin.List.Filter;
using AldeLin.Utils;
using AldeLin.Model;
using AldeLin.Card.FieldValues;

namespace AldeLin.State
{
  public class StateFilter
  {
    public string Filter { get; set; }
    public FieldValueState FieldValue { get; set; }
    public bool IsLastModifiedDate { get; set; }
    public FilterSearchType SearchType { get; set; }
    public ListFilterType Type { get; set; }
    public bool IsOwn { get; set; }
    public bool IsPagePredefined { get; set; }

    public StateFilter()
    {
    }

    public StateFilter(ListFilterCriteria filter)
    {
      // Only the field's name is stored, not the field object itself.
      Filter = filter.Field.Name;
      FieldValue = new FieldValueState(filter.FieldValue);
      IsLastModifiedDate = filter.IsLastModifiedDate;
      SearchType = filter.SearchType;
      Type = filter.Type;
      IsOwn = filter.IsOwn;
      IsPagePredefined = filter.IsPagePredefined;
    }
  }

  public class FieldValueState
  {
    public FieldValueState()
    {
    }

    public FieldValueState(IFieldValue fieldValue)
    {
      // GetReal supplies the value that is stored as a string.
      Value = fieldValue.GetReal();

      // A missing expression stays null rather than becoming an empty list, which keeps the two
      // cases distinct after a round trip.
      if (fieldValue.ExpressionOriginal != null)
      {
        ExpressionOriginal = new List<ExpressionPartState>();
        foreach (IExpressionPart part in fieldValue.ExpressionOriginal)
        {
          ExpressionOriginal.Add(new ExpressionPartState(part));
        }
      }

      if (fieldValue.ExpressionProcessed != null)
      {
        ExpressionProcessed = new List<ExpressionPartState>();
        foreach (IExpressionPart part in fieldValue.ExpressionProcessed)
        {
          ExpressionProcessed.Add(new ExpressionPartState(part));
        }
      }
    }

    public string Value { get; set; }
    public List<ExpressionPartState> ExpressionOriginal { get; set; }
    public List<ExpressionPartState> ExpressionProcessed { get; set; }
  }

  public class ExpressionPartState
  {
    public ExpressionPartState()
    {
    }

    public ExpressionPartState(IExpressionPart expressionPart)
    {
      Type = expressionPart.Type;
      OperatorType = expressionPart.OperatorType;
      OriginalOperator = expressionPart.OriginalOperator;

      // Parts without a field value leave FieldValue null. Parts with one recurse back into
      // FieldValueState, which may again contain expression parts.
      if (expressionPart.FieldValue != null)
      {
        FieldValue = new FieldValueState(expressionPart.FieldValue);
      }
    }

    public ExpressionPartType Type { get; set; }
    public OperatorType OperatorType { get; set; }
    public string OriginalOperator { get; set; }
    public FieldValueState FieldValue { get; set; }
  }

  public class FilterItemState
  {
    /// <summary>
    /// One-letter element names keep the saved XML short. Renaming them would stop files written
    /// with the current names from loading.
    /// </summary>
    [XmlElement(ElementName = "N")]
    public string FieldName { get; set; }
    [XmlElement(ElementName = "V")]
    public string Value { get; set; }
    [XmlElement(ElementName = "S")]
    public string SearchType { get; set; }
  }
}
