/*
 * Constructor input for PageInfo, carrying a fixed index and a modification type that defaults to
 * NotModified.
 */
using System;

namespace AldeLin.ListAndCard.ActionProcessing
{
  public class PageInfoConstructorParam
  {    
    public PageModificationType ModificationType { get; set; }

    public int Index { get; private set; }

    public PageInfoConstructorParam(int index)
    {
      Index = index;
      ModificationType = PageModificationType.NotModified;
    }
  }
}
