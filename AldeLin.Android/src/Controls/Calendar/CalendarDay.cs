/*
 * Holds one calendar cell's date, display text and colours; the text colour starts black unless a
 * caller sets another.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace AldeLin.Controls.Calendar
{
    public class CalendarDay
    {
        public DateTime Date { get; set; }
        public string Value { get; set; }
        public Color Color { get; set; }
        public Color TextColor { get; set; }

        public CalendarDay()
        {
            TextColor = Color.Black;
        }
    }
}
