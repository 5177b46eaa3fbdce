/*
 * Mutable settings holder with a select flag and a short power value; each setter stores its value
 * without range checks.
 */
using System;
using Com.Zebra.Rfid.Api3;

namespace RentaLix
{
    public class AccessConfiguration
    {
		private Boolean doSelect;
		private short power;

		public AccessConfiguration()
		{ }

		public Boolean DoSelect
		{
			get
			{
				return doSelect;
			}
			set
			{
				doSelect = value;
			}
		}

		public short Power
		{
			get
			{
				return power;
			}
			set
			{
				power = value;
			}
		}
	}
}
