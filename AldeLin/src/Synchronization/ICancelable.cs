/*
 * Lets a running operation be asked to stop through one Cancel call.
 */
namespace AldeLin.Synchronization
{
    public interface ICancelable
    {
        void Cancel();
    }
}
