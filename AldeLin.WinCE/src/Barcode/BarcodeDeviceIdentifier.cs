/*
 * Chooses which barcode reader class to use on this device and holds one handler built from it. On
 * the first read of ReaderHandler, GetReaderType reads the BarcodeSDKType setting, and a known
 * vendor name maps straight to a reader type. With no setting or an unknown name, it runs a set of
 * probes and takes the type of the first one that answers true. Most probes match the lowercased
 * OEM string from SystemParametersInfo against a vendor substring or prefix, and one checks
 * whether a vendor DLL loads. The result is cached, including null, so detection runs only once.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using AldeLin.Barcode.BarcodeReaderDevice;
using AldeLin.Utils;

namespace AldeLin.Barcode
{
    /// <summary>
    /// This contains a constant identifying what barcode device wwe have.
    /// </summary>
    /// <remarks>
    /// This actually doesn't belong here - it belongs in the particular barcode provider,
    /// but provider is created from ReaderHandle, so if we internalize this ReaderHandle
    /// in the provider level, the provider have to know who create it and who manages it.
    /// </remarks>
    public static class BarcodeDeviceIdentifier
    {
    	/// <summary>
    	/// These constants are the values accepted in the BarcodeSDKType setting. The switch
    	/// compares them exactly, so a setting of "psion" in lower case matches nothing and falls
    	/// through to probing.
    	/// </summary>
    	private const string OEM_SYMBOL = "MOTOROLA_SYMBOL";
		private const string OEM_PSION = "PSION";
        private const string OEM_CIPHERLAB = "CIPHERLAB";
        private const string OEM_INTERMEC = "INTERMEC";
        private const string OEM_M3 = "M3";
        private const string OEM_CASIO = "CASIO";
        private const string OEM_DATALOGIC = "DATALOGIC";
        private const string OEM_DELFI = "DELFI";
		private const string OEM_CHD = "CHD";
    	private const string OEM_UNITECH = "UNITECH";
        private const string OEM_HONEYWELL = "HONEYWELL";
        private const string OEM_INGENICO = "INGENICO";

		/// <summary>
		/// Returns the container class instance with reader data.
		/// </summary>
        public static BarcodeReaderHandlerDeviceSpecific ReaderHandler
        {
            // The handler is created on first access and reused afterwards. When GetReaderType finds
            // no reader for the device there is no handler (null), and the platform lists the
            // device-specific mode as not available.
            get
            {
                // A separate flag is needed because _ReaderHandler may legitimately stay null.
                // Without it, a device with no reader would repeat the whole detection on every
                // access.
                if (!_Initialized)
                {
                    Type readerType = GetReaderType();
                    _ReaderHandler = readerType != null ? new BarcodeReaderHandlerDeviceSpecific(readerType) : null;
					_Initialized = true;
                }
                return _ReaderHandler;
            }
        }

		private static bool _Initialized = false;
    	private static BarcodeReaderHandlerDeviceSpecific _ReaderHandler;
        private static Type GetReaderType()
        {
            Type ret = null;
        	// Settings is null without the program's config file (AppSettings): then the device is probed.
        	string DeviceType = AppSettings.Settings != null ? AppSettings.Settings["BarcodeSDKType"] : null;
            // A missing or empty setting skips the switch, and an unrecognised name leaves ret
            // null; in both cases the probes below decide.
            if (!string.IsNullOrEmpty(DeviceType))
            {
            	switch (DeviceType)
            	{
            		case OEM_SYMBOL:
            			ret = typeof (BarcodeReaderSymbol);
            			break;
            		case OEM_PSION:
            			ret = typeof (BarcodeReaderPsion);
            			break;
            		case OEM_CIPHERLAB:
            			ret = typeof (BarcodeReaderCipherLab);
            			break;
            		case OEM_INTERMEC:
            			ret = typeof (BarcodeReaderIntermec);
            			break;
            		case OEM_M3:
            			ret = typeof (BarcodeReaderM3);
            			break;
            		case OEM_CASIO:
            			ret = typeof (BarcodeReaderCasio);
            			break;
            		case OEM_DATALOGIC:
            			ret = typeof (BarcodeReaderDatalogic);
            			break;
            		case OEM_DELFI:
            			ret = typeof (BarcodeReaderDelfi);
            			break;
					case OEM_CHD:
            			ret = typeof(BarcodeReaderCHD);
						break;
                    case OEM_UNITECH:
                        ret = typeof(BarcodeReaderUnitech);
			            break;
                    case OEM_HONEYWELL:
                        ret = typeof(BarcodeReaderHoneywell);
                        break;
                    case OEM_INGENICO:
                        ret = typeof(BarcodeReaderIngenico);
                        break;
            	}
            }
            if (ret == null)
            {
                // The first probe returning true wins, and later probes are not called. Some
                // probes overlap: an OEM string beginning with "pointmobile" passes both the CHD
                // and the Delfi probe, so the entry reached first decides the type.
                Dictionary<Func<bool>, Type> dictionary = GetDeviceIdentifierDictionary();
                
                foreach (KeyValuePair<Func<bool>, Type> keyValuePair in dictionary)
                {
                    if(keyValuePair.Key())
                    {
                        ret = keyValuePair.Value;
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Each probe is a method group converted to Func&lt;bool&gt;, so nothing runs until
        /// GetReaderType invokes it. Every OEM-based probe calls GetOemInfo again rather than
        /// sharing one result.
        /// </summary>
        private static Dictionary<Func<bool>, Type> GetDeviceIdentifierDictionary()
        {
            var ret = new Dictionary<Func<bool>, Type>();
            ret.Add(IsHoneywellDevice, typeof(BarcodeReaderHoneywell));
            ret.Add(IsCipherLabDevice, typeof(BarcodeReaderCipherLab));
            ret.Add(IsIngenicoDevice, typeof(BarcodeReaderIngenico));
            ret.Add(IsIntermecDevice, typeof(BarcodeReaderIntermec));
            ret.Add(IsPsionDevice, typeof(BarcodeReaderPsion));
            ret.Add(IsSymbolDevice, typeof(BarcodeReaderSymbol));
            ret.Add(IsM3Device, typeof(BarcodeReaderM3));
            ret.Add(IsCasioDevice, typeof(BarcodeReaderCasio));
            ret.Add(IsDatalogicDevice, typeof(BarcodeReaderDatalogic));
            ret.Add(IsCHDDevice, typeof(BarcodeReaderCHD));
            ret.Add(IsDelfiDevice, typeof(BarcodeReaderDelfi));
            ret.Add(IsUnitechDevice, typeof(BarcodeReaderUnitech));

            return ret;
        }

        [DllImport("coredll.dll", EntryPoint = "SystemParametersInfo")]
        private static extern int SystemParametersInfo(
            int uiAction,
            int uiParam,
            string pvParam,
            int fWinIni
            );
          /// <summary>
          /// Used only by the Ingenico probe, which tests whether a vendor library is present.
          /// </summary>
          [DllImport("coredll.dll", EntryPoint = "LoadLibrary")]
        private static extern IntPtr LoadLibrary(String lpLibFileName);

        [DllImport("coredll.dll", EntryPoint = "SystemParametersInfo", SetLastError = true)]
        private static extern int SystemParametersInfoString(
            int uiAction,
            int uiParam,
          StringBuilder pvParam,
            int fWinIni);

		private static string GetOemInfo()
		{
			// The buffer's capacity, 256, is passed as its size. The text is lowercased so every
			// probe can compare against lowercase literals regardless of how the device reports
			// its name.
			StringBuilder oem = new StringBuilder(256);
			SystemParametersInfoString(0x0102, oem.Capacity, oem, 0);
			return oem.ToString().ToLower();
		} 
		private static bool IsSymbolDevice()
        {
			string oem = GetOemInfo();

			if (oem.IndexOf("motorola") >= 0)
				return true;
			
			if (oem.IndexOf("symbol") >= 0)
				return true;

            return false;
        }

        private static bool IsIngenicoDevice()
        {
            // A non-zero handle means IACUTIL.dll was found and loaded; the handle is only tested,
            // not kept.
            IntPtr handle = LoadLibrary("IACUTIL.dll");
            if(handle == IntPtr.Zero)
                return false;
            return true;
        }
        
        private static bool IsPsionDevice()
        {
			string oem = GetOemInfo();
			return (oem.IndexOf("psion") >= 0);
        }
        private static bool IsCipherLabDevice()
        {
            string oem = GetOemInfo();
			return (oem.IndexOf("cipherlab") >= 0);
        }
        private static bool IsIntermecDevice()
        {
            string oem = GetOemInfo();
            return (oem.IndexOf("intermec") >= 0);
        }
        private static bool IsM3Device()
        {
            string oem = GetOemInfo();
            // Any OEM string starting with "mc" counts as M3, for example "mc6200".
            return (oem.StartsWith("mc"));
        }
        private static bool IsCasioDevice()
        {

            string oem = GetOemInfo();
            // Casio also claims devices whose OEM string starts with "hp".
            return (oem.IndexOf("casio") >= 0) || (oem.StartsWith("hp"));
        }
        private static bool IsDatalogicDevice()
        {
            string oem = GetOemInfo();
            return (oem.StartsWith("datalogic"));
        }
        private static bool IsDelfiDevice()
        {
            string oem = GetOemInfo();
            // The "point" prefix also covers any string starting with "pointmobile", which the CHD
            // probe matches as well.
            return (oem.StartsWith("delfi")) || (oem.StartsWith("nova")) || oem.StartsWith("point");
        }
		public static bool IsCHDDevice()
		{
			string oem = GetOemInfo();
            return (oem.StartsWith("pointmobile"));
		}

        public static bool IsUnitechDevice()
        {
            string oem = GetOemInfo();
            return (oem.StartsWith("unitech"));
        }

        public static bool IsHoneywellDevice()
        {
            string oem = GetOemInfo();
            // Honeywell is recognised by the OEM string starting with "ia".
            return (oem.StartsWith("ia"));
        }
    }
}
