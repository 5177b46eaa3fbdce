/*
 * Connects a calendar and a time picker to a DateTimePickerControlViewModel. When a binding
 * context arrives, each visible picker is seeded from the model's value, or from the current
 * moment when none is set, and then watched for changes. User edits go back through the model's
 * date and time commands as DateTimeEventArgs. The model's OnDestroy event starts teardown, which
 * detaches the handlers, destroys the calendar and clears the binding context and content.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Card.ModifyControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DateTimePickerControl : ContentView
    {
        public DateTimePickerControl()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Destroy sets BindingContext to null, which re-enters here and stops at this check.
            if (BindingContext == null)
            {
                return;
            }

            var currentDateTime = DateTime.Now;

            // Any other binding context type makes this cast throw InvalidCastException.
            var dateTimePickerControlViewModel = (DateTimePickerControlViewModel)BindingContext;

            ((DateTimePickerControlViewModel)BindingContext).OnDestroy += OnDestroy;

            if (dateTimePickerControlViewModel.IsDateVisible)
            {
                // Only the date part is kept: a stored 5 March 14:30 seeds the calendar with 5
                // March 00:00.
                var dateTime = !dateTimePickerControlViewModel.DateValue.HasValue
                    ? currentDateTime.Date
                    : dateTimePickerControlViewModel.DateValue.Value.Date;

                _Calendar.Init(dateTime);
                _Calendar.DateSelected += OnDateChanged;
            }

            if (dateTimePickerControlViewModel.IsTimeVisible)
            {
                if (!dateTimePickerControlViewModel.TimeValue.HasValue)
                {
                    _TimePicker.Time = currentDateTime.TimeOfDay;
                }
                else
                {
                    _TimePicker.Time = dateTimePickerControlViewModel.TimeValue.Value.TimeOfDay;
                }

                // The handler is attached after Time is set, so the initial value is not sent back
                // to the model as a user change.
                _TimePicker.PropertyChanged += _TimePicker_PropertyChanged;
            }
        }

        private void OnDestroy()
        {
            // The model is unsubscribed here only while a binding context is still set.
            if (BindingContext != null)
            {
                ((DateTimePickerControlViewModel)BindingContext).OnDestroy -= OnDestroy;
            }

            Destroy();
        }

        private void _TimePicker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // PropertyChanged fires for every property, so only Time changes pass on. The
            // TimeSpan's ticks become a DateTime on 1 January of year 1, so 14:30 is sent as
            // 0001-01-01 14:30.
            if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
            {
                ((DateTimePickerControlViewModel)BindingContext).TimeValueChangedCommand.Execute(new DateTimeEventArgs
                {
                    DateOrTime = new DateTime(_TimePicker.Time.Ticks)
                });
            }
        }

        private void OnDateChanged(object sender, DateChangedEventArgs e)
        {
            ((DateTimePickerControlViewModel)BindingContext).DateValueChangedCommand.Execute(new DateTimeEventArgs
            {
                DateOrTime = e.NewDate
            });
        }

        private void OnTimeClicked(object sender, EventArgs e)
        {
            _TimePicker.Focus();
        }

        private void Destroy()
        {
            _Calendar.DateSelected -= OnDateChanged;
            _TimePicker.PropertyChanged -= _TimePicker_PropertyChanged;

            if (_Calendar != null)
            {
                _Calendar.OnDestroy();
            }

            BindingContext = null;
            Content = null;
        }
    }
}
