using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AldeLin.Card;
using AldeLin.Database;
using AldeLin.Home;
using AldeLin.List;
using AldeLin.Login;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Utils;
using AldeLin.Utils.CustomMessageBox;
using Resco.Controls.AdvancedList;
using Resco.UIElements;

namespace AldeLin.WinCE.Tests
{
    /// <summary>
    /// Runs the WinCE front end's tests under Mono (and Xvfb for the window) and prints "N passed, N failed".
    /// The login tests start the program's own Main and drive its window in-process against the ERP stand-in.
    /// </summary>
    static partial class Program
    {
        static int _Passed, _Failed;

        static int Main()
        {
            string dir = Path.GetDirectoryName(typeof(AldeLin.WinCE.Program).Assembly.Location);
            // The program keeps its files beside its executable: a run starts with none of them.
            foreach (var f in Directory.GetFiles(dir, "*.sdf").Concat(Directory.GetFiles(dir, "LoginConfigurations*")).Concat(Directory.GetFiles(dir, "Printers.xml")).Concat(Directory.GetFiles(dir, "AldeLinTrace*")))
                File.Delete(f);
            foreach (var d in Directory.GetDirectories(dir).Where(d => Path.GetFileName(d) != "Resources"))
                Directory.Delete(d, true);

            Run("SQL CE card manager stores and updates a card on SQLite", CardIsStoredAndUpdated);
            using (var erp = ErpStandIn.Start())
            {
                Run("login with a wrong password shows the credentials error", () =>
                {
                    StartProgram();
                    WrongPasswordShowsError(erp.Port);
                });
                // The jobs run in one program, each from where the one before left it; the offline job goes last
                // (it leaves the program offline).
                Run("login downloads the configuration and shows the home pages", LoginShowsHomePages);
                Run("Customers shows the customers and a row opens its card", CustomersListShowsTheRowsAndARowOpensItsCard);
                Run("Filter on the Customers list narrows the rows to the typed city", FilterNarrowsTheCustomers);
                Run("Sorting the Customers list by name, descending, reorders the rows", () => SortingByNameDescending(erp));
                Run("a filter saved under a name is offered by the Filter button and applies again", SavedFilterIsOfferedAndApplied);
                Run("the search type last used for a filter row is offered again", () => TheLastUsedSearchTypeIsOfferedAgain(erp));
                Run("Refresh shows a customer another user changed on the server", () => RefreshShowsAnotherUsersChange(erp));
                Run("the login downloads the offline items in chunks, the next from the bookmark", () => OfflineItemsComeInChunksFromTheBookmark(erp));
                Run("the card's edits of each field type reach the ERP stand-in", () => CardEditsReachTheServer(erp));
                Run("the card's lookup fills the field from the related list", () => CardLookupFillsTheField(erp));
                Run("the card refuses a value over its maximum; +/- change a quantity", () => CardRefusesAValueOverItsMaximum(erp));
                Run("Add on Customers creates a customer in the stand-in and the list shows it", () => AddCreatesACustomer(erp));
                Run("Delete on a card deletes the customer from the stand-in and the list", () => DeleteOnTheCardDeletesTheCustomer(erp));
                Run("a page action runs the stand-in's function and shows its message", () => APageActionRunsTheFunction(erp));
                Run("a report of the home menu is made by the stand-in, saved and handed to the system to open", () => AReportIsSavedAndOpened(erp));
                Run("the main menu opens About; a list's menu opens About this page, Help and its favourite", MenusOpenAboutHelpAndFavourites);
                Run("a scan on Item Scan opens the item and a scan on its card fills the GTIN", () => ScanOnTheListOpensTheItemAndOnTheCardFillsItsGtin(erp.Data));
                Run("a card prints its label from the configuration's template to the network printer added in the settings", ACardPrintsItsLabelToTheNetworkPrinter);
                Run("a label prints on a Bluetooth printer found in the printer form", ALabelPrintsOnABluetoothPrinterFoundInThePrinterForm);
                Run("the app settings from the card's menu are saved with the login; Delete flow filters asks and deletes", SettingsAreSavedAndTheirActionsRun);
                Run("a card's flow field drills down to its child list", () => AFlowFieldDrillsDownToTheChildList(erp));
                Run("a server filter is offered by the Filter button of its list and applies", () => AServerFilterIsOfferedAndApplied(erp));
                Run("a row opened on Customer visits is read, and Unread leaves it out", () => AnOpenedRowIsReadAndUnreadLeavesItOut(erp));
                Run("the list's quick action runs on the rows selected", () => AQuickActionRunsOnTheSelectedRows(erp));
                Run("a card's address opens in the browser as a map search", () => TheCardsAddressOpensInTheBrowser(erp));
                Run("a picture taken is stored by the ERP stand-in, shown and deleted; a signature is uploaded as its image", () => APictureAndASignatureAreUploaded(erp));
                Run("Delete on selected rows of the Customers list deletes them from the stand-in and the list", () => DeleteOnSelectedRowsDeletesThem(erp));
                Run("offline: an item's HTML sheet is handed to the system to open and its label printed", AnOfflineItemPrintsItsSheetAndItsLabel);
                Run("offline: items edited, created and deleted offline reach the ERP after the upload; a refused change reverts", () => OfflineChangesAreUploaded(erp));
                Run("the card's workflow: Next, Back and Finish walk the Visit plan card's stages", () => CardWorkflowWalksTheStages(erp));
                Run("the server's field-control answer: a value its rule refuses shows the rule's message and is not saved", () => AValueTheServerRefusesShowsItsMessage(erp));
                Run("logout from the home page returns to the login form and tells the ERP stand-in", () => LogoutReturnsToTheLoginForm(erp));
                Run("login configurations: a rename, a copy, a delete and the name checks", LoginConfigurationsAreEditedCopiedAndDeleted);
                Run("the character mode scanner is configured in the settings from the barcodes it types and reads a code on Item Scan; a key is assigned to a shortcut", () => { TheCharacterModeScannerIsConfiguredAndReads(); AKeyIsAssignedToTheLockShortcut(); LogOutFromTheHome(); });
                Run("login configurations: a file chosen with Import opens in the editor and saves as a new configuration", AConfigurationFileIsImported);
                Run("the next login starts in the connection mode the user left (offline)", TheNextLoginStartsInTheLastMode);
                Run("offline: a change to an item another user changed is refused; its row reopens the card and Restart replays it", () => ARefusedChangeIsRepairedFromItsCard(erp));
                Run("the colours the server's configuration sends show on the windows after the next login", () => TheServersColoursShow(erp));
                Run("the lock screen asks for the password at the login and from the menu; a wrong one is refused", () => TheLockAsksForThePassword(erp));
                Run("a flow filter set on Customer visits (modern design) is saved on the stand-in and the rows follow it", () => AFlowFilterIsSavedAndTheListFollowsIt(erp));
                Run("modern design: Show/hide fields and the navigation panel's next and previous record on a card", CardViewSettingsInTheModernDesign);
                Run("a card's contact is exported to the SIM's phone book and a phone book entry imported into a card", AContactIsExportedToTheSimAndImportedIntoACard);
                Run("the app settings' options are kept after the next login and the program works by them", () => TheSettingsOptionsAreKeptAfterTheNextLogin(erp));
                Run("the app settings' commands: delete stored answers, delete cacheable files, export app data", () => TheSettingsCommandsRun(erp));
                Run("offline, for the administrator: an edit uploaded for the administrator is an entry on the ERP, checked out while Synchronize replays it", () => AChangeIsUploadedForTheAdministrator(erp));
                Run("background synchronisation: an offline edit reaches the ERP on the timer, without a click", () => AnOfflineChangeIsSynchronisedInTheBackground(erp));
                Run("shortcuts on a list and a card: a key assigned to the list's Refresh and one to the card's Show/hide fields run them", () => KeysAssignedOnAListAndACardRunTheirActions(erp));
            }
            // Exit ends the program's own threads and its window, which Main leaves running.
            Console.WriteLine("{0} passed, {1} failed", _Passed, _Failed);
            Console.Out.Flush();
            // the process ends here, without Mono's shutdown: libgdiplus once aborted freeing its fonts after a run
            // that had passed whole (a double free in GdipDeleteFont), and Mono's crash report then hung
            _exit(_Failed == 0 ? 0 : 1);
            Environment.Exit(_Failed == 0 ? 0 : 1);
            return 0;
        }

