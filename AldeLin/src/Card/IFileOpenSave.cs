using System;
using AldeLin.ViewModelController;

namespace AldeLin.Card
{
    /// <summary>
    /// Platform file dialogs; buttonRect anchors the dialog.
    /// </summary>
    public interface IFileOpenSave
    {
        /// <summary>
        /// Saves a file given as base64 content
        /// </summary>
        /// <param name="base64content"></param>
        /// <param name="defaultFileName"></param>
        /// <param name="buttonRect">The rect that is used to anchor the dialog to (on tablets). If there is not a specific rect (think about keyboard shortcuts), use the rect of the whole window</param>
        void Save(string base64content, string defaultFileName, MNRect buttonRect);

        /// <summary>
        /// Unlike Save, which takes base64 content, this takes the path of an existing file.
        /// </summary>
        void SaveFile(string filePath, string defaultFileName, MNRect buttonRect);

        bool IsDialogVisible { get; }

        /// <summary>
        /// fileSelectedDel receives the selected file as a string; fileType restricts what can be
        /// picked.
        /// </summary>
        void Open(Action<string> fileSelectedDel, OpenFileType fileType, MNRect buttonRect);
    }
}
