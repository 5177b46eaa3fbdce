/*
 * Code-behind that forwards delete clicks and list item taps to the StringListEditorViewModel
 * bound to the view, casting each event's item to its item view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Utils.StringListEditor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StringListEditorView : ContentView
    {
        public StringListEditorView()
        {
            InitializeComponent();
        }

        private void OnDeleteItemClicked(object arg1, object arg2)
        {
            // Delete is ignored while no binding context is set.
            if (BindingContext != null)
                ((StringListEditorViewModel)BindingContext).OnItemDeletedCommand((StringListEditorViewModel.StringListEditorItemViewModel)arg1);
        }

        private void OnItemSelected(object sender, ItemTappedEventArgs e)
        {
            // The view model comes from the tapped ListView's own binding context, and this
            // handler has no null check.
            StringListEditorViewModel vm = (StringListEditorViewModel)((ListView)sender).BindingContext;
            vm.OnItemSelectedCommand((StringListEditorViewModel.StringListEditorItemViewModel)e.Item);
        }
    }
}
