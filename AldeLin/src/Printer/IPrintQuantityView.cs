/*
 * Print dialog: Init lists printers with a default index and quantity; the chosen quantity comes
 * back as a string, not an int.
 */
using AldeLin.ViewModelController;
using System.Collections.Generic;

namespace AldeLin.Printer
{
    public interface IPrintQuantityView : IViewBase
    {
        string SelectedQuantity { get; }

        bool DontShowAgain { get; }

        string SelectedPrinter { get; }

        void Init(List<string> printers, int defaultPrinterIndex, int defaultQuantity, System.Action<MNRect> contextAction);

        void SelectPrinter(int index);
    }
}
