/*
 * Read-only view of a date and time split into short fields. The constructor is private and the
 * properties have no setters, so only code inside this class can create an instance or fill its
 * fields.
 */
using System;
using Com.Zebra.Rfid.Api3;

namespace RentaLix
{
    public class SystemTime
    {
		private short day;
		private short dayOfWeek;
		private short hour;
		private short millisecond;
		private short minute;
		private short month;
		private short second;
		private short year;

		private SystemTime()
		{ }
		public short DayOfWeek
		{
			get
			{
				return dayOfWeek;
			}
		}

		public short Hour
		{
			get
			{
				return hour;
			}
		}

		public short Millisecond
		{
			get
			{
				return millisecond;
			}
		}

		public short Minute
		{
			get
			{
				return minute;
			}
		}

		public short Month
		{
			get
			{
				return month;
			}
		}

		public short Second
		{
			get
			{
				return second;
			}
		}

		public short Year
		{
			get
			{
				return year;
			}
		}
	}
}
