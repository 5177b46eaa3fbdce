/*
 * Presents the current GPS tracking position to a bound view: it wraps a MapViewModel, derives an
 * elapsed-minutes caption and color from its current location, and exposes refresh, stop and
 * detail commands. The commands are created in the constructor but only forward to callbacks
 * supplied through Init, so they do nothing until Init runs. Setting MapViewModel or
 * CurrentLocation recomputes the caption and raises change notifications. Destroy tears the
 * commands down and fires OnDestroy once.
 */
using System;
using GalaSoft.MvvmLight.Command;
using AldeLin.Map;
using AldeLin.Utils;
using AldeLin.ViewModelController;

namespace AldeLin.GPSTracking
{
    public class GPSPositionViewModel : ProgressViewModelBase, IGPSPositionView
	{
		public event Action OnDestroy;

		private Action _RefreshDel;
		private Action _StopDel;
		private Action _DetailDel;

		public RelayCommand RefreshCommand { get; set; }
		public RelayCommand StopCommand { get; set; }
		public RelayCommand DetailCommand { get; set; }

		/// <summary>
		/// NaN when the platform does not show the full menu on the page; otherwise the screen
		/// height minus a fixed 130.
		/// </summary>
		public double GridHeight
		{
			get
			{
				if(!MNPlatform.Inst.PlatformBehavior.FullMenuOnPage)
				{
					return double.NaN;
				}
				return MNPlatform.Inst.PlatformBehavior.ScreenHeight - 130;
			}
		}

		private string _GPSTimeElapsed;

		public string GPSTimeElapsed
        {
			get => _GPSTimeElapsed;
			set
            {
				_GPSTimeElapsed = value;
				RaisePropertyChanged("GPSTimeElapsed");
			}
        }

		private MNColor _GPSTimeElapsedColor;

		public MNColor GPSTimeElapsedColor
		{
			get => _GPSTimeElapsedColor;
			set
			{
				_GPSTimeElapsedColor = value;
				RaisePropertyChanged("GPSTimeElapsedColor");
			}
		}

		private bool _IsInProgress;

		public bool IsInProgress
		{
			get => _IsInProgress;
			set
			{
				_IsInProgress = value;
				RaisePropertyChanged("IsInProgress");
				// IsStopVisible depends on IsInProgress, so its binding is refreshed here too.
				RaisePropertyChanged("IsStopVisible");
			}
		}

		private MapViewModel _MapViewModel;

		public MapViewModel MapViewModel
		{
			get
			{
				return _MapViewModel;
			}
			set
			{
				_MapViewModel = value;

				// The assigned value must be non-null, because UpdateTimeElapsed reads
				// CurrentLocation from it.
				UpdateTimeElapsed();
				
				RaisePropertyChanged("MapViewModel");
				RaisePropertyChanged("IsStopVisible");
			}
		}

		public double Height
		{
			get
			{
				return 480;
			}
		}

		public GPSPositionViewModel()
		{
			RefreshCommand = new RelayCommand(OnRefreshCommand);
			StopCommand = new RelayCommand(OnStopCommand);
			DetailCommand = new RelayCommand(OnDetailCommand);
		}

		public void Init(Action refreshDel, Action stopDel, Action detailDel)
		{
			_RefreshDel = refreshDel;
			_StopDel = stopDel;
			_DetailDel = detailDel;
		}

		public bool IsStopVisible => IsInProgress && MapViewModel?.CurrentLocation != null;
			
		private void UpdateTimeElapsed()
		{
			// Whole minutes since the location's local time, truncated by the int cast, so 5.9
			// minutes gives 5; with no location this is 0.
			int minElapsed = MapViewModel.CurrentLocation == null ? 0 : (int)(DateTime.Now - MapViewModel.CurrentLocation.LocalDateTime).TotalMinutes;
			GPSTimeElapsed = MapViewModel.CurrentLocation == null ? "" : $"{minElapsed} {Resources.Strings.Strings.CURRENT_GPS_LAST_LOCATION_TIME_BEFORE}";
			// Only more than five minutes selects the mandatory caption color: 6 minutes does, 5
			// does not, and a missing location (0) keeps the disabled color.
			GPSTimeElapsedColor = minElapsed > 5 ? new MNColor(MNColorType.CardMandatoryCaption) : new MNColor(MNColorType.CardDisabledCaption);
		}

		private void OnRefreshCommand()
        {
			_RefreshDel?.Invoke();
        }

		private void OnDetailCommand()
		{
			_DetailDel?.Invoke();
		}

		private void OnStopCommand()
		{
			_StopDel?.Invoke();
		}

        public GPSTrackingPosition CurrentLocation
		{
            get
            {
				return MapViewModel.CurrentLocation;
            }
            set
            {
				MapViewModel.CurrentLocation = value;
				UpdateTimeElapsed();
				// Clears the in-progress flag, which also hides the stop action through
				// IsStopVisible.
				IsInProgress = false;
				RaisePropertyChanged("MapViewModel");
			}
		}

        public override void Destroy()
		{
			base.Destroy();

			RefreshCommand = null;
			StopCommand = null;
			DetailCommand = null;

			// Handlers run once, and clearing the event afterwards means a second Destroy call
			// does not raise them again.
			OnDestroy?.Invoke();
			OnDestroy = null;
		}
	}
}
