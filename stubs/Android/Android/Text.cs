// Stand-in for Android.Text (part of Mono.Android): input filters, spans, input types and the text-change events.
using System;
using Android.Runtime;

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    public interface IEditable : Java.Lang.ICharSequence
    {
    }

    public interface IInputFilter : IJavaObject
    {
        Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
    }

    [Flags]
    public enum InputTypes { Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, ClassDatetime = 4, NumberFlagDecimal = 8192, NumberFlagSigned = 4096, TextVariationPassword = 128, TextFlagMultiLine = 131072, TextFlagNoSuggestions = 524288, TextVariationEmailAddress = 32, TextVariationUri = 16, TextFlagCapSentences = 16384 }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text, int start, int before, int after) { Text = new Java.Lang.String(text); Start = start; BeforeCount = before; AfterCount = after; }
        public Java.Lang.String Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(string editable) { Editable = new Java.Lang.String(editable); }
        public Java.Lang.String Editable { get; }
    }

    public static class TextUtils
    {
        public enum TruncateAt { Start, Middle, End, Marquee }
        public static bool IsEmpty(string str) => string.IsNullOrEmpty(str);
    }

    public static class Html
    {
        /// <summary>
        /// Tags are only stripped by a regular expression and entities decoded, with no spans and
        /// the flags ignored, so "a&lt;br&gt;b" gives "ab" where Android puts a line break between
        /// them.
        /// </summary>
        public static ISpanned FromHtml(string source, FromHtmlOptions flags) => new Spanned(System.Text.RegularExpressions.Regex.Replace(source ?? "", "<[^>]*>", ""));
        public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy);

        sealed class Spanned : Java.Lang.Object, ISpanned
        {
            readonly string text;
            public Spanned(string text) { this.text = System.Net.WebUtility.HtmlDecode(text); }
            public int Length() => text.Length;
            public char CharAt(int index) => text[index];
            public override string ToString() => text;
            public System.Collections.Generic.IEnumerator<char> GetEnumerator() => text.GetEnumerator();
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => text.GetEnumerator();
        }
    }

    public enum FromHtmlOptions { ModeLegacy = 0, ModeCompact = 63 }
}

namespace Android.Text.Method
{
    public interface IMovementMethod : IJavaObject
    {
    }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static IMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}
