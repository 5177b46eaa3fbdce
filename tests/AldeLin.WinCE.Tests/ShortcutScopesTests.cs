using System.Linq;
using System.Windows.Forms;
using AldeLin.Card;
using AldeLin.Home;
using AldeLin.List;
using AldeLin.Settings;
using AldeLin.Shortcut;
using Resco.Controls.AdvancedList;
using Strings = AldeLin.Resources.Strings.Strings;

namespace AldeLin.WinCE.Tests
{
    static partial class Program
    {
        /// <summary>
        /// Shortcuts beyond the global ones, from the online home: shortcuts on in the settings; on Customers a key
        /// assigned to Refresh reads the list again (another user's change shows); on a customer's card a key assigned
        /// to Show/hide fields opens its dialog, and the field chosen there is hidden.
        /// </summary>
        static void KeysAssignedOnAListAndACardRunTheirActions(ErpStandIn erp)
        {
            var settings = OpenSettings(BackToTheOnlineHome());
            Click(Field<Resco.UIElements.UIElement>(settings, "_EnableShortcutCheckBox"));
            CloseSettings(settings);
            var home = WaitFor(() => Newest<HomeForm>());
            WaitFor(() => { var t = Rows(home, "TitleColId"); return t.Contains("Customers") ? t : null; }, 60);
            TapRow(home, "TitleColId", "Customers");
            var list = WaitFor(() => View<ListForm>());
            Rows(list, "FirstLineColId");
            AssignLocalShortcut(list, "Refresh", Keys.F6);
            SetCityOnTheServer(erp, "C00040", "Aspen");
            PressKey(list, Keys.F6);
            RowsWhen(list, r => r.Contains("C00040 Alpine Ski House | Aspen"));

            TapRow(list, "FirstLineColId", "C00040 Alpine Ski House");
            var card = WaitFor(() => View<CardForm>());
            WaitFor(() => Rows(card, "FirstLineColId").Contains("Opening Time") ? "shown" : null);
            AssignLocalShortcut(card, "ShowHideFields", Keys.F7);
            PressKey(card, Keys.F7);
            var dialog = WaitFor(() => Editor());
            TapRow(dialog, "FirstLineColId", "Opening Time");
            Ok(dialog);
            WaitFor(() => Rows(card, "FirstLineColId").Contains("Opening Time") ? null : "hidden");
        }

        /// <summary>The page's menu → Settings → Shortcuts: the page's action row's button, the key; the menu's Close.</summary>
        static void AssignLocalShortcut(Control page, string action, Keys key)
        {
            ChooseFromMenu(page, null, Strings.MENU_SETTINGS);
            ChooseFromMenu(page, "MENU_SHORTCUT", null);
            var shortcuts = WaitFor(() => View<ShortcutUserControl>());
            var local = Field<AdvancedList>(shortcuts, "_ListLocal");
            TapCell(local, r => r.Tag is ShortcutItem && ((ShortcutItem)r.Tag).RealValue == action, 2);
            PressKey(WaitFor(() => View<ButtonPressForm>()), key);
            WaitFor(() => View<ButtonPressForm>() == null ? "captured" : null);
            Check(OnUi(() => local.DataRows.Cast<Row>().Any(r => r.Tag is ShortcutItem && ((ShortcutItem)r.Tag).RealValue == action && (string)r["KeyColId"] != "")),
                "the " + action + " row shows its key");
            OnUi(() => shortcuts.FindForm().Menu.MenuItems[0].PerformClick());
            WaitFor(() => View<ShortcutUserControl>() == null ? "closed" : null);
        }

        /// <summary>A hardware key released on the form that shows the view.</summary>
        static void PressKey(Control view, Keys key)
        {
            OnUi(() => Invoke(view.FindForm(), "OnKeyUp", new KeyEventArgs(key)));
        }
    }
}
