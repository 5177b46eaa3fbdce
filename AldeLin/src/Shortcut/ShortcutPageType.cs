/*
 * Lists the page kinds that shortcuts are grouped under, numbered from zero.
 */
using System.Collections.Generic;

namespace AldeLin.Shortcut
{
    public enum ShortcutPageType
    {
        Global = 0,
        List = 1,
        Card = 2,
        SynchronizationList = 3,
    }
}
