using System.Collections.Generic;

namespace AldeLin.WebService.Parser
{
    public class SchemaItems<T>
    {
        #region public members

        /// <summary>
        /// Pairs the parsed items with the SaveInfo that writes them to a file; both are fixed at
        /// construction.
        /// </summary>
        public SchemaItems(IList<T> items, ISchemaItemSave saveInfo)
        {
            Items = items;
            SaveInfo = saveInfo;
        }

        public IList<T> Items { get; private set; }
        public ISchemaItemSave SaveInfo { get; private set; }

        #endregion
    }
}
