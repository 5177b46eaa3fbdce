/*
 * Search match modes for filters, numbered from zero upward.
 */
namespace AldeLin.Model
{
	public enum FilterSearchType
	{
		/// <summary>
		/// The explicit 0 makes the rest run 1 to 7, so LessOrEqual is 7.
		/// </summary>
		BeginMatch = 0,
		AnyMatch,
		Equal,
		NotEqual,
		Greater,
		GreaterOrEqual,
		Less,
		LessOrEqual
	}
}
