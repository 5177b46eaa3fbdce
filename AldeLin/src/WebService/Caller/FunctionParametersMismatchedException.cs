/*
 * Exception that carries a list of filter names and a list of parameter names, both stored as
 * given, so a handler can see which names failed to line up.
 */
using System;
using System.Collections.Generic;

namespace AldeLin.WebService.Caller
{
    public class FunctionParametersMismatchedException : Exception
    {
        public IList<string> FilterNames { get; private set; }

        public IList<string> ParameterNames { get; private set; }

        public FunctionParametersMismatchedException(IList<string> filterNames, IList<string> parameterNames) : base()
        {
            FilterNames = filterNames;
            ParameterNames = parameterNames; 
        }
    }
}
