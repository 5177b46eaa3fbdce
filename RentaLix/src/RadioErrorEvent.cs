/*
 * Carries a status string and an error number; its private constructor keeps other code from
 * creating instances with new.
 */
using System;
using Com.Zebra.Rfid.Api3;

namespace RentaLix
{
    public class RadioErrorEvent
    {
		private String eventStatus;
		private int errorNumber;

		private RadioErrorEvent()
		{ }
		public String EventStatus
		{
			get
			{
				return eventStatus;
			}
			set
			{
				eventStatus = value;
			}
		}

		public int ErrorNumber
		{
			get
			{
				return errorNumber;
			}
			set
			{
				errorNumber = value;
			}
		}

	}
}
