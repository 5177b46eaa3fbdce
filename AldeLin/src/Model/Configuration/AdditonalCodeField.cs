/*
 * Pairs a source field with a destination field and holds no logic.
 */
namespace AldeLin.Model.Configuration
{
    public class AdditonalCodeField
    {
        public Field DestionationField { get; set; }
        public Field SourceField { get; set; }
    }
}
