// Stand-in for MvvmLight's Android platform assembly (GalaSoft.MvvmLight.Platform, which MvvmLightLibsStd10 lacks on
// net10.0): ObservableAdapter and the GetAdapter extension that turn a list of view models into list rows, and
// DispatcherHelper, which runs work on the host's UI thread.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Android.Views;
using Android.Widget;

namespace GalaSoft.MvvmLight.Helpers
{
    /// <summary>Rows are made by GetTemplateDelegate(position, item, convertView); a collection change of the data
    /// source refreshes the list.</summary>
    public class ObservableAdapter<T> : BaseAdapter<T>
    {
        IList<T> dataSource;

        public IList<T> DataSource
        {
            get => dataSource;
            set
            {
                if (dataSource is INotifyCollectionChanged old)
                    old.CollectionChanged -= OnCollectionChanged;
                dataSource = value;
                if (dataSource is INotifyCollectionChanged now)
                    now.CollectionChanged += OnCollectionChanged;
                NotifyDataSetChanged();
            }
        }

        public Func<int, T, View, View> GetTemplateDelegate { get; set; }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => NotifyDataSetChanged();

        public override int Count => dataSource?.Count ?? 0;
        public override T this[int position] => dataSource[position];
        public override long GetItemId(int position) => position;
        public override View GetView(int position, View convertView, ViewGroup parent) => GetTemplateDelegate(position, dataSource[position], convertView);
    }

    public static class ExtensionsAndroid
    {
        public static ObservableAdapter<T> GetAdapter<T>(this IList<T> list, Func<int, T, View, View> getTemplateDelegate) =>
            new ObservableAdapter<T> { DataSource = list, GetTemplateDelegate = getTemplateDelegate };
    }
}

namespace GalaSoft.MvvmLight.Threading
{
    public static class DispatcherHelper
    {
        public static void Initialize() { }

        public static void CheckBeginInvokeOnUI(Action action)
        {
            if (action == null)
                return;
            if (Android.App.ActivityHost.IsUiThread)
                action();
            else
                Android.App.ActivityHost.Post(action);
        }
    }
}
