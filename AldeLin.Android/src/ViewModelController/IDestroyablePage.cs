/*
 * Gives a page one parameterless Destroy method for callers to invoke.
 */
namespace AldeLin.ViewModelController
{
    public interface IDestroyablePage
    {
        void Destroy();
    }
}
