/*
 * An entry that links to a following entry, so calling OnNext moves focus one field along a chain.
 */
using Xamarin.Forms;

namespace AldeLin.Controls
{
    public class EntryExt : Entry
    {
        public static readonly BindableProperty NextViewProperty = BindableProperty.Create(propertyName: nameof(NextView), returnType: typeof(EntryExt), declaringType: typeof(EntryExt), defaultValue: null);

        public EntryExt NextView
        {
            get => (EntryExt)GetValue(NextViewProperty);
            set => SetValue(NextViewProperty, value);
        }

        public void OnNext()
        {
            if (NextView != null)
            {
                NextView.Focus();
                // The cursor lands after any existing text, such as 5 for "hello", or at 0 when
                // Text is null.
                NextView.CursorPosition = NextView.Text?.Length ?? 0;
            }
        }
    }
}
