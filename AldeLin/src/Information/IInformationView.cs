/*
 * Declares an information view with a readable checkbox state and web and email callbacks.
 */
using System;

namespace AldeLin.Information
{
    public interface IInformationView : IViewBase
    {
        bool IsChecked { get; }
        void Init(bool isChecked, Action webClicked, Action emailClicked);
    }
}
