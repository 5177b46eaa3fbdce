/*
 * Holds a key number and an ascending flag per page and customer, with a State marking the record
 * as unchanged, new or modified.
 */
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

        public enum State
        {
            NotModified = 0,
            New = 1,
            Modified = 2
        };
    }
}
