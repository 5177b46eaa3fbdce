/*
 * Exposes one settable Instance of type T for an implementer to hold.
 */
namespace AldeLin.Utils
{
    public interface ISingletonInstance<T>
    {
        T Instance
        {
            get;
            set;
        }
    }
}
