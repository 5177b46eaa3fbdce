using System.Collections.Generic;

namespace AldeLin.WebService.Parser
{
    public class SchemaItems<T>
    {
        #region public members

        /// <summary>
        /// Pairs the parsed items with an opaque SaveInfo object; both are fixed at construction.
        /// </summary>
        public SchemaItems(IList<T> items, object saveInfo)
        {
            Items = items;
            SaveInfo = saveInfo;
        }

        public IList<T> Items { get; private set; }
        public object SaveInfo { get; private set; }

        #endregion
    }
}
