/*
 * Holds a page number, key number, sort direction, change state, optional modified time and
 * customer number for a user's key selection. State marks it as unchanged, new or modified.
 */
using AldeLin.Model.Configuration;
using AldeLin.Model.Process;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Utils.Sorter;
using AldeLin.Database;

namespace AldeLin.Model.Configuration
{
    public class UserKeySelection
    {
        public int PageNo { get; set; }
        public int KeyNo { get; set; }
        public bool Ascending { get; set; }
        public State Status { get; set; }
        public long? ModifiedTime { get; set; }
        public string CustomerNo { get; set; }

        public enum State { NotModified, New, Modified };
    }
}
