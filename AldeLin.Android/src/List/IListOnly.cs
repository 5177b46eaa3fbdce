/*
 * Declares a single Destroy method for list objects to implement.
 */
using System.Collections.Generic;

namespace AldeLin.List
{
    public interface IListOnly
    {
        void Destroy();
    }
}
