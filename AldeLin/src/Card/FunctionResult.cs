/*
 * Holds a file path, a file name and a return value as plain settable properties.
 */
namespace AldeLin.Card
{
	public class FunctionResult
	{
		public string FilePath { get; set; }
		public string FileName { get; set; }
		public string ReturnValue { get; set; }
	}
}
