/*
 * Decides for each configured Field whether its card row shows and whether it is editable.
 */
using AldeLin.Model.Configuration;

namespace AldeLin.Card
{
    public interface ICardItemVisibility
    {
        bool IsCardItemRowVisibleByConfig(Field field);

        bool IsCardItemRowVisibleByConfig(Field field, bool checkFieldControl);

        bool IsCardItemEditable(Field field, bool forWorkflow);
    }
}
