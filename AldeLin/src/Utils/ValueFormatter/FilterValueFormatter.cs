/*
 * Declares an empty class with no members or behavior.
 */
using AldeLin.Card.FieldValues;
using AldeLin.Model.Configuration;
using Newtonsoft.Json;

namespace AldeLin.Utils.ValueFormatter
{
    public class FilterValueFormatter
    {
    }
}
