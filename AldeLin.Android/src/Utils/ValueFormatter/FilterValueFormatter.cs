/*
 * Declares a formatter class that has no members.
 */
using AldeLin.Controls;

namespace AldeLin.Utils.ValueFormatter
{
    public class FilterValueFormatter
    {
    }
}
