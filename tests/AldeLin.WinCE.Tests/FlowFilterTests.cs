using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AldeLin.List;
using Strings = AldeLin.Resources.Strings.Strings;

namespace AldeLin.WinCE.Tests
{
    static partial class Program
    {
        // Flow filters: the list reaches them in the modern design (its menu's Settings). The stand-in restarts with
        // the modern design's skin, the user logs in, sets the Salesperson Filter of Customer visits: the stand-in keeps
        // it for the user (SaveFlowFilter), the list is read again and its flow field counts the filter's customers.
        // The classic configuration and login are restored for the jobs after this one.
        static void AFlowFilterIsSavedAndTheListFollowsIt(ErpStandIn erp)
        {
            string config = Path.Combine(erp.Data, "config.xml");
            string classic = File.ReadAllText(config);
            LogInAgain(erp, () =>
            {
                var doc = XDocument.Load(config);
                XNamespace ns = "urn:microsoft-dynamics-nav/xmlports/AldeLinInitConfig";
                // the modern design's skin with what its login reads: the global page style, its six list fonts, one font
                var fonts = new[] { "TopLeft", "TopRight", "MiddleLeft", "MiddleRight", "BottomLeft", "BottomRight" }.Select(f => new XElement(ns + f, "F1"));
                doc.Root.Element(ns + "InitConfig").Add(new XElement(ns + "Skin", new XElement(ns + "ModernDesign", true), new XElement(ns + "GlobalSyleId", "S1"),
                    new XElement(ns + "PageStyles", new XElement(ns + "PageStyle", new XElement(ns + "Id", "S1"), new XElement(ns + "ColumnPercentage", 60),
                        new XElement(ns + "AlternateColor", "255,255,255"), fonts)),
                    new XElement(ns + "FontStyles", new XElement(ns + "FontStyle", new XElement(ns + "Id", "F1"), new XElement(ns + "Color", "0,0,0")))));
                doc.Save(config);
            });
            Check(AldeLin.Utils.ThemeManager.Instance.IsModernDesign, "the login takes the modern design");

            TapRow(View<AldeLin.Home.HomeForm>(), "TitleColId", "Customer visits");
            var list = WaitFor(() => View<ListForm>());
            var customers = XDocument.Load(Path.Combine(erp.Data, "tables", "Customer.xml")).Root.Elements("Record").ToList();
            var rows = RowsWhen(list, r => r.Count > 0 && r.All(row => row.EndsWith("(" + customers.Count + ")")));
            Console.WriteLine("  rows: " + string.Join(" / ", rows));

            ChooseFromMenu(list, null, Strings.MENU_SETTINGS);
            ChooseFromMenu(list, "MENU_ID_FLOW_FILTER", null);
            int logged = erp.Log.Count;
            SetFilter("Salesperson Filter", "PS");
            int ps = customers.Count(c => (string)c.Element("Salesperson_Code") == "PS");
            rows = RowsWhen(list, r => r.Count > 0 && r.All(row => row.EndsWith("(" + ps + ")")));
            Console.WriteLine("  filtered rows: " + string.Join(" / ", rows));
            lock (erp.Log)
                Check(erp.Log.Skip(logged).SkipWhile(l => !l.Contains("SaveFlowFilter")).Any(l => l.Contains("CustomerVisitList ReadMultiple")),
                    "the flow filter is saved, then the list read again: " + string.Join(" / ", erp.Log.Skip(logged)));
            var saved = XDocument.Load(Path.Combine(erp.Data, "users.xml")).Root.Elements("User").SelectMany(u => u.Elements("FlowFilter"));
            Check(saved.Any(f => (string)f.Attribute("PageName") == "CustomerVisitList" && (string)f.Attribute("FieldName") == "Salesperson_Filter"
                && (string)f.Attribute("FilterText") == "PS"), "the stand-in keeps the user's flow filter");
            // the dialog shows the flow filter the next time
            ChooseFromMenu(list, null, Strings.MENU_SETTINGS);
            ChooseFromMenu(list, "MENU_ID_FLOW_FILTER", null);
            var filter = WaitFor(() => View<AldeLin.List.Filter.FilterForm>());
            string shown = OnUi(() => Field<System.Collections.Generic.List<AldeLin.List.Filter.FilterItemControl>>(filter, "_Items")
                .Where(i => Field<Resco.UIElements.UILabel>(i, "_Text").Text == "Salesperson Filter" && Field<Resco.UIElements.UICheckBox>(i, "_EnabledChk").Checked)
                .Select(i => Field<Resco.UIElements.UITextBox>(i, "_Value").Text).FirstOrDefault());
            Check(shown == "PS", "the flow filter dialog shows PS: " + shown);
            // its last command: Cancel
            MenuCommand(filter, OnUi(() => filter.FindForm().Menu.MenuItems.Cast<System.Windows.Forms.MenuItem>().Last().Text));
            WaitFor(() => View<AldeLin.List.Filter.FilterForm>() == null ? "closed" : null);

            // back to the classic design, logged in, for the jobs after this one: a configuration without a skin leaves
            // the program the skin it has, so the server first sends the skin with the classic design
            LogInAgain(erp, () => File.WriteAllText(config, File.ReadAllText(config).Replace("<ModernDesign>true<", "<ModernDesign>false<")));
            Check(!AldeLin.Utils.ThemeManager.Instance.IsModernDesign, "the next login takes the classic design again");
            LogInAgain(erp, () => File.WriteAllText(config, classic));
        }

        /// <summary>Logs out, restarts the stand-in with its data changed and logs in again (the password asked on the lock screen).</summary>
        static void LogInAgain(ErpStandIn erp, Action changeData)
        {
            LogOut(erp, erp.Log.Count);
            erp.Restart(data => changeData());
            int logged = erp.Log.Count;
            Click(Field<Resco.UIElements.UIElement>(WaitFor(() => View<AldeLin.Login.LoginForm>()), "_btnLogin"));
            Unlock("Admin#2026");
            WaitForTheLogin(erp, logged);
        }
    }
}
