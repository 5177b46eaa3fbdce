/*
 * Holds a power status string and power, current and voltage readings as floats. The constructor
 * is private, so other code cannot create instances with new, though it can change any property
 * once it has one.
 */
using System;
using Com.Zebra.Rfid.Api3;

namespace RentaLix
{
    public class PowerEvent
    {
		private String powerStatus;
		private float power;
		private float current;
		private float voltage;

		private PowerEvent()
		{ }
		public String PowerStatus
		{
			get
			{
				return powerStatus;
			}
			set
			{
				powerStatus = value;
			}
		}

		public float Power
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

		public float Current
		{
			get
			{
				return current;
			}
			set
			{
				current = value;
			}
		}

		public float Voltage
		{
			get
			{
				return voltage;
			}
			set
			{
				voltage = value;
			}
		}

	}
}
