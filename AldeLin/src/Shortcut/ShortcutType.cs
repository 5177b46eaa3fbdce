/*
 * Names the shortcut kinds, with values fixed explicitly from zero to four.
 */
using System.Collections.Generic;

namespace AldeLin.Shortcut
{
    public enum ShortcutType
    {
        Global = 0,
        List = 1,
        Card = 2,
        CardField = 3,
        SyncList = 4,
    }
}
