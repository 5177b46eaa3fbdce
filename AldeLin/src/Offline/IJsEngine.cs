/*
 * Runs script text and calls a named global function, returning a string.
 */
using AldeLin.Card;

namespace AldeLin.Offline
{
    public interface IJSEngine
    {
        void Execute(string script);
        string CallGlobalFunction(string functionName);
    }
}