        [System.Runtime.InteropServices.DllImport("libc")]
        static extern void _exit(int status);

        static void Run(string name, Action test)
        {
            try
            {
                test();
                // A box that the test's last step brought up fails it too.
                Thread.Sleep(500);
                NoBox();
                _Passed++;
                Console.WriteLine("PASS " + name);
            }
            catch (Exception ex)
            {
                _Failed++;
                Console.WriteLine("FAIL " + name + ": " + ex);
            }
        }

        static void Check(bool condition, string what)
        {
            if (!condition)
                throw new Exception("check failed: " + what);
        }

        // The SQL CE database manager of a login creates a page's table, stores a card and updates it.
        static void CardIsStoredAndUpdated()
        {
            using (var form = new Form())
            {
                new PlatformCreator().Create(form);
                var page = new Page("Item") { Type = PageType.Offline };
                page.AddField(new Field { Name = "No", Type = FieldType.Code, IsKeyField = true, Index = 0, DataLength = 20, AllRelations = new Dictionary<int, Relation>() });
                page.AddField(new Field { Name = "Description", Type = FieldType.Text, Index = 1, DataLength = 50, AllRelations = new Dictionary<int, Relation>() });
                var config = new LoginConfiguration { ConfigurationName = "cards", Server = "127.0.0.1", Instance = "ERP", Company = "ACME", Username = "ADMIN" };
                MNPlatform.Inst.SystemFileHelper.CreateDirectory(MNPlatform.Inst.CreateFileHelper(config).GetLoginConfigDir(config.ConfigurationName));
                var db = MNPlatform.Inst.CreateDatabaseManager(DatabaseType.Live1, config);
                db.Initialize();
                db.CreateTableForCards(new[] { page });
                var item = new DataItem("Item;1000", 2, new OfflineCardId(1));
                item.Values[0] = "1000";
                item.Values[1] = "Bolt";
                db.InsertDataItem(item, item.OfflineCardId, page);

                var updated = db.UpdateCard(page, item.OfflineCardId, new[] { new ChangeLogModifiedValue { FieldName = "Description", NewValue = "Bolt M6" } });

                Check(updated.Items.Count == 1 && updated.Items[0].Values[0] == "1000", "the stored card is read back by its id");
                Check(updated.Items[0].Values[1] == "Bolt M6", "the update is stored");

                // with a connection of its own for the ids, the ids are taken in that connection's transaction
                var cards = Field<CardDBManagerBaseMS>(db, "_CardDBManager");
                using (var ids = new SQLConnection(new System.Data.SqlServerCe.SqlCeConnection(Field<SQLConnection>(cards, "_Connection").RealInstance.ConnectionString)))
                {
                    ids.Open();
                    typeof(DBManagerBaseMS).GetField("_NextIdConnection", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(cards, ids);
                    var next = cards.GetNextCardIds(page, true, 2);
                    Check(cards.GetLastCardId(page).Value == next.Value + 1, "the two ids taken are stored as the last one");
                }
                db.CloseDb();
            }
        }

        static Form _MainForm;
        static Exception _ProgramError;

        /// <summary>Runs the program's Main on its own thread and waits for its window.</summary>
        static void StartProgram()
        {
            var main = typeof(AldeLin.WinCE.Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            // The program's failure (no display, say) fails the waits instead of ending the runner with the stand-in left running.
            new Thread(() =>
            {
                try
                {
                    main.Invoke(null, null);
                }
                catch (Exception ex)
                {
                    _ProgramError = ex.InnerException ?? ex;
                }
            }) { IsBackground = true }.Start();
            WaitFor(() => Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null, f => _MainForm = f, false);
            // Under Mono a form can be open, shown and have its handle before that handle names its thread, and
            // InvokeRequired is false on every thread then: OnUi would run the next steps on this thread, where the
            // windows they open never close.
            WaitFor(() => _MainForm.InvokeRequired ? _MainForm : null, f => { }, false);
            WaitFor(() => View<LoginForm>());
        }

        static LoginConfigurationForm _Config;

        // A new user adds a login configuration for the ERP stand-in, with a wrong password: saving it checks
        // the login and shows the credentials error; the user does not save it anyway.
        static void WrongPasswordShowsError(int port)
        {
            Click(Field<UIElement>(View<LoginForm>(), "_btnShowLoginConfigs"));
            var list = WaitFor(() => View<LoginConfigurationListForm>());
            Click(Field<UIElement>(list, "_NewButton"));
            _Config = WaitFor(() => View<LoginConfigurationForm>());
            OnUi(() =>
            {
                Type(_Config, "_txtName", "ERP stand-in");
                Type(_Config, "_txtUserName", "ADMIN");
                Type(_Config, "_txtPassword", "wrong");
                Type(_Config, "_txtDomain", "");
                Field<UICheckBox>(_Config, "_chkSSL").Checked = false;
                Type(_Config, "_txtServer", "127.0.0.1:" + port);
                Type(_Config, "_txtInstance", "ERP");
                Type(_Config, "_txtTenant", "");
                Type(_Config, "_txtCompany", "ACME");
            });
            Save();
            var box = WaitFor(() => Application.OpenForms.OfType<MessageBoxForm>().FirstOrDefault(), boxAwaited: true);
            string message = BoxText(box);
            Click(OnUi(() => Find<Resco.UIElements.Controls.UIElementPanelControl>(box).Children.OfType<UIButton>().Last()));
            WaitFor(() => Application.OpenForms.OfType<MessageBoxForm>().Any() ? null : "answered", boxAwaited: true);

            Check(message.IndexOf("password is not correct", StringComparison.OrdinalIgnoreCase) >= 0, "the error names the credentials: " + message);
            Check(View<LoginConfigurationForm>() != null, "the configuration is not saved");
        }

        // The user corrects the password and saves, then logs in: the configuration downloads and the home
        // pages show.
        static void LoginShowsHomePages()
        {
            OnUi(() => Type(_Config, "_txtPassword", "Admin#2026"));
            Save();
            WaitFor(() => View<LoginConfigurationForm>() == null && View<LoginConfigurationListForm>() == null ? "saved and chosen" : null);
            var login = View<LoginForm>();
            Check(OnUi(() => login.LoginConfiguration.ConfigurationName) == "ERP stand-in", "the new configuration is chosen on the login form");

            Click(Field<UIElement>(login, "_btnLogin"));
            // The user answers yes to the offline data download and OK to the licence warning (the grace period)
            // until the home pages show; any other box fails the login.
            HomeForm home = null;
            var watch = Stopwatch.StartNew();
            while ((home = View<HomeForm>()) == null && watch.Elapsed.TotalSeconds < 120)
            {
                var question = OnUi(() => Application.OpenForms.OfType<MessageBoxForm>().FirstOrDefault());
                if (question != null)
                {
                    string text = BoxText(question);
                    Console.WriteLine("  asked: " + text);
                    Check(text.StartsWith("The offline data has to be downloaded") || text.StartsWith("The licence check failed"), "only the expected questions are asked: " + text);
                    Click(OnUi(() => Find<Resco.UIElements.Controls.UIElementPanelControl>(question).Children.OfType<UIButton>().First()));
                    WaitFor(() => Application.OpenForms.OfType<MessageBoxForm>().Contains(question) ? null : "answered", boxAwaited: true);
                }
                Thread.Sleep(200);
            }
            Check(home != null, "the home pages show; shown: " + OnUi(() => string.Join(", ", Application.OpenForms.Cast<Form>()
                .Select(f => f.GetType().Name + "[" + string.Join(" ", f.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>().Concat(new[] { c })).Select(c => c.GetType().Name)) + "]"))));
            // the configuration's first login offers a PIN for its next logins: No
            var pin = WaitFor(() => Application.OpenForms.OfType<MessageBoxForm>().FirstOrDefault(), boxAwaited: true);
            Check(BoxText(pin).StartsWith("Do you want to set a PIN?"), "the first login offers a PIN: " + BoxText(pin));
            Click(OnUi(() => Find<Resco.UIElements.Controls.UIElementPanelControl>(pin).Children.OfType<UIButton>().Last()));
            WaitFor(() => Application.OpenForms.OfType<MessageBoxForm>().Contains(pin) ? null : "answered", boxAwaited: true);
            var titles = Rows(home, "TitleColId");
            Console.WriteLine("  home rows: " + string.Join(" | ", titles));
            Check(titles.Count >= 2, "the home menu shows a group and its pages");
        }

        // After the login, Customers on the home menu lists the server's customers; a row opens its card.
        static void CustomersListShowsTheRowsAndARowOpensItsCard()
        {
            TapRow(View<HomeForm>(), "TitleColId", "Customers");
            var customers = Rows(WaitFor(() => View<ListForm>()), "FirstLineColId", "SecondLineColId");
            Console.WriteLine("  list rows: " + string.Join(" / ", customers));
            Check(customers.Count == 5 && customers.Contains("C00020 Trey Research | Chicago"), "the list shows the five customers");

            TapRow(View<ListForm>(), "FirstLineColId", "C00020 Trey Research");
            var fields = Rows(WaitFor(() => View<CardForm>()), "FirstLineColId", "SecondLineColId");
            Console.WriteLine("  card rows: " + string.Join(" / ", fields));
            Check(fields.Contains("City | Chicago"), "the card shows the customer's city");
        }

        /// <summary>The first command of the configuration dialog's menu: Save.</summary>
        static void Save()
        {
            OnUi(() => _Config.FindForm().Menu.MenuItems[0].PerformClick());
        }

        // ---- driving the window ----

        /// <summary>The view of the given type shown in one of the program's forms, or null.</summary>
        static T View<T>() where T : Control
        {
            return OnUi(() => Application.OpenForms.Cast<Form>().Select(f => Find<T>(f)).FirstOrDefault(v => v != null && v.Visible));
        }

        static T Find<T>(Control parent) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                var found = c as T ?? Find<T>(c);
                if (found != null)
                    return found;
            }
            return null;
        }

