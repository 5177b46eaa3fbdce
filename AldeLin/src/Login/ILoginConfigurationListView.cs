/*
 * View of saved login configurations: SetConfigurations fills the list, and selection, editing,
 * creation and import, including from a QR code, come back through the Init callbacks.
 */
using System;
using System.Collections.Generic;

namespace AldeLin.Login
{
    public interface ILoginConfigurationListView : IViewBase, IProgressView
    {
        LoginConfigurationRow SelectedItem { get; set; }
        void Init(Action onNewAction, Action onImportAction, Action<string> selectedAction, Action<string> editedAction, bool isImportEnabled, bool isQRSupported, Action importFromQRCodeAction, string editIconPath);
        void SetConfigurations(List<LoginConfigurationRow> configurations);
        void ResetEditIconPath(string editIconPath);
    }
}
