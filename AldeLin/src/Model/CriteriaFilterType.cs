/*
 * Undefined at 0 shifts Field, Filter and Const one above their values in FilterType.
 */
namespace AldeLin.Model
{
    public enum CriteriaFilterType
    {
        Undefined, 
        Field, 
        Filter, 
        Const
    }
}
