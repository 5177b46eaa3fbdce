/*
 * Lock screen contract: AuthType selects PIN, password or O365 sign-in, and Init wires the unlock,
 * close, switch, PIN-change and Enter callbacks. The presenter later reads the entered PIN or
 * password.
 */
using AldeLin.ViewModelController;
using System;

namespace AldeLin.Lock
{
    public enum AuthType
    {
        PIN,
        Password,
        O365
    }

    public interface ILockView : IProgressView, IViewBase
    {
        void Init(AuthType authType, Action onUnlockButtonClicked, Action onCloseOrLoguoutClicked, Action switchModeClicked, Action<string> pinChanged, string logoPath, bool allowSwitch, string authLabel, MNInputScope inputScope, string cancelButtonString, Action onEnterPressed, Action onLoaded);
        void SetAuthenticationType(AuthType authType, bool allowSwitch, string authLabel, MNInputScope mnInputScope);
        void SetPinLabel(string pinLeft);
        string GetPassword();
        string GetPin();
    }
}
