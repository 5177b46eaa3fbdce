/*
 * Wraps one Jint engine per instance, so scripts and global function calls share the same global
 * state.
 */
using Jint;

namespace AldeLin.Offline
{
    public class JIntEngineWrapper : IJSEngine
    {
        private Engine _Engine;

        public JIntEngineWrapper()
        {
            _Engine = new Engine();
        }
        public void Execute(string script)
        {
            _Engine.Execute(script);
        }

        public string CallGlobalFunction(string functionName)
        {
            // Calls the function with no arguments and returns the completion value converted to a
            // string.
            return _Engine.Execute($"{functionName}();").GetCompletionValue().ToString();
        }
    }
}
