/*
 * Bundles a field with its chosen relation, a related field, the relation it started from and the
 * full relation list, and renders them as one debug line. ToString writes a labelled segment
 * ending in || for each property that is set, in the order F, RP, RF, OR, AR. It then lists every
 * entry of AllRelations with single-bar separators. A null or empty list adds nothing.
 */
using System.Collections.Generic;
using System.Text;
using AldeLin.Model.Configuration;

namespace AldeLin.Barcode
{
    public class BarcodeFieldInfo
    {
        public Field Field { get; set; }
        public Relation Relation { get; set; }
        public Field RelatedField { get; set; }
        public Relation OriginalRelation { get; set; }
        public List<Relation> AllRelations { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            if (Field != null)
            {
                sb.AppendFormat("F: {0} || ", Field.Name);
            }
            if (Relation != null)
            {
                sb.AppendFormat("RP: {0}, CF: {1}, DF: {2} || ", Relation.RelatedPage.Name, Relation.RelatedPgCodeField.Name, Relation.RelatedPgDescField.Name);
            }
            if (RelatedField != null)
            {
                sb.AppendFormat("RF: {0} || ", RelatedField.Name);
            }
            if (OriginalRelation != null)
            {
                // Only this segment allows a missing description field, which then prints as
                // empty.
                sb.AppendFormat("OR: {0}, CF: {1}, DF: {2} || ", OriginalRelation.RelatedPage.Name, OriginalRelation.RelatedPgCodeField.Name, OriginalRelation.RelatedPgDescField?.Name);
            }
            if (AllRelations != null && AllRelations.Count > 0)
            {
                sb.Append("AR -> ");
                foreach (var field in AllRelations)
                {
                    sb.AppendFormat("RP: {0}, CF: {1}, DF: {2} | ", field.RelatedPage.Name, field.RelatedPgCodeField.Name, field.RelatedPgDescField.Name);
                }
            }
            return sb.ToString();
        }
    }
}
