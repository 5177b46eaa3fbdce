/*
 * Input dialog with optional password masking and a checkbox whose state is read back.
 */
namespace AldeLin.Controls
{
    public interface IInputView : IViewBase
    {
        void Init(string value, string description, bool isPassword, string checkboxLabel, bool checkboxEditable);

        void SetDescription(string description);

        string Value { get; }

        bool IsCheckboxChecked { get; }
    }
}
