/*
 * Backs a date, time or combined date-and-time editor: one of the three public Init overloads sets
 * which parts are shown, the starting values and the Now/Clear callbacks, and creates the commands
 * the view binds to. Value-changed commands store the picked value and refresh the matching title
 * text, while the Now and Clear commands hand off to the caller's callbacks. Layout properties
 * derive placement and size from the device type, orientation, screen width and whether the date
 * part is shown. Destroy fires OnDestroy and then drops the commands and callbacks.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using AldeLin.Common.ViewModelController;
using AldeLin.Utils;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace AldeLin.Card.ModifyControl
{
    public class DateTimePickerControlViewModel : MNViewModelBase, IDateEditorView, ITimeEditorView, IDateTimeEditorView
    {
        public event Action OnDestroy;

        public bool IsDateVisible { get; private set; }
        public bool IsTimeVisible { get; private set; }
        public bool IsClearVisible { get; private set; }
        /// <summary>
        /// When the date part is shown, exactly one of the calendar view and the date picker is
        /// visible, because each is the other's negation under IsDateVisible.
        /// </summary>
        public bool IsDateCalenderViewVisible => IsDateVisible && !IsDatePickerVisible;
        public bool IsDatePickerVisible => IsDateVisible && IsUWPApp && IsPhone && IsInLandScape;
        /// <summary>
        /// On a phone the time part sits in row 1, column 0 and spans 2 columns; otherwise it sits
        /// in row 0, column 1 and spans 2 rows.
        /// </summary>
        public int GridSpan => IsPhone ? 2 : 1;
        public int RowSpan => IsPhone ? 1 : 2;
        public int RowForPhone => IsPhone ? 1 : 0;
        public int ColumnForPhone => IsPhone ? 0 : 1;
        public int MaxWidthForTime => IsDateVisible ? 240 : 340;

        private Action _NowClicked;
        private Action _ClearClicked;

        /// <summary>
        /// The editor takes the full screen size only when the date part is shown and the screen is
        /// narrower than 550, e.g. width 400 with a date gives the screen height; otherwise NaN is
        /// returned.
        /// </summary>
        public double Height => IsScreenSmall() ? MNPlatform.Inst.PlatformBehavior.ScreenHeight : double.NaN;
        public double Width => IsScreenSmall() ? MNPlatform.Inst.PlatformBehavior.ScreenWidth : double.NaN;

        private bool IsScreenSmall()
        {
            return MNPlatform.Inst.PlatformBehavior.ScreenWidth < 550 && IsDateVisible;
        }

        public string TimeTitle { get; private set; }
        public string DateTitle { get; private set; }

        public DateTime? TimeValue { get; set; }
        public DateTime? DateValue { get; set; }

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

        /// <summary>
        /// Commands exist only after this runs, so the view's bindings depend on one of the public
        /// Init overloads being called first. A null clear callback hides the Clear button and
        /// leaves _ClearClicked unset.
        /// </summary>
        void Init(bool showDate, bool showTime, DateTime? date, DateTime? time, Action current, Action clear)
        {
            IsDateVisible = showDate;
            IsTimeVisible = showTime;
            DateValueChangedCommand = new RelayCommand<DateTimeEventArgs>((e) => OnDateValueChangedCommand(e));
            TimeValueChangedCommand = new RelayCommand<DateTimeEventArgs>((e) => OnTimeValueChangedCommand(e));
            ClearClickedCommand = new RelayCommand(() => OnClearClickedCommand());
            NowClickedCommand = new RelayCommand(() => OnNowClickedCommand());

            DateValue = date;
            TimeValue = time;

            _NowClicked = current;
            if (clear == null)
            {
                IsClearVisible = false;
            }
            else
            {
                IsClearVisible = true;
                _ClearClicked = clear;
            }

            // Titles are set only for shown parts that have a value, so a null value leaves the
            // title unset.
            if (IsDateVisible)
            {
                if (DateValue.HasValue)
                    SetDateToTitle(DateValue.Value);
            }
            if (IsTimeVisible)
            {
                if (TimeValue.HasValue)
                    SetTimeToTitle(TimeValue.Value);
            }
        }

        void SetDateToTitle(DateTime date)
        {
            // The pattern comes from the current culture, but the format symbols come from the
            // invariant culture, so a '/' in the pattern prints as '/'.
            DateTitle = date.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, CultureInfo.InvariantCulture);
        }
        void SetTimeToTitle(DateTime time)
        {
            TimeTitle = time.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern);
        }

        public RelayCommand<DateTimeEventArgs> DateValueChangedCommand { get; set; }
        void OnDateValueChangedCommand(DateTimeEventArgs e)
        {
            // The value is stored even when the date part is hidden, but the title and its change
            // notice are updated only when it is shown.
            DateValue = e.DateOrTime;
            if (!IsDateVisible)
                return;

            SetDateToTitle(e.DateOrTime);
            RaisePropertyChanged(nameof(DateTitle));
        }

        public RelayCommand<DateTimeEventArgs> TimeValueChangedCommand { get; set; }
        void OnTimeValueChangedCommand(DateTimeEventArgs e)
        {
            TimeValue = e.DateOrTime;
            if (!IsTimeVisible)
                return;

            SetTimeToTitle(e.DateOrTime);
            RaisePropertyChanged(nameof(TimeTitle));
        }

        public RelayCommand ClearClickedCommand { get; set; }
        void OnClearClickedCommand()
        {
            _ClearClicked.Invoke();
        }

        public RelayCommand NowClickedCommand { get; set; }
        void OnNowClickedCommand()
        {
            _NowClicked.Invoke();
        }

        /// <summary>
        /// OnDestroy subscribers run once, then the event, commands and callbacks are cleared so
        /// they are no longer held; the commands are null afterwards.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            if (OnDestroy != null)
            {
                OnDestroy();
            }
            OnDestroy = null;
            DateValueChangedCommand = null;
            TimeValueChangedCommand = null;
            ClearClickedCommand = null;
            NowClickedCommand = null;
            _NowClicked = null;
            _ClearClicked = null;
        }
    }
}
