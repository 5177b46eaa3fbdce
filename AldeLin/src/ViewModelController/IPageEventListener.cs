/*
 * Notified with the set of changed settings when settings change.
 */
using AldeLin.Settings;

namespace AldeLin.ViewModelController
{
    public interface IPageEventListener
    {
        void OnSettingsChanges(ChangedSettings changedSettings);
    }
}
