/*
 * A page that can be torn down through one Destroy call.
 */
namespace AldeLin.ViewModelController
{
    public interface IDestroyablePage
    {
        void Destroy();
    }
}
