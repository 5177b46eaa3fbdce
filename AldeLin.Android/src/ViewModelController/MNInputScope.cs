/*
 * Six input scope kinds; NumberFloat is zero and so the default.
 */
namespace AldeLin.ViewModelController
{
    public enum MNInputScope
    {
        NumberFloat,
        NumberInteger,
        Url,
        Email,
        Telephone,
        Text
    }
}
