/*
 * Text matches plus comparisons; BeginMatch is 0 and the default.
 */
namespace AldeLin.Model
{
    public enum FilterSearchType
    {
        BeginMatch,
        AnyMatch,
        Equal,
        NotEqual,
        Greater,
        GreaterOrEqual,
        Less,
        LessOrEqual
    }
}
