/*
 * Describes how a field relates to another page and sorts the relation into kinds by which fields
 * are set. It is a lookup when the page and both the code and description fields are set. It is a
 * flow field when the page is set but neither field is. The flow-field kind is then split by the
 * related page's type into card, report or list. ToString prints the number, the page name and the
 * kind.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;

namespace AldeLin.Model.Configuration
{
    public class Relation
    {
        public int No { get; set; }
        public Page RelatedPage { get; set; }
        public Field RelatedPgCodeField { get; set; }
        public Field RelatedPgDescField { get; set; }
        public bool SkipForJavaScript { get; set; }
        public List<Filter> Filters { get; set; }
        public List<Condition> Conditions { get; set; }
        public List<Operation> Operations { get; set; }
        public bool Disabled { get; set; }
        public List<Field> ParentActionFields { get; set; }
        public List<AdditonalCodeField> RelatedPgAdditionalCodeFields { get; set; }
        public List<Field> RelatedPgCodeFields { get; set; }

        public bool IsLookup
        {
            get
            {
                // Lookup and flow field cannot both be true. A relation with only one of the two
                // fields set is neither.
                return RelatedPage != null && RelatedPgCodeField != null && RelatedPgDescField != null;
            }
        }

        public bool IsLookupWithDifferentVisible
        {
            // Compares references, so it is true when the code and description are separate Field
            // objects.
            get { return IsLookup && (RelatedPgCodeField != RelatedPgDescField); }
        }

        public bool IsLookupCard
        {
            // A lookup whose related page itself points to a further page.
            get { return IsLookup && RelatedPage.RelatedPage != null; }
        }

        public bool IsFlowField
        {
            get { return RelatedPage != null && RelatedPgCodeField == null && RelatedPgDescField == null; }
        }

        public bool IsFlowFieldList
        {
            get
            {
                // Any page type other than Card, OfflineCard or Report counts as a list.
                return IsFlowField && RelatedPage.Type != PageType.Card && RelatedPage.Type != PageType.OfflineCard && RelatedPage.Type != PageType.Report;
            }
        }

        public bool IsFlowFieldCard
        {
            get
            {
                return IsFlowField && (RelatedPage.Type == PageType.Card || RelatedPage.Type == PageType.OfflineCard);
            }
        }

        public bool IsFlowFieldReport
        {
            get
            {
                return IsFlowField && RelatedPage.Type == PageType.Report;
            }
        }

        /// <summary>
        /// A null Operations gives a new empty list instead of null.
        /// </summary>
        public IList<Operation> GetOperationsByType(OperationType type)
        {
            if (Operations == null)
            {
                return new List<Operation>();
            }

            return Operations.Where(op => op.Type == type).ToList();
        }

        /// <summary>
        /// Results are grouped in the order of types, not the order of Operations. A type listed
        /// twice adds its operations twice.
        /// </summary>
        public IList<Operation> GetOperationsByTypes(List<OperationType> types)
        {
            if (Operations == null)
            {
                return new List<Operation>();
            }

            List<Operation> result = new List<Operation>();
            foreach (OperationType type in types)
            {
                result.AddRange(Operations.Where(op => op.Type == type));
            }
            return result;
        }

        /// <summary>
        /// Example output for relation 3 to page "Item" as a lookup: " 3:", " Rel=Item,", "
        /// IsLookup," on separate lines.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat(" {0}:", No);
            builder.AppendLine();
            if (RelatedPage != null)
            {
                builder.AppendFormat(" Rel={0},", RelatedPage.Name);
                builder.AppendLine();
            }

            // IsLookupCard implies IsLookup, so it is checked first to print only the more
            // specific label.
            if (IsLookupCard)
            {
                builder.AppendFormat(" IsLookupCard,");
                builder.AppendLine();
            }
            else if (IsLookup)
            {
                builder.AppendFormat(" IsLookup,");
                builder.AppendLine();
            }

            if (IsFlowFieldCard)
            {
                builder.AppendFormat(" IsFlowFieldCard,");
                builder.AppendLine();
            }
            else if (IsFlowFieldList)
            {
                builder.AppendFormat(" IsFlowFieldList,");
                builder.AppendLine();
            }
            else if (IsFlowFieldReport)
            {
                builder.AppendFormat(" IsFlowFieldReport,");
                builder.AppendLine();
            }
            else if (IsFlowField)
            {
                builder.AppendFormat(" IsFlowField,");
                builder.AppendLine();
            }

            return builder.ToString();
        }
    }
}