        static T Field<T>(object owner, string name)
        {
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                    return (T)field.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        static void Type(Control view, string textBox, string text)
        {
            Field<UITextBox>(view, textBox).Text = text;
        }

        /// <summary>
        /// A tap on a drawn element: mouse down and up at its centre, where it shows on the control that hosts it (its
        /// content scrolled by the mouse wheel until the element is in view).
        /// </summary>
        static void Click(UIElement element)
        {
            OnUi(() =>
            {
                var panel = (Control)Property(Property(element, "Host"), "HostControl");
                for (int wheel = 0; wheel < 50; wheel++)
                {
                    var bounds = (System.Drawing.Rectangle)Property(element, "HostBounds");
                    int y = panel.PointToScreen(new System.Drawing.Point(0, bounds.Y + bounds.Height / 2 - ((System.Drawing.Point)Property(panel, "ScrollOrigin")).Y)).Y;
                    var visible = VisibleOnScreen(panel);
                    if (y >= visible.Top && y < visible.Bottom)
                        break;
                    Invoke(panel, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 1, 1, y < visible.Top ? 120 : -120));
                }
                Control host;
                var point = ShownAt(element, true, out host);
                TapAt(host, point, element.GetType().Name + " " + element.Text);
            });
        }

        /// <summary>
        /// The element's centre (or its top left corner) on the control that hosts it, the content scrolled as it
        /// shows; the element must be the one at that point there (none over it).
        /// </summary>
        static System.Drawing.Point ShownAt(UIElement element, bool centre, out Control host)
        {
            host = (Control)Property(Property(element, "Host"), "HostControl");
            var bounds = (System.Drawing.Rectangle)Property(element, "HostBounds");
            var scroll = (System.Drawing.Point)Property(host, "ScrollOrigin");
            var point = centre ? new System.Drawing.Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2) : new System.Drawing.Point(bounds.X + 1, bounds.Y + 1);
            var hit = typeof(Resco.UIElements.Controls.UIElementControl).GetMethod("HitTest", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(host, new object[] { point - (System.Drawing.Size)scroll });
            Check(hit == element, element.GetType().Name + " " + element.Text + " is the element at " + point + " on its host: " + (hit as UIElement)?.Text);
            return point - (System.Drawing.Size)scroll;
        }

