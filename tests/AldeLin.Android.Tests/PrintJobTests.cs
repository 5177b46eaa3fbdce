using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AldeLin.Resources.Strings;
using Android.App;
using Xunit;

namespace AldeLin.Android.Tests
{
    /// <summary>
    /// A network label printer on this machine: a listener on a free 127.0.0.1 port that keeps what each
    /// connection sends.
    /// </summary>
    internal sealed class NetworkPrinter : IDisposable
    {
        private readonly TcpListener _Listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<string> _Jobs = new List<string>();

        public NetworkPrinter()
        {
            _Listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)_Listener.LocalEndpoint).Port;

        public string[] Jobs { get { lock (_Jobs) return _Jobs.ToArray(); } }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    using (var client = _Listener.AcceptTcpClient())
                    using (var received = new MemoryStream())
                    {
                        client.GetStream().CopyTo(received);
                        lock (_Jobs) _Jobs.Add(Encoding.UTF8.GetString(received.ToArray()));
                    }
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        public void Dispose() => _Listener.Stop();
    }

    /// <summary>
    /// Printing: a network printer is added in the app settings; a customer's card prints its label from the
    /// configuration's ZPL template to it, as many copies as asked.
    /// </summary>
    public class PrintJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;
        private readonly NetworkPrinter _Printer = new NetworkPrinter();

        public PrintJobTests()
        {
            _Server = new ErpServerFixture();
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Printer.Dispose();
            _Server.Dispose();
        }

        /// <summary>The printers' list of the app settings.</summary>
        private static void OpenPrinters()
        {
            Screen.Tap("MainMenu");
            Screen.Tap(Strings.MENU_APP_SETTINGS);
            Screen.Tap(Strings.PRINT_PRINTER_CONFIGURATION);
            Assert.True(Screen.WaitForText("title: " + Strings.PRINT_PRINTERS), Screen.Dump());
        }

        /// <summary>Add printer: a network printer at the address and port, saved.</summary>
        private static void AddNetworkPrinter(string name, int port)
        {
            Screen.Tap(Strings.PRINT_ADD_PRINTER);
            Screen.Type(Strings.PRINT_NAME, name);
            Screen.Tap(Strings.PRINT_BLUETOOTH);
            Screen.Tap(Strings.PRINT_NETWORK);
            Screen.Type(Strings.PRINT_IP, "127.0.0.1");
            Screen.Type(Strings.PRINT_PORT, port.ToString());
            Screen.Tap(Strings.MENU_SAVE);
            Assert.True(Screen.WaitForText("row: " + name + " |"), Screen.Dump());
        }

        /// <summary>Close on the printers, OK on the settings; the Customers list and C00020's card.</summary>
        private static void CloseTheSettingsAndOpenTreyResearch()
        {
            Screen.Tap(Strings.CLOSE_BUTTON_TEXT);
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            Screen.Tap("Customers");
            Assert.True(Screen.WaitForText("row: C00020 Trey Research"), Screen.Dump());
            Screen.Tap("C00020 Trey Research");
            Assert.True(Screen.WaitForText("row: Contact |"), Screen.Dump());
        }

        [Fact]
        public void ACardPrintsItsLabelToTheNetworkPrinter()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME print", _Server.Port);
            OpenPrinters();
            AddNetworkPrinter("Label printer", _Printer.Port);
            CloseTheSettingsAndOpenTreyResearch();
            Screen.Tap("Print label");
            // the print quantity: the printer (the only one) and how many copies
            Assert.True(Screen.WaitForText("title: " + Strings.PRINT_PRINTER_SETTINGS), Screen.Dump());
            if (SessionManager.Instance.PrinterManager.Printers[0].Name != "Label printer")
            {
                Screen.Tap(SessionManager.Instance.PrinterManager.Printers[0].Name);
                Screen.Tap("Label printer");
            }
            Assert.True(Screen.WaitForText("button: Label printer"), Screen.Dump());
            Screen.Type(Strings.PRINT_PRINTERS, "2");
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => _Printer.Jobs.Length == 1), Screen.Dump());
            Assert.Equal("^XA\n^FO50,50^A0N,40,40^FDC00020^FS\n^FO50,100^A0N,30,30^FDTrey Research^FS\n^FO50,140^A0N,30,30^FDChicago^FS\n"
                + "^FO50,180^BCN,80,Y,N,N^FDC00020^FS\n^PQ2\n^XZ\n", _Printer.Jobs[0]);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
        }
    
        /// <summary>
        /// Printers are added, edited and deleted in the settings; the list holds after the app starts again, and the
        /// printer chosen in the print dialog is offered first the next time.
        /// </summary>
        [Fact]
        public void PrintersAreEditedDeletedAndKeptForTheNextStart()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME printers", _Server.Port);
            OpenPrinters();
            AddNetworkPrinter("Front desk", 9100);
            AddNetworkPrinter("Back office", 9101);
            AddNetworkPrinter("Store", _Printer.Port);

            // a tap on a printer edits it: the dialog shows its settings
            Screen.Tap("Front desk");
            Assert.True(Screen.WaitForText("title: " + Strings.PRINT_PRINTER_SETTINGS + ": Front desk"), Screen.Dump());
            Assert.Contains("entry " + Strings.PRINT_PORT + ": [9100]", Screen.Dump());
            Screen.Type(Strings.PRINT_PORT, "9102");
            Screen.Tap(Strings.MENU_SAVE);
            Assert.True(Screen.WaitFor(() => !Screen.Dump().Contains("title: " + Strings.PRINT_PRINTER_SETTINGS)), Screen.Dump());

            // the delete icon of a row asks first
            Screen.Tap("Back office/##RES##delete");
            Assert.True(Screen.WaitForText(Strings.DELETE_QUESTION), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => !Screen.Dump().Contains("row: Back office")), Screen.Dump());
            Screen.Tap(Strings.CLOSE_BUTTON_TEXT);
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());

            // the app closes and starts again: the printers are there as they were left
            LoginJobTests.RestartAndLogInAgain();
            OpenPrinters();
            Assert.Contains("row: Store |", Screen.Dump());
            Assert.DoesNotContain("row: Back office", Screen.Dump());
            Screen.Tap("Front desk");
            Assert.True(Screen.WaitForText("entry " + Strings.PRINT_PORT + ": [9102]"), Screen.Dump());
            Screen.Tap(Strings.CLOSE_BUTTON_TEXT);
            Screen.Tap(Strings.CLOSE_BUTTON_TEXT);
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());

            // the printer chosen in the print dialog gets the label, and the dialog offers it first the next time
            Screen.Tap("Sales");
            Screen.Tap("Customers");
            Assert.True(Screen.WaitForText("row: C00020 Trey Research"), Screen.Dump());
            Screen.Tap("C00020 Trey Research");
            Assert.True(Screen.WaitForText("row: Contact |"), Screen.Dump());
            Screen.Tap("Print label");
            Assert.True(Screen.WaitForText("title: " + Strings.PRINT_PRINTER_SETTINGS), Screen.Dump());
            Screen.Tap(SessionManager.Instance.PrinterManager.Printers[0].Name);
            Screen.Tap("Store");
            Assert.True(Screen.WaitForText("button: Store"), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => _Printer.Jobs.Length == 1), Screen.Dump());
            Assert.Contains("^FDTrey Research^FS", _Printer.Jobs[0]);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            Screen.Tap("Print label");
            Assert.True(Screen.WaitForText("title: " + Strings.PRINT_PRINTER_SETTINGS), Screen.Dump());
            Assert.Contains("button: Store", Screen.Dump());
        }

        /// <summary>A printer renamed to the name of another is refused, and keeps its entry.</summary>
        [Fact]
        public void APrinterRenamedToATakenNameIsRefusedAndKept()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME printer names", _Server.Port);
            OpenPrinters();
            AddNetworkPrinter("Front desk", 9100);
            AddNetworkPrinter("Store", 9101);

            Screen.Tap("Front desk");
            Assert.True(Screen.WaitForText("title: " + Strings.PRINT_PRINTER_SETTINGS + ": Front desk"), Screen.Dump());
            Screen.Type(Strings.PRINT_NAME, "Store");
            Screen.Tap(Strings.MENU_SAVE);
            Assert.True(Screen.WaitForText(Strings.PRINT_NAME_ALREADY_EXISTS), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Screen.Tap(Strings.CLOSE_BUTTON_TEXT);
            Screen.Tap(Strings.CLOSE_BUTTON_TEXT);
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());

            OpenPrinters();
            Assert.Contains("row: Front desk |", Screen.Dump());
            Assert.Contains("row: Store |", Screen.Dump());
        }
    
        /// <summary>
        /// A Bluetooth printer: one the host lists (its stand-in writes what it receives to a file) is found by Search,
        /// chosen and saved; the label printed on it lands in that file.
        /// </summary>
        [Fact]
        public void ALabelPrintsOnABluetoothPrinterTheHostLists()
        {
            string folder = Path.Combine(Path.GetTempPath(), "aldelin-bt-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string devices = Path.Combine(folder, "devices"), output = Path.Combine(folder, "printer.out");
            File.WriteAllText(devices, "Zebra ZQ520,AC:3F:A4:10:20:30,file:" + output + "\n");
            string before = Environment.GetEnvironmentVariable("ALDELIN_BLUETOOTH_FILE");
            Environment.SetEnvironmentVariable("ALDELIN_BLUETOOTH_FILE", devices);
            try
            {
                LoginJobTests.LogInToTheHomeMenu("ACME bluetooth", _Server.Port);
                OpenPrinters();
                Screen.Tap(Strings.PRINT_ADD_PRINTER);
                Screen.Type(Strings.PRINT_NAME, "Belt printer");
                Screen.Tap(Strings.PRINT_SEARCH);
                Assert.True(Screen.WaitForText("(Zebra ZQ520)"), Screen.Dump());
                Screen.Type("picker", "Zebra ZQ520");
                Screen.Tap(Strings.MENU_SAVE);
                Assert.True(Screen.WaitForText("row: Belt printer |"), Screen.Dump());
                CloseTheSettingsAndOpenTreyResearch();
                Screen.Tap("Print label");
                Assert.True(Screen.WaitForText("title: " + Strings.PRINT_PRINTER_SETTINGS), Screen.Dump());
                if (SessionManager.Instance.PrinterManager.Printers[0].Name != "Belt printer")
                {
                    Screen.Tap(SessionManager.Instance.PrinterManager.Printers[0].Name);
                    Screen.Tap("Belt printer");
                }
                Screen.Tap(Strings.OK_BUTTON_TEXT);
                Assert.True(Screen.WaitFor(() => File.Exists(output) && File.ReadAllText(output).EndsWith("^XZ\n")), Screen.Dump());
                Assert.Contains("^FDC00020^FS\n^FO50,100^A0N,30,30^FDTrey Research^FS\n^FO50,140^A0N,30,30^FDChicago^FS", File.ReadAllText(output));
                Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            }
            finally
            {
                Environment.SetEnvironmentVariable("ALDELIN_BLUETOOTH_FILE", before);
            }
        }
    
        /// <summary>
        /// The print dialog's copies: a non-number shows the format error and keeps the dialog; zero closes it with
        /// nothing printed; a printer that does not answer shows the error.
        /// </summary>
        [Fact]
        public void ThePrintDialogRefusesANonNumberPrintsNothingForZeroAndShowsAnUnreachablePrinter()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME copies", _Server.Port);
            OpenPrinters();
            AddNetworkPrinter("Copies printer", _Printer.Port);
            int closedPort;
            using (var unused = new TcpListener(IPAddress.Loopback, 0))
            {
                unused.Start();
                closedPort = ((IPEndPoint)unused.LocalEndpoint).Port;
            }
            AddNetworkPrinter("Switched off", closedPort);
            CloseTheSettingsAndOpenTreyResearch();

            Screen.Tap("Print label");
            Assert.True(Screen.WaitForText("title: " + Strings.PRINT_PRINTER_SETTINGS), Screen.Dump());
            Screen.Type(Strings.PRINT_PRINTERS, "two");
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitForText(Strings.FORMAT_ERROR), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => !Screen.Dump().Contains(Strings.FORMAT_ERROR)), Screen.Dump());
            Assert.Contains("title: " + Strings.PRINT_PRINTER_SETTINGS, Screen.Dump());
            Screen.Type(Strings.PRINT_PRINTERS, "0");
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());

            Screen.Tap("Print label");
            Assert.True(Screen.WaitForText("title: " + Strings.PRINT_PRINTER_SETTINGS), Screen.Dump());
            Screen.Tap(SessionManager.Instance.PrinterManager.Printers[0].Name);
            Screen.Tap("Switched off");
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitForText("title: " + Strings.ERROR_TITLE), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            Assert.Empty(_Printer.Jobs);
        }

        /// <summary>Offline: the offline Items (the local database) and 1896-S's card.</summary>
        internal static void GoOfflineAndOpenTheAthensDesk()
        {
            GoOfflineAndOpen("Items", "1896-S Athens Desk", "row: Description | Athens Desk");
        }

        /// <summary>Goes offline and opens the row's card from the offline Inventory page; the card shows the text.</summary>
        internal static void GoOfflineAndOpen(string page, string row, string cardText)
        {
            // the switch runs as the app's one background work: the user starts it once the start-up work is over (else the
            // start is refused and nothing shows)
            LoginJobTests.WaitForTheStartUp();
            Screen.Tap("AppMainMenu");
            Screen.Tap(Strings.MENU_GO_OFFLINE);
            Assert.True(Screen.WaitForText(Strings.OFFLINE_DOWNLOAD_DATA_REFRESH), Screen.Dump());
            Screen.Tap(Strings.NO_BUTTON_TEXT);
            Assert.True(Screen.WaitForText("image: IsOfflineImage"), Screen.Dump());
            Screen.Tap("Inventory");
            Assert.True(Screen.WaitForText("row: Inventory | Items"), Screen.Dump());
            Screen.Tap(page);
            Assert.True(Screen.WaitForText("row: " + row), Screen.Dump());
            Screen.Tap(row);
            Assert.True(Screen.WaitForText(cardText), Screen.Dump());
        }

        /// <summary>
        /// Offline, an item's card prints its HTML sheet: the configuration's HTML template filled with the item's
        /// values (HTML encoded) goes to the device's viewer.
        /// </summary>
        [Fact]
        public void AnOfflineItemPrintsItsHtmlSheetToTheViewer()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME html", _Server.Port);
            GoOfflineAndOpenTheAthensDesk();
            int viewed;
            lock (ActivityHost.Viewed) viewed = ActivityHost.Viewed.Count;
            Screen.Tap("Print item sheet");
            Assert.True(Screen.WaitFor(() => { lock (ActivityHost.Viewed) return ActivityHost.Viewed.Count > viewed; }), Screen.Dump());
            string file;
            lock (ActivityHost.Viewed) file = new Uri(ActivityHost.Viewed[viewed].Data.ToString()).LocalPath;
            Assert.Equal("<html>\n<body>\n<h1>Description: Athens Desk</h1>\n<p>No.: 1896-S</p>\n<p>Unit Price: 1,000.80</p>\n"
                + "<p>Inventory: 12</p>\n</body>\n</html>\n", File.ReadAllText(file));
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
        }

        /// <summary>Offline, an item's card prints its ZPL label to the network printer.</summary>
        [Fact]
        public void AnOfflineItemPrintsItsLabelToTheNetworkPrinter()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME offline label", _Server.Port);
            OpenPrinters();
            AddNetworkPrinter("Item printer", _Printer.Port);
            Screen.Tap(Strings.CLOSE_BUTTON_TEXT);
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            GoOfflineAndOpenTheAthensDesk();
            Screen.Tap("Print item label");
            Assert.True(Screen.WaitForText("title: " + Strings.PRINT_PRINTER_SETTINGS), Screen.Dump());
            if (SessionManager.Instance.PrinterManager.Printers[0].Name != "Item printer")
            {
                Screen.Tap(SessionManager.Instance.PrinterManager.Printers[0].Name);
                Screen.Tap("Item printer");
            }
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => _Printer.Jobs.Length == 1), Screen.Dump());
            Assert.Equal("^XA\n^FO50,50^A0N,40,40^FD1896-S^FS\n^FO50,100^A0N,30,30^FDAthens Desk^FS\n^FO50,140^A0N,30,30^FD1,000.80^FS\n"
                + "^FO50,180^BCN,80,Y,N,N^FD1896-S^FS\n^PQ1\n^XZ\n", _Printer.Jobs[0]);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
        }
    }
}
