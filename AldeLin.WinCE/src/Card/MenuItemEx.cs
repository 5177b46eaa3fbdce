/*
 * Extends the Windows Forms menu item with an identifier, a rectangle and a callback that takes a
 * string.
 */
using AldeLin.ViewModelController;
using System;
using System.Windows.Forms;

namespace AldeLin.Card
{
    public class MenuItemEx : MenuItem
    {
        public object Id { get; set; }
        public MNRect Rect { get; set; }
        public Action<string> MenuSelectedCallback { get; set; }
    }
}
