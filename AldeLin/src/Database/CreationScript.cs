/*
 * Holds a script string and, only when the second constructor is used, the index of a table it
 * refers to; otherwise that index stays null.
 */
namespace AldeLin.Database
{
    public class CreationScript
    {
        public CreationScript(string script)
        {
            Script = script;
        }

        public CreationScript(string script, int referencedTableIndex) : this(script)
        {
            ReferencedTableIndex = referencedTableIndex;
        }

        public string Script { get; private set; }
        public int? ReferencedTableIndex { get; private set; }
    }
}
