/*
 * Script engine contract that runs a script or calls a named global function.
 */
using AldeLin.MainDB;
using AldeLin.Card;
using AldeLin.Utils;
using Newtonsoft.Json;

namespace AldeLin.Offline
{
	public interface IJSEngine
	{
		void Execute(string script);
		string CallGlobalFunction(string functionName);
	}
}
