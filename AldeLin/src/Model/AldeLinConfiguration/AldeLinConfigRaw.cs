/*
 * JSON contracts read with Newtonsoft.Json: a generic OData response wrapper that holds a list of
 * items, and a relation record that links a page field to another page's code and description
 * fields.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace AldeLin.Model.AldeLinConfiguration
{
    public class AldeLinConfigItemOData<T>
    {
        [JsonProperty("@odata.context")]
        public string ODataContext { get; set; }

        [JsonProperty("value")]
        public IList<T> Values { get; set; }
    }

    public class AldeLinRelation
    {
        /// <summary>
        /// Nullable, like SkipForJavaScript, so a value missing from the JSON stays null instead of
        /// becoming 0 or false.
        /// </summary>
        [JsonProperty("Relation_No")]
        public int? RelationNo { get; set; }

        public string PageName { get; set; }
        public string FieldName { get; set; }
        public string RelatedPageName { get; set; }

        [JsonProperty("RelatedPgCodeFldName")]
        public string RelatedPageCodeField { get; set; }

        [JsonProperty("RelatedPgDescFldName")]
        public string RelatedPageDescField { get; set; }

        [JsonProperty("Skip_for_JavaScript")]
        public bool? SkipForJavaScript { get; set; }

        /// <summary>
        /// Kept as one raw string.
        /// </summary>
        [JsonProperty("Parent_Actions")]
        public string ParentActionFieldNames { get; set; }
    }
}
