// The host's part of the Android start: the activity manager stand-in creates MainActivity, runs its lifecycle
// (OnCreate, OnStart, OnResume) and the screen stand-in prints what it shows. Lines read from the input then act
// on the screen as a user would: "tap <text>", "type <field>=<text>", "press <key>" (an Android Keycode name),
// "scan <code>" (the device scanner's broadcast, as the app's default scanner settings receive it), "nfc" (the
// NFC tag that NFC_TAG_FILE holds comes into the field), "camera <file>" / "pick <file>" (the open camera takes, or
// the open file picker picks, that image file of this machine), "draw <x>,<y> <x>,<y> ..." (a finger's stroke on
// the touch pad shown, e.g. the signature's),
// "trigger" (the handheld RFID reader's trigger, Zebra's or TSL's stand-in device, held for a second),
// "rfid <EPC#count#RSSI,...>" (the tags the device's own RFID reader broadcasts), "keys <text>" (a keyboard-wedge
// scanner types the text, "\n" for Enter), "background <seconds>" (the app goes to the background and comes back),
// "contact <name>" (the open contact picker picks that device contact), "calendar" (lists the device calendar's
// entries), "calendar <title>" (taps that entry's link to the app);
// the screen is printed again after each. The input's end closes the activity.
using System;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Views;

namespace AndroidStart
{
    public static class Program
    {
        public static void Main()
        {
            ActivityHost.Launch<AldeLin.MainActivity>();
            // the work the start posted to the UI thread (the login page's loading) runs before the screen is read
            Screen.WaitFor(() => false, 2000);
            Console.Write(Screen.Dump());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] command = line.Trim().Split(' ', 2);
                string argument = command.Length > 1 ? command[1] : "";
                try
                {
                    switch (command[0])
                    {
                        case "tap": Screen.Tap(argument); break;
                        case "type":
                            string[] field = argument.Split('=', 2);
                            Screen.Type(field[0], field[1]);
                            break;
                        case "press": Screen.Press(Enum.Parse<Keycode>(argument, true)); break;
                        case "keys": Screen.TypeKeys(argument.Replace("\\n", "\n")); break;
                        case "nfc": ActivityHost.NfcTagInField(); break;
                        case "camera": ActivityHost.TakePicture(argument); break;
                        case "pick": ActivityHost.PickFile(argument); break;
                        case "contact": ActivityHost.PickContact(argument); break;
                        case "draw": Screen.Draw(argument.Split(' ').Select(p => p.Split(',')).Select(p => (float.Parse(p[0], CultureInfo.InvariantCulture), float.Parse(p[1], CultureInfo.InvariantCulture))).ToArray()); break;
                        case "scan": Application.Context.SendBroadcast(new Android.Content.Intent(AldeLin.Constants.SETTING_BARCODE_DEVICE_SPEC_ACTION_DEFAULT).PutExtra(AldeLin.Constants.SETTING_BARCODE_DEVICE_SPEC_DATAID_DEFAULT, argument)); break;
                        case "trigger": var zebra = new Com.Zebra.Rfid.Api3.Readers(Application.Context, Com.Zebra.Rfid.Api3.ENUM_TRANSPORT.ServiceSerial).AvailableRFIDReaderList; foreach (var r in zebra) r.RFIDReader.PressTrigger(); TechnologySolutions.Rfid.AsciiProtocol.Platforms.StandInTransport.PressTrigger(); Screen.WaitFor(() => false, 1000); foreach (var r in zebra) r.RFIDReader.ReleaseTrigger(); TechnologySolutions.Rfid.AsciiProtocol.Platforms.StandInTransport.ReleaseTrigger(); break;
                        case "rfid": Application.Context.SendBroadcast(new Android.Content.Intent(AldeLin.RFID.BarcodeReaderHandlerRFIDDeviceSpecific.SETTING_RFID_DEVICE_SPEC_ACTION).PutExtra(AldeLin.RFID.BarcodeReaderHandlerRFIDDeviceSpecific.SETTING_RFID_DEVICE_SPEC_DATAID, argument)); break;
                        case "notify": string[] push = argument.Split('|', 2); Firebase.Messaging.FirebaseMessagingService.Deliver<AldeLin.PushNotification.FirebaseNotificationService>(new Firebase.Messaging.RemoteMessage(new System.Collections.Generic.Dictionary<string, string> { ["message"] = push[0], ["pushData"] = push.Length > 1 ? push[1] : "" })); break;
                        case "calendar": if (argument == "") ActivityHost.CalendarEvents().ForEach(e => Console.WriteLine("calendar entry: " + e)); else ActivityHost.OpenCalendarEvent(argument); break;
                        case "background": ActivityHost.Background(TimeSpan.FromSeconds(double.Parse(argument, CultureInfo.InvariantCulture))); break;
                        default: continue;
                    }
                }
                catch (Exception exc)
                {
                    Console.WriteLine("cannot " + line + ": " + exc.Message);
                    continue;
                }
                // what the action started (a login, a download) shows before the screen is read again
                Screen.WaitFor(() => false, 3000);
                Console.Write(Screen.Dump());
            }
            ActivityHost.Shutdown();
        }
    }
}
