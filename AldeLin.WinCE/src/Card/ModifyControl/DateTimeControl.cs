/*
 * Editor view for a date, a time, or both, built from two pickers plus Current and Clear buttons.
 * The three public Init methods pass flags to one private Init that shows the needed pickers,
 * stores the button callbacks and loads the values. DateValue and TimeValue rebuild results from
 * the pickers, and Destroy drops the callbacks.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AldeLin.Utils;

namespace AldeLin.Card.ModifyControl
{
    public partial class DateTimeControl : MNUserControl, IDateEditorView, ITimeEditorView, IDateTimeEditorView
    {
        private Action _ClearClicked;
        private Action _CurrentClicked;
        private DateTime? _InitTimeValue;

        /// <summary>
        /// The day comes from the value given to Init and the hour and minute from the picker, with
        /// seconds zero: an initial 08:15 on day D edited to 09:40 returns 09:40:00 on day D.
        /// </summary>
        public DateTime? TimeValue
        {
            get
            {
                DateTime date = _InitTimeValue.Value;
                return new DateTime(date.Year, _InitTimeValue.Value.Month, _InitTimeValue.Value.Day, 
                                        _TimePicker.Value.Hour, _TimePicker.Value.Minute, 0);
            }
        }

        public DateTime? DateValue
        {
            get 
            {
                // The time of day is discarded; the result is midnight of the picked day.
                DateTime date = _DatePicker.Value;
                return new DateTime(date.Year, _DatePicker.Value.Month, _DatePicker.Value.Day);
            }
        }

        public DateTimeControl()
        {
            InitializeComponent();

            new AldeLin.ResourceHandler(this).ApplyResources();
            ApplyColors();
            ApplyScale();
        }

        private void ApplyScale()
        {
            ApplyLayout(_DatePicker);
            ApplyLayout(_TimePicker);
            ApplyLayout(_ClearButton, true);
            ApplyLayout(_CurrentButton, true);
        }

        public void InitWithDate(DateTime? date, Action currentClicked, Action clearClicked)
        {
            Init(true, false, date, null, currentClicked, clearClicked);
        }

        public void InitWithTime(DateTime? time, Action currentClicked, Action clearClicked)
        {
            Init(false, true, null, time, currentClicked, clearClicked);
        }

        public void Init(DateTime? date, DateTime? time, Action currentClicked, Action clearClicked)
        {
            Init(true, true, date, time, currentClicked, clearClicked);
        }

        private void Init(bool showDate, bool showTime, DateTime? date, DateTime? time, Action current, Action clear)
        {
            _DatePicker.Visible = showDate;
            _TimePicker.Visible = showTime;
            // With no clear callback the Clear button is hidden; a callback stored by an earlier
            // Init is kept rather than cleared.
            _ClearButton.Visible = clear != null;
            if (clear != null)
                _ClearClicked = clear;

            _CurrentClicked = current;

            if (!showDate)
            {
                // With the date picker hidden, the time picker moves up into its place.
                _TimePicker.Location = new Point(0, 0);
            }

            if (showDate)
            {
                _DatePicker.Value = date.Value;
            }

            if (showTime)
            {
                _InitTimeValue = time;
                // TimeValue reads only Hour and Minute back from the picker, so the day set here
                // does not reach the result.
                _TimePicker.Value = new DateTime(2012, 12, 12, time.Value.Hour, time.Value.Minute, 0);
            }
        }


        private void OnClearClicked(object sender, EventArgs e)
        {
            _ClearClicked();
        }

        private void OnCurrentClicked(object sender, EventArgs e)
        {
            _CurrentClicked();
        }

        private void ApplyColors()
        {
            BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
            _ClearButton.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
            _CurrentButton.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
        }

        public override void Destroy()
        {
            // Releasing the delegates stops the control from keeping the callers' targets
            // referenced after it is destroyed.
            base.Destroy();
            _CurrentClicked = null;
            _ClearClicked = null;
        }
    }
}
