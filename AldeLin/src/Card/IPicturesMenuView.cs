/*
 * Menu offering small, medium and large picture sizes, reporting the pressed PictureSize.
 */
using System;

namespace AldeLin.Card
{
    public interface IPicturesMenuView : IViewBase
    {
        void Init(bool smallPictureVisible, bool mediumPictureVisible, bool largePicturevisible, Action<PictureSize> menuButtonPressed);

        bool IsChecked { get; }
    }
}
