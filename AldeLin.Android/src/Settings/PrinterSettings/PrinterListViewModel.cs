/*
 * Backs a list of saved printers. A caller first hands over the selection and deletion callbacks
 * and a delete image path through Init, then loads printers with SetSavedPrinters. Each command
 * forwards the tapped printer to its callback, and deletion also passes this view model. Destroy
 * drops both callbacks, raises OnDestroy and then clears its subscribers. Init must run before
 * either command executes, because the callbacks are invoked without a null check.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Command;
using AldeLin.Common.ViewModelController;
using AldeLin.Printer;
using AldeLin.Utils;
using Xamarin.Forms.Maps;

namespace AldeLin.Settings.PrinterSettings
{
    public class PrinterListViewModel : MNViewModelBase, IPrinterListView
    {
        public event Action OnDestroy;

        private Action<PrinterSetting> _OnPrinterSelectedAction;
        private Action<PrinterSetting, object> _OnPrinterDeletedAction;

        public RelayCommand<PrinterSetting> PrinterSelectedCommand { get; set; }
        public RelayCommand<PrinterSetting> PrinterDeletedCommand { get; set; }

        public ObservableCollection<PrinterSetting> Printers
        {
            get
            {
                return _Printers;
            }

            set
            {
                _Printers = value;
                RaisePropertyChanged(nameof(Printers));
                // Replacing the collection changes the empty state, so both are announced here;
                // adding to or removing from the current collection does not re-raise this.
                RaisePropertyChanged(nameof(EmptyListTextVisible));
            }
        }


        /// <summary>
        /// Needs Printers to have been assigned first, since it reads _Printers.Count directly;
        /// true only for zero printers.
        /// </summary>
        public bool EmptyListTextVisible
        {
            get
            {
                if (_Printers.Count == 0)
                    return true;
                return false;
            }
        }

        public double Height
        {
            get
            {
                // Non-phones get a fixed 600; on a phone with a screen height of 800 the result is
                // 690.
                if (!IsPhone)
                    return 600;
                else
                    return MNPlatform.Inst.PlatformBehavior.ScreenHeight -110;
            }
        }

        public string DeleteImagePath
        {
            get;
            private set;
        }


        private ObservableCollection<PrinterSetting> _Printers;

        public PrinterListViewModel()
        {
            PrinterSelectedCommand = new RelayCommand<PrinterSetting>(
                (printer) => OnPrinterSelectedCommand(printer),
                false
            );

            PrinterDeletedCommand = new RelayCommand<PrinterSetting>(
                (printer) => OnPrinterDeletedCommand(printer),
                false
            );

        }

        public void Init(Action<PrinterSetting> printerSelectedAction, Action<PrinterSetting, object> printerDeletedAction, string deleteImagePath)
        {
            _OnPrinterSelectedAction = printerSelectedAction;
            _OnPrinterDeletedAction = printerDeletedAction;
            DeleteImagePath = deleteImagePath;
        }

        public void SetSavedPrinters(List<PrinterSetting> printers)
        {
            // Builds a separate collection and assigns it once, so the setter's notifications fire
            // a single time rather than per added item.
            ObservableCollection<PrinterSetting> printersTemporarily = new ObservableCollection<PrinterSetting>();
            foreach (var printer in printers)
            {
                printersTemporarily.Add(printer);
            }
            Printers = printersTemporarily;
        }


        public void OnPrinterSelectedCommand(PrinterSetting printer)
        {
            _OnPrinterSelectedAction(printer);
        }

        public void OnPrinterDeletedCommand(PrinterSetting printer)
        {
            // The handler gets this view model along with the printer, so it knows which list the
            // delete came from.
            _OnPrinterDeletedAction(printer, this);
        }


        public override void Destroy()
        {
            base.Destroy();
            _OnPrinterDeletedAction = null;
            _OnPrinterSelectedAction = null;

            if (OnDestroy != null)
                OnDestroy();
            // Clearing subscribers means a repeated Destroy does not notify them again.
            OnDestroy = null;
        }
    }
}
