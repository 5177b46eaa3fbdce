/*
 * Hosts a seven-column calendar whose cell width follows the grid's width, backed by a
 * CalendarViewModel that Init creates with a starting date. Day taps go to the view model's
 * DaySelectedCommand, and the view model's DateSelected event is raised again from this control.
 * OnDestroy removes the handlers added by the constructor and Init, then tears down the view model
 * and items control.
 */
using System;
using AldeLin.Controls;
using AldeLin.Controls.Calendar;
using AldeLin.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarControl
    {
        int _ItemWidth;

        public event EventHandler<DateChangedEventArgs> DateSelected;

        public int ItemWidth
        {
            get => _ItemWidth;
            set
            {
                _ItemWidth = value;
                OnPropertyChanged();
            }
        }

        public CalendarControl()
        {
            InitializeComponent();
            SizeChanged += OnSizeChanged;
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            try
            {
                // Splits the grid width over seven columns, less 4 per cell; a 300-wide grid gives
                // (int)42.857 - 4 = 38.
                ItemWidth = (int)(_Grid.Width / 7) - 4;

            } catch (Exception exc)  {
                exc.ToString();
            }
        }

        private void OnDateTapped(object sender, EventArgs e)
        {
            var viewModel = (CalendarViewModel)BindingContext;
            // The tapped cell's Parameter is passed unchanged as the command argument.
            viewModel.DaySelectedCommand.Execute(((TappedEventArgs)e).Parameter);
        }

        private void OnCalendarTapped(object sender, EventArgs e)
        {
            _Calendar.Focus();
        }

        internal void Init(DateTime date)
        {
            var viewModel = new CalendarViewModel
            {
                SelectedDate = date
            };
            // OnDestroy removes this handler again before destroying the view model.
            viewModel.DateSelected += OnDateSelected;

            BindingContext = viewModel;
        }

        private void OnDateSelected(object sender, DateChangedEventArgs e)
        {
            DateSelected?.Invoke(this, e); //Send event forward
        }

        internal void OnDestroy()
        {
            SizeChanged -= OnSizeChanged;
            if (BindingContext != null && BindingContext is CalendarViewModel && BindingContext != null)
            {
                ((CalendarViewModel)BindingContext).DateSelected -= OnDateSelected;
                ((CalendarViewModel)BindingContext).Destroy();
            }

            _ItemsControl.Destroy();
            _ItemsControl = null;
        }
    }
}
