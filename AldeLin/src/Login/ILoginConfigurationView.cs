/*
 * Editor view for one LoginConfiguration: SetConfiguration shows it and GetConfiguration reads the
 * edited values back.
 */
using AldeLin.ViewModelController;
using System;

namespace AldeLin.Login
{
    public interface ILoginConfigurationView : IProgressView, IViewBase
    {
        void Init(Action<MNRect> actionsClickedDel, Action helpClickDel);
        void SetConfiguration(LoginConfiguration config, string actionButtonString);
        LoginConfiguration GetConfiguration();
    }
}
