/*
 * Exposes one read-only Boolean telling callers whether work is in progress.
 */
#region Imports

using System;

#endregion Imports

namespace AldeLin.Utils.BackgroundWorkHelper
{
    public interface IIsInProgress
    {
        Boolean IsInProgress { get; }
    }
}
