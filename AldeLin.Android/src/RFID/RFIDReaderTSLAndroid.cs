/*
 * Android variant of the TSL reader: it supplies the Android connection helper and starts that
 * helper as soon as the reader is constructed.
 */
using Android.Content;
using System;
using System.Collections.Generic;
using AldeLin.RFID;
using TechnologySolutions.Rfid.AsciiProtocol.Transports;
using TechnologySolutions.Rfid.AsciiProtocol.Extensions;
using Java.Interop;

namespace AldeLin.RFID
{
	public class RFIDReaderTSLAndroid: RFIDReaderTSLBase
	{

		/// <summary>
		/// Resumes the helper with the current activity before Start; if _Helper were not a
		/// TSLConnectionHelperAndroid, the as-cast would yield null and the call would throw.
		/// </summary>
		public RFIDReaderTSLAndroid(Settings.RFIDDeviceSettings settings, EventHandler<List<Settings.RFIDDeviceSettings>> newDeviceAppeared)
		: base(settings, newDeviceAppeared)
		{
			(_Helper as TSLConnectionHelperAndroid).OnResume(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity);
			_Helper.Start();
		}

		protected override TSLConnectionHelperBase CreateHelper()
		{
			return new TSLConnectionHelperAndroid();
		}
	}
}
