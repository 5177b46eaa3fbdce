/*
 * Tracks one page's place and change state within a page action. ModificationType moves between
 * NotModified, Modified, Added and Closed through the setters, while OriginalModificationType
 * keeps the value given at construction. Clone copies index, state and selection flags and links
 * the copy to its source through OriginalPageInfo. PageInfosManager uses DecrementIndex when a
 * page before this one is removed.
 */
using System;

namespace AldeLin.ListAndCard.ActionProcessing
{
  public class PageInfo
  {
    #region Properties

    public int Index { get; private set; }

    public PageModificationType ModificationType { get; private set; }

    public PageModificationType OriginalModificationType { get; private set; }

    public bool IsSelected { get; set; }

    public bool IsFirstVisible { get; set; }

    public bool IsVisible { get; protected set; }

    public PageInfo OriginalPageInfo { get; private set; }

    /// <summary>
    /// Set only by SetModificationTypeToModified and never cleared, so it stays true after later
    /// moves to Closed or NotModified.
    /// </summary>
    public bool IsModified { get; private set; }

    #endregion

    #region Construction

    public PageInfo(PageInfoConstructorParam p)
    {
      Index = p.Index;
      ModificationType = p.ModificationType;
      OriginalModificationType = ModificationType;
      IsVisible = true;
    }

    #endregion

    #region Public functions

    public void SetModificationTypeToClosed()
    {
      ModificationType = PageModificationType.Closed;
    }

    public void SetModificationTypeToModified()
    {
      // An Added page stays Added, so marking it Modified changes neither its state nor
      // IsModified.
      if (ModificationType == PageModificationType.Added)
      {
        return;
      }

      ModificationType = PageModificationType.Modified;
      IsModified = true;
    }

    public void SetModificationTypeToNotModified()
    {
      ModificationType = PageModificationType.NotModified;
    }

    public void DecrementIndex()
    {
      --Index;
    }

    #endregion

    #region Clone

    /// <summary>
    /// The clone's OriginalModificationType becomes this page's current type, IsVisible starts true
    /// and IsModified starts false, whatever their values on the source.
    /// </summary>
    public virtual PageInfo Clone()
    {
      PageInfo clone = new PageInfo(new PageInfoConstructorParam(Index)
      {
        ModificationType = ModificationType
      });

      CloneParams(clone);
      clone.OriginalPageInfo = this;

      return clone;
    }

    protected void CloneParams(PageInfo clone)
    {
      clone.IsSelected = IsSelected;
      clone.IsFirstVisible = IsFirstVisible;

      clone.OriginalPageInfo = this;
    }

    #endregion

    #region ToString

    public override string ToString()
    {
      return String.Format("Index: {0}, status = {1}", Index, ModificationType);
    }

    #endregion
  }
}
