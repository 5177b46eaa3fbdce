/*
 * Holds a settable Instance of T alongside Lock and Release calls.
 */
namespace AldeLin.Utils
{
    public interface ISingletonInstance<T>
    {
        T Instance { get; set; }

        void Lock();

        void Release();
    }
}
