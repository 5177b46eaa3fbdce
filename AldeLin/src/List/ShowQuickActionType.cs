/*
 * Lists three ways a quick action can be shown: icon or place, place only, or hidden.
 */
using AldeLin.Utils;
using System.Collections.Generic;

namespace AldeLin.List
{
    public enum ShowQuickActionType
    {
        ShowIconOrPlace,
        ShowPlace,
        Hide
    }
}
