// Stand-in for the TSL RFID SDK's Android lifecycle interface (TechnologySolutions.Rfid.AsciiProtocol.Extensions):
// what follows the host activity's pause and resume, as AldeLin.Android's TSLConnectionHelperAndroid does for its
// transport manager.
namespace TechnologySolutions.Rfid.AsciiProtocol.Extensions
{
    public interface IAndroidLifecycle
    {
        void OnPause();

        void OnResume(Android.Content.Context context);
    }
}
