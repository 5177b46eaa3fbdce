/*
 * Holds a key, an object id and a list of keys for a deleted card record.
 */
using AldeLin.Model.Configuration;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Database;
using System.Collections.Generic;

namespace AldeLin.Model.Configuration
{
    public class DeletedCard
    {
        public string Key { get; set; }
        public string ObjectId { get; set; }
        public IList<string> Keys { get; set; }
    }
}
