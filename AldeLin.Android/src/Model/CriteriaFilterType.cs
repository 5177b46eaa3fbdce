/*
 * Criteria filter source, with Undefined at 0 as the default value.
 */
namespace AldeLin.Model
{
	public enum CriteriaFilterType { Undefined, Field, Filter, Const }
}
