/*
 * Holds the state behind a scrolling text control: the shown text, its alignment, whether it
 * scrolls and its color, and raises property-change notifications for binding. The Text and
 * IsScrolling setters also call plain delegate fields, so a view can react to them directly.
 * Destroy stops scrolling, detaches those delegates and fires Destroyed once.
 */
using System;
using Xamarin.Forms;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using AldeLin.ViewModelController;
using AldeLin.Style;
using AldeLin.Controls.ScrollText;

namespace AldeLin.Controls.ScrollText
{
    public class ScrollTextViewModel : ViewModelBase
    {
        /// <summary>
        /// Character count above which Text is shortened; the cut may extend up to 20% past it so
        /// that it ends at a blank.
        /// </summary>
        private static int MAX_SCROLLABLE_LENGHT = 200;

        private string _Text;
        public string Text
        {
            get { return _Text;}
            set
            {
                if (_Text == value) return;
                _Text = value;
                // Truncation example: a 250-character value whose first blank at or after index
                // 200 sits at index 215 keeps 215 characters plus "...". With no such blank, or
                // one past index 240, it keeps exactly 200 characters.
                if (_Text != null && _Text.Length > MAX_SCROLLABLE_LENGHT)
                {
                    int nextBlank = _Text.IndexOf(' ', MAX_SCROLLABLE_LENGHT);
                    if (nextBlank < 0 || nextBlank > MAX_SCROLLABLE_LENGHT * 1.2)
                        nextBlank = MAX_SCROLLABLE_LENGHT;
                    _Text = _Text.Substring(0, nextBlank) + "...";
                }
                RaisePropertyChanged("Text");
                if (TextChanged != null)
                    TextChanged();
            }
        }

        private bool _IsTextCenter;
        public bool IsTextCenter
        {
            get => _IsTextCenter;
            set
            {
                if (_IsTextCenter == value) return;
                _IsTextCenter = value;
                RaisePropertyChanged("IsTextCenter");
            }
        }

        private bool _IsScrolling;
        public bool IsScrolling
        {
            get => _IsScrolling;
            set
            {
                if (_IsScrolling == value) return;
                _IsScrolling = value;
                RaisePropertyChanged("IsScrolling");
                if (ScrollingChanged != null)
                    ScrollingChanged(value);
            }
        }

        public Action<bool> ScrollingChanged = null;
        public Action TextChanged = null;
        public Action Destroyed = null;

        public bool IsResizeInProgress { get; set; } = false;

        private MNColor _TextColor;
        public MNColor TextColor
        {
            get => _TextColor;
            set
            {
                _TextColor = value;
                RaisePropertyChanged("TextColor");
            }
        }

        public FontStyle FontStyle { get; set; } = null;

        public ScrollTextViewModel(FontStyle fontStyle)
        {
            // Set before any delegate is assigned, so no ScrollingChanged callback runs here.
            IsScrolling = true;
            IsTextCenter = true;

            FontStyle = fontStyle;
            if (FontStyle != null)
                this.TextColor = fontStyle.TextColor;
        }

        public void Destroy()
        {
            // Runs before the delegates are cleared, so a ScrollingChanged listener still receives
            // false.
            IsScrolling = false;
            TextChanged = null;
            ScrollingChanged = null;
            if (Destroyed != null)
            {
                Destroyed();
                // Cleared after invoking, so a second Destroy call does not fire it again.
                Destroyed = null;
            }
        }
    }

}
