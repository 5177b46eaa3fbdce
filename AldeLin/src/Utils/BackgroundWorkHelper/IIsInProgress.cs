/*
 * Exposes one read-only flag telling whether work is in progress.
 */
namespace AldeLin.Utils.BackgroundWorkHelper
{
    public interface IIsInProgress
    {
        bool IsInProgress { get; }
    }
}