        /// <summary>
        /// A user's tap at the point of the control (its client coordinates): the point must show on the screen inside
        /// its window's client area and hit the control there (from the form down); then mouse down and up on it.
        /// </summary>
        static void TapAt(Control control, System.Drawing.Point point, string what)
        {
            CheckShown(control, point, what);
            var args = new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0);
            Invoke(control, "OnMouseDown", args);
            Invoke(control, "OnMouseUp", args);
        }

        /// <summary>
        /// Fails unless the point of the control (its client coordinates) shows on the screen inside its window and
        /// inside each control that holds it, with no other control over it there.
        /// </summary>
        static void CheckShown(Control control, System.Drawing.Point point, string what)
        {
            var screen = control.PointToScreen(point);
            Check(VisibleOnScreen(control).Contains(screen), what + " shows on the screen inside its window: " + screen + " is outside " + string.Join(" in ", Ancestors(control).Select(c => c.GetType().Name + " " + c.RectangleToScreen(c.ClientRectangle))));
            Control hit = control.FindForm() ?? control.TopLevelControl;
            for (Control next = hit; next != null; next = hit.Controls.Cast<Control>().FirstOrDefault(c => c.Visible && c.Bounds.Contains(hit.PointToClient(screen))))
                hit = next;
            Check(hit == control, what + " is the control at " + screen + ": " + hit.GetType().Name);
        }

        /// <summary>Fails unless the image shows a mark: a pixel that is not transparent (a blank placeholder has none).</summary>
        static void CheckDrawn(System.Drawing.Image image, string what)
        {
            var bitmap = image as System.Drawing.Bitmap;
            Check(bitmap != null && OnUi(() => Enumerable.Range(0, bitmap.Width * bitmap.Height).Any(i => bitmap.GetPixel(i % bitmap.Width, i / bitmap.Width).A > 0)), what + " shows a mark");
        }

        /// <summary>The part of the control's client area that shows on the screen: inside each control that holds it.</summary>
        static System.Drawing.Rectangle VisibleOnScreen(Control control)
        {
            var visible = Screen.PrimaryScreen.Bounds;
            foreach (var c in Ancestors(control))
                visible.Intersect(c.RectangleToScreen(c.ClientRectangle));
            return visible;
        }

        static IEnumerable<Control> Ancestors(Control control)
        {
            for (var c = control; c != null; c = c.Parent)
                yield return c;
        }

        /// <summary>A tap at the cell's point (x, y from the cell's left and top; -1 its middle) on the list, where it shows.</summary>
        static void TapCell(AdvancedList list, int row, int cell, int x = -1, int y = -1)
        {
            var bounds = list.GetCellBounds(row, cell);
            var point = new System.Drawing.Point(bounds.X + (x < 0 ? bounds.Width / 2 : x), bounds.Y + (y < 0 ? bounds.Height / 2 : y));
            Check(bounds.Height > 0 && list.ClientRectangle.Contains(point), "the cell " + cell + " of row " + row + " shows on the list: " + bounds);
            var rowAt = new object[] { point.Y, 0 };
            Check((int)typeof(AdvancedList).GetMethod("RowAt", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, rowAt) == row, "the row " + row + " is at " + point);
            var template = list.DataRows[row].Template;
            var hit = (Cell)typeof(AdvancedList).GetMethod("CellAt", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, new object[] { list.DataRows[row], list.GetCellBounds(row, -1), point });
            Check(hit == template.CellTemplates[cell], "the cell " + template.CellTemplates[cell].Name + " of row " + row + " is the one at " + point + ": " + hit?.Name);
            TapAt(list, point, "the list's row " + row);
        }

        /// <summary>
        /// A tap on the first row of the view's list whose column shows the text: mouse down and up at the middle of
        /// that column's cell on the list, scrolled into view.
        /// </summary>
        static void TapRow(Control view, string column, string text)
        {
            NoBox();
            OnUi(() =>
            {
                Check(view != null, "the view with the row shows");
                var list = Find<AdvancedList>(view);
                int index = list.DataRows.Cast<Row>().ToList().FindIndex(r => (string)r[column] == text);
                Check(index >= 0, "a row shows " + text);
                list.EnsureVisible(index);
                var cells = list.DataRows[index].Template.CellTemplates;
                // A card row's cells take their columns by place: its first cell shows the caption.
                var cell = cells.FirstOrDefault(c => c.CellSource.ColumnName == column) ?? cells[0];
                var bounds = list.GetCellBounds(index, cells.IndexOf(cell));
                TapCell(list, index, cells.IndexOf(cell), Math.Min(bounds.Width, list.ClientSize.Width - bounds.X) / 2);
            });
        }

        /// <summary>The rows of the view's list, each its columns joined by " | ", once it has any.</summary>
        static List<string> Rows(Control view, params string[] columns)
        {
            return WaitFor(() =>
            {
                var rows = Find<AdvancedList>(view).DataRows.Cast<Row>().Select(r => string.Join(" | ", columns.Select(c => r[c]))).ToList();
                return rows.Count > 0 ? rows : null;
            });
        }

        static object Property(object owner, string name)
        {
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var property = type.GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (property != null)
                    return property.GetValue(owner, null);
            }
            foreach (var itf in owner.GetType().GetInterfaces())
            {
                var property = itf.GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (property != null)
                    return property.GetValue(owner, null);
            }
            throw new MissingMemberException(owner.GetType().Name, name);
        }

        static void Invoke(object owner, string method, params object[] args)
        {
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var m = type.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, args.Select(a => a.GetType()).ToArray(), null);
                if (m != null)
                {
                    m.Invoke(owner, args);
                    return;
                }
            }
            throw new MissingMethodException(owner.GetType().Name, method);
        }

        static T OnUi<T>(Func<T> func)
        {
            return _MainForm == null || !_MainForm.InvokeRequired ? func() : (T)_MainForm.Invoke(func);
        }

        static void OnUi(Action action)
        {
            OnUi(() => { action(); return 0; });
        }

        /// <summary>
        /// Clicks and waits for what the click shows; a click lost while the window still redraws after its last work is
        /// clicked again, as a user would (three tries), not while the program's work runs under its progress (the program
        /// refuses a second action then with a box).
        /// </summary>
        static T ClickUntilShown<T>(Action click, Func<T> shown, bool boxAwaited = false) where T : class
        {
            for (int tries = 0; ; tries++)
            {
                if (OnUi(shown) == null && !AldeLin.Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress)
                    click();
                try { return WaitFor(shown, tries < 2 ? 10 : 30, boxAwaited); }
                catch (TimeoutException) when (tries < 2) { }
            }
        }

        /// <summary>Waits for the probe to find something; a box shown meanwhile fails the wait unless the box is awaited.</summary>
        static T WaitFor<T>(Func<T> probe, int seconds = 30, bool boxAwaited = false) where T : class
        {
            T result = null;
            WaitFor(probe, r => result = r, true, seconds, boxAwaited);
            return result;
        }

        static void WaitFor<T>(Func<T> probe, Action<T> found, bool onUi, int seconds = 30, bool boxAwaited = false) where T : class
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < seconds)
            {
                T result = onUi ? OnUi(probe) : probe();
                if (result != null)
                {
                    found(result);
                    return;
                }
                if (_ProgramError != null)
                    throw new Exception("the program stopped", _ProgramError);
                if (!boxAwaited && _MainForm != null)
                    NoBox();
                Thread.Sleep(200);
            }
            throw new TimeoutException("waited " + seconds + " s in vain");
        }

        /// <summary>Fails when a box is shown that the test did not await (the runner answers only the boxes it expects).</summary>
        static void NoBox()
        {
            var box = OnUi(() => Application.OpenForms.OfType<MessageBoxForm>().FirstOrDefault());
            if (box != null)
                throw new Exception("a box the test did not expect: " + OnUi(() => box.Text) + ": " + BoxText(box));
        }

        static string BoxText(MessageBoxForm box)
        {
            return OnUi(() => Field<UILabel>(box, "_MessageLabel").Text).Replace("\n", " ");
        }
    }

    /// <summary>The ERP server stand-in (stubs/ErpServer) on a free port of this machine, over a copy of its data folder.</summary>
    sealed class ErpStandIn : IDisposable
    {
        private Process _Process;
        private string _Data;
        public int Port { get; private set; }
        /// <summary>The lines the stand-in printed: one per call, with a read's filters and bookmark.</summary>
        public readonly List<string> Log = new List<string>();
        public string Data { get { return _Data; } }

        /// <summary>Starts the stand-in on a copy of its data, which prepare (given the copy's folder) may change first.</summary>
        public static ErpStandIn Start(Action<string> prepare = null)
        {
            // The checkout is the working directory or holds the test's folder.
            string root = Environment.CurrentDirectory;
            if (!File.Exists(Path.Combine(root, "AldeLin.sln")))
                root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "AldeLin.sln")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            var erp = new ErpStandIn { _Data = Path.Combine(Path.GetTempPath(), "aldelin-wince-erp-" + Guid.NewGuid().ToString("N")) };
            CopyDirectory(Path.Combine(root, "stubs", "ErpServer", "data"), erp._Data);
            if (prepare != null)
                prepare(erp._Data);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            erp.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Built for this run alone: another run (another checkout, other sources) building into a shared folder
            // at the same time would hand this run its stand-in or a half-written build.
            string build = erp._Data + "-build";
            using (var builder = Process.Start(new ProcessStartInfo("dotnet", string.Format("build \"{0}\" --artifacts-path \"{1}\" -v q -nologo",
                Path.Combine(root, "stubs", "ErpServer"), build)) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                builder.StandardOutput.ReadToEnd();
                builder.WaitForExit();
            }
            var info = new ProcessStartInfo("dotnet", string.Format("\"{0}\" {1} \"{2}\"",
                Directory.GetFiles(Path.Combine(build, "bin"), "ErpServer.dll", SearchOption.AllDirectories).First(), erp.Port, erp._Data))
            { UseShellExecute = false, RedirectStandardOutput = true };
            erp._Info = info;
            erp.Run();
            return erp;
        }

        private ProcessStartInfo _Info;

        private void Run()
        {
            _Process = Process.Start(_Info);
            var ready = new ManualResetEvent(false);
            _Process.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null)
                    return;
                Console.WriteLine("  erp: " + e.Data);
                lock (Log)
                    Log.Add(e.Data);
                if (e.Data.Contains("listening"))
                    ready.Set();
            };
            _Process.BeginOutputReadLine();
            if (!ready.WaitOne(TimeSpan.FromMinutes(3)))
                throw new TimeoutException("the ERP stand-in did not start");
        }

        /// <summary>Stops the stand-in, lets the data folder be changed and starts it again on its port (it reads its data at its start).</summary>
        public void Restart(Action<string> changeData)
        {
            _Process.Kill();
            _Process.WaitForExit();
            changeData(_Data);
            Run();
        }

        /// <summary>The text of the table's file in the stand-in's data folder, as the stand-in last wrote it.</summary>
        public string Table(string name)
        {
            return File.ReadAllText(Path.Combine(_Data, "tables", name + ".xml")).Replace("\r\n", "\n");
        }

        private static void CopyDirectory(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (var dir in Directory.GetDirectories(from))
                CopyDirectory(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        public void Dispose()
        {
            if (!_Process.HasExited)
                _Process.Kill();
            Directory.Delete(_Data, true);
            Directory.Delete(_Data + "-build", true);
        }
    }
}
