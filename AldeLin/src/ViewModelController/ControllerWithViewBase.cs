/*
 * Concrete controller with no behaviour of its own, used to host plain dialog views.
 */
namespace AldeLin.ViewModelController
{
  public class ControllerWithViewBase : ControllerBase
  {
    public ControllerWithViewBase(IViewBase view)
      : base(view)
    {
    }
  }
}
