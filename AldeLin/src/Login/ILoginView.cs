/*
 * Login screen contract. Init registers the login callback, which gets two strings and the button
 * rectangle, plus callbacks for configurations, info, a file stream, calendar, load and Enter.
 * SetLoginConfig fills the form and GetPassword reads it back.
 */
using AldeLin.ViewModelController;
using System;
using System.Collections.Generic;
using System.IO;

namespace AldeLin.Login
{
    public interface ILoginView : IProgressView, IViewBase
    {
        void Init(Action<string, string, MNRect> delLogin, 
            Action delShowLoginConfigs, 
            Action delShowInfo, 
            Action<MemoryStream> fileAction, 
            Action<string> handleCalendarDel,
            Action onLoaded, 
            TitlebarDescriptor titlebar, 
            Action<string, MNRect> onEnterPressed);

        void SetLoginConfig(LoginConfiguration loginConfiguration, string userLabelTitle, string userValue);
        string GetPassword();
        MNRect GetLoginButtonRect();

        void ShowTitlebarChanges(IList<TitlebarProperty> titlebarProperties);
    }
}
