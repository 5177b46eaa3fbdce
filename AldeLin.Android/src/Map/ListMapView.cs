using System.ComponentModel;
using System.Globalization;
using System.Linq;
using AldeLin.List;
using Xamarin.Forms;

namespace AldeLin.Map
{
    /// <summary>
    /// The map of a list in map mode: each point of the list's MapViewModel (a row's address placed by the
    /// geocoder) is a marker that shows the row's first line, its address and its position; tapping a marker
    /// opens the row's card. Points that share a place are one marker with a line for each of their rows.
    /// </summary>
    public class ListMapView : ContentView
    {
        private readonly StackLayout _Markers = new StackLayout();
        private ListViewModel _ViewModel;

        public ListMapView()
        {
            Content = new ScrollView { Content = _Markers };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (_ViewModel != null)
                _ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            _ViewModel = BindingContext as ListViewModel;
            if (_ViewModel != null)
                _ViewModel.PropertyChanged += OnViewModelPropertyChanged;
            ShowPoints();
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MapMode" || e.PropertyName == "MapViewModel")
                ShowPoints();
        }

        private void ShowPoints()
        {
            _Markers.Children.Clear();
            MapViewModel map = _ViewModel == null ? null : _ViewModel.MapViewModel;
            IsVisible = _ViewModel != null && _ViewModel.MapMode;
            if (!IsVisible || map == null || map.Points == null)
                return;

            foreach (MapPoint point in map.Points.Where(p => p.IsLocationFilled))
            {
                var combined = point as SamePlaceCombinedMapPoint;
                foreach (MapPoint rowPoint in combined == null ? new[] { point } : combined.Points.ToArray())
                {
                    int index = rowPoint.Index;
                    var marker = new Label
                    {
                        Text = string.Format(CultureInfo.InvariantCulture, "{0} | {1} | {2:0.####}, {3:0.####}", rowPoint.FirstLine,
                            rowPoint.AddressText.Trim(), point.Latitude, point.Longitude)
                    };
                    if (!rowPoint.HideOpenButton)
                        marker.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => map.SelectItem(index)) });
                    _Markers.Children.Add(marker);
                }
            }
        }
    }
}
