/*
 * Shows text through four overloads combining an optional integer interval and sound flag, plus
 * ShowWithForce.
 */
#region Imports

using System;

#endregion Imports

namespace AldeLin.Utils
{
    public interface IToastHelper
    {
        void Show(String text, int interval);
        void Show(String text);
        void Show(String text, Boolean withSound);
        void Show(String text, int interval, Boolean withSound);
        void ShowWithForce(String text);
    }
}
