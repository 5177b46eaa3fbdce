/*
 * Base for editor screens; IsEditor always returns true, marking them through IEditorContoller.
 */
using AldeLin.Card;
using AldeLin.Model;
using AldeLin.Utils;

namespace AldeLin.ViewModelController
{
  public class EditorControllerBase : ControllerBase, IEditorContoller
  {
    
    public EditorControllerBase(IViewBase view)
      : base(view)
    {
    }

    public bool IsEditor{get{return true;}}
  }
}
