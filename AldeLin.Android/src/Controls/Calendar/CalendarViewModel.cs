/*
 * Keeps one selected date and rebuilds Items for its month every time it changes. Every route, the
 * month commands, a tapped day or a direct set, goes through the SelectedDate setter, which drops
 * the time, refills the cells, raises the change notifications and then DateSelected with the old
 * and new date. Items stays empty until a date other than DateTime.MinValue is first set.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using AldeLin.Common.ViewModelController;
using AldeLin.Converter;
using GalaSoft.MvvmLight.Command;
using Xamarin.Forms;

namespace AldeLin.Controls.Calendar
{
    /// <summary>
    /// A month page of the calendar control: the day cells of the selected date's month (blank
    /// cells before the first day so each column is one weekday), moved a month at a time.
    /// </summary>
    public class CalendarViewModel : MNViewModelBase
    {
        private DateTime _SelectedDate;

        public event EventHandler<DateChangedEventArgs> DateSelected;

        public ObservableCollection<CalendarDay> Items { get; } = new ObservableCollection<CalendarDay>();

        public RelayCommand PrevMonthCommand { get; private set; }
        public RelayCommand NextMonthCommand { get; private set; }
        public RelayCommand<CalendarDay> DaySelectedCommand { get; private set; }

        public CalendarViewModel()
        {
            // AddMonths keeps the day where it can and clamps it otherwise, so January 31 goes to
            // the last day of February.
            PrevMonthCommand = new RelayCommand(() => SelectedDate = SelectedDate.AddMonths(-1));
            NextMonthCommand = new RelayCommand(() => SelectedDate = SelectedDate.AddMonths(1));
            DaySelectedCommand = new RelayCommand<CalendarDay>(OnDaySelected);
        }

        public DateTime SelectedDate
        {
            get => _SelectedDate;
            set
            {
                // Compared by day: setting the same day at another time of day changes nothing and
                // raises nothing.
                if (_SelectedDate == value.Date)
                    return;

                var oldDate = _SelectedDate;
                _SelectedDate = value.Date;
                FillDays();
                RaisePropertyChanged(nameof(SelectedDate));
                RaisePropertyChanged(nameof(SelectedDateText));
                DateSelected?.Invoke(this, new DateChangedEventArgs(oldDate, _SelectedDate));
            }
        }

        public string SelectedDateText => _SelectedDate.ToString("D", CultureInfo.CurrentCulture);

        private void OnDaySelected(CalendarDay day)
        {
            // Blank leading cells have the default date, so tapping them is ignored.
            if (day != null && day.Date != default(DateTime))
            {
                SelectedDate = day.Date;
            }
        }

        private void FillDays()
        {
            Items.Clear();
            var firstDay = new DateTime(_SelectedDate.Year, _SelectedDate.Month, 1);
            // Cells to skip before day 1: a month starting on Wednesday (3) with Monday (1) as
            // first day of week gives (3 - 1 + 7) % 7 = 2; a Sunday start gives (0 - 1 + 7) % 7 =
            // 6. The + 7 keeps the result non-negative.
            var blankDays = ((int)firstDay.DayOfWeek - (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek + 7) % 7;
            for (int i = 0; i < blankDays; i++)
            {
                Items.Add(new CalendarDay { Color = Color.Transparent });
            }

            // Runs until AddDays crosses into the next month, which covers 28 to 31 days.
            for (var day = firstDay; day.Month == firstDay.Month; day = day.AddDays(1))
            {
                var isSelected = day == _SelectedDate;
                Items.Add(new CalendarDay
                {
                    Date = day,
                    Value = day.Day.ToString(CultureInfo.CurrentCulture),
                    Color = isSelected ? ColorConverter.GetColor("HighlightBackground") : Color.Transparent,
                    TextColor = isSelected ? ColorConverter.GetColor("HighlightForeground") : ColorConverter.GetColor("PageForeground")
                });
            }
        }

        public override void Destroy()
        {
            base.Destroy();
            DateSelected = null;
            PrevMonthCommand = null;
            NextMonthCommand = null;
            DaySelectedCommand = null;
        }
    }
}
