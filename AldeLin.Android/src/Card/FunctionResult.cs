/*
 * Carries a server function's outcome: the path and name of a returned file, or a plain return
 * value.
 */
using AldeLin.Model.Configuration;
using AldeLin.Synchronization;
using AldeLin.Utils;
using AldeLin.WebService.Caller;

namespace AldeLin.Card
{
    public class FunctionResult
    {
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public string ReturnValue { get; set; }
    }
}
