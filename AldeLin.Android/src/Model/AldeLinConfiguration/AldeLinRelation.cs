/*
 * Holds one relation: a page's field, the related page, and that page's code and description
 * fields. RelationNo and SkipForJavaScript are nullable, so an unset value differs from 0 or
 * false.
 */
using System.Diagnostics.Contracts;
using AldeLin.DataBase.Entities;

namespace AldeLin.Model.AldeLinConfiguration
{
    public class AldeLinRelation
    {
        public int? RelationNo { get; set; }
        public string PageName { get; set; }
        public string FieldName { get; set; }
        public string RelatedPageName { get; set; }
        public string RelatedPageCodeField { get; set; }
        public string RelatedPageDescField { get; set; }
        public bool? SkipForJavaScript { get; set; }
    }
}
