/*
 * Holds whether an RSSI slider is shown and its current value, raising property-change
 * notifications so bound views update. Slider moves reach the owner through ValueChangedCommand,
 * which wraps the delegate passed to the constructor. ChangeVisibility stores the flag, then calls
 * ShownChanged with it and the animation choice. Destroy drops both references.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace AldeLin.Controls.RSSI
{
    /// <summary>
    /// Сущность с параметрами для слайдера RSSI
    /// </summary>
    public class RSSISliderViewModel: ViewModelBase
    {
        private bool _IsShown;
        public bool IsShown
        {
            get => _IsShown;
            set
            {
                // Skips the notification when the flag is unchanged.
                if (value == _IsShown)
                    return;
                _IsShown = value;
                RaisePropertyChanged(nameof(IsShown));
            }
        }

        private int _Value;
        public int Value { 
            get => _Value;
            set
            {
                // Unlike IsShown, setting the same number still raises a notification.
                _Value = value;
                RaisePropertyChanged(nameof(Value));
            }
        }

        public RelayCommand<int> ValueChangedCommand { get; set; }

        /// <summary>
        /// Конструктор вью модели
        /// </summary>
        /// <param name="delValueChangedCommand">Делегат метода, который будет вызван при изменении позиции ползунка слайдера</param>
        public RSSISliderViewModel(Action<int> delValueChangedCommand)
        {
            this.ValueChangedCommand = new RelayCommand<int>(delValueChangedCommand);
        }

        /// <summary>
        /// Receives the new shown state first and the animation flag second.
        /// </summary>
        public Action<bool, bool> ShownChanged;

        /// <summary>
        /// Изменить видимость
        /// </summary>
        public void ChangeVisibility(bool show, bool withAnimation)
        {
            this.IsShown = show;
            this.ShownChanged?.Invoke(this.IsShown, withAnimation);
        }


        public void Destroy()
        {
            // After this, ValueChangedCommand and ShownChanged are null.
            ValueChangedCommand = null;
            ShownChanged = null;
        }
    }
}
