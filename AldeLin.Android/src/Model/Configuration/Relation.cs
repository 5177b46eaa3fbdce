/*
 * Describes a configured relation to another page and classifies it by which optional references
 * are set. A lookup needs the related page plus both code and description fields, while a flow
 * field has the page and neither field, so one relation is never both. Flow fields are split by
 * the related page's type into card, report or list. Operations can be filtered by one or several
 * types, and ToString writes the number, page name and category on separate lines.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AldeLin.Model.Configuration {
    public class Relation
    {
        public int No { get; set; }
        public Page RelatedPage { get; set; } //Optional
        public Field RelatedPgCodeField { get; set; } //Optional
        public Field RelatedPgDescField { get; set; } //Optional
        public bool SkipForJavaScript { get; set; }
        public List<Filter> Filters { get; set; } //Optional
        public List<Condition> Conditions { get; set; } //Optional
        public List<Operation> Operations { get; set; } //Optional
        public bool Disabled { get; set; }

        public bool IsLookup
        {
            get
            {
                return RelatedPage != null
                        && RelatedPgCodeField != null
                        && RelatedPgDescField != null;
            }
        }

        public bool IsLookupWithDifferentVisible
        {
            get
            {
                // Compares the two Field references with ==, so a lookup whose code field is also
                // its description field is false here.
                return IsLookup
                        && RelatedPgCodeField != RelatedPgDescField;
            }
        }

        public bool IsLookupCard
        {
            get
            {
                // IsLookup is evaluated first and short-circuits, which guarantees RelatedPage is
                // non-null before its own RelatedPage is read.
                return IsLookup
                        && RelatedPage.RelatedPage != null;
            }
        }

        public bool IsFlowField
        {
            get
            {
                return RelatedPage != null
                        && RelatedPgCodeField == null
                        && RelatedPgDescField == null;
            }
        }

        public bool IsFlowFieldList
        {
            get
            {
                // Any page type other than Card, OfflineCard or Report is treated as a list,
                // including any PageType value added later.
                return IsFlowField
                    && RelatedPage.Type != PageType.Card
                    && RelatedPage.Type != PageType.OfflineCard
                    && RelatedPage.Type != PageType.Report;
            }
        }

        public bool IsFlowFieldCard
        {
            get
            {
                // OfflineCard pages count as cards just like Card pages.
                return IsFlowField
                    && (RelatedPage.Type == PageType.Card
                        || RelatedPage.Type == PageType.OfflineCard);
            }
        }

        public bool IsFlowFieldReport
        {
            get
            {
                return IsFlowField
                    && RelatedPage.Type == PageType.Report;
            }
        }

        public IList<Operation> GetOperationsByType(OperationType type)
        {
            // A null Operations list gives a new empty list, so callers can iterate the result
            // without a null check.
            if (Operations == null) return new List<Operation>();

            return Operations
                .Where(op => op.Type == type)
                .ToList();
        }

        public IList<Operation> GetOperationsByTypes(List<OperationType> types)
        {
            if (Operations == null) return new List<Operation>();

            List<Operation> operations = new List<Operation>();
            // Results follow the order of types, and a type listed twice adds its operations
            // twice; a null types list throws once Operations is non-null.
            foreach (OperationType type in types)
            {
                operations.AddRange(Operations.Where(op => op.Type == type));
            }
            return operations;
        }

        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            str.AppendFormat(" {0}:", No); str.AppendLine();
            if (RelatedPage != null)
            {
                str.AppendFormat(" Rel={0},", RelatedPage.Name); str.AppendLine();
            }
            // The card check comes before the plain lookup check, so a lookup card is labelled
            // only IsLookupCard and not also IsLookup.
            if (IsLookupCard)
            {
                str.AppendFormat(" IsLookupCard,"); str.AppendLine();
            }
            else if (IsLookup)
            {
                str.AppendFormat(" IsLookup,"); str.AppendLine();
            }
            // A flow field's page type puts it in exactly one of card, list or report, so at most
            // one flow label is written.
            if (IsFlowFieldCard)
            {
                str.AppendFormat(" IsFlowFieldCard,"); str.AppendLine();
            }
            else if (IsFlowFieldList)
            {
                str.AppendFormat(" IsFlowFieldList,"); str.AppendLine();

            }
            else if(IsFlowFieldReport)
            {
                str.AppendFormat(" IsFlowFieldReport,"); str.AppendLine();
            }
            else if (IsFlowField)
            {
                str.AppendFormat(" IsFlowField,"); str.AppendLine();
            }
            return str.ToString();
        }
    }
}
