using System;

namespace AldeLin.Common.ViewModelController
{

	public class MNKeyEventData
	{
		public MNKeyEventType EventType { get; private set; }
		public int KeyCode { get; set; }
		public DateTime Time { get; private set; }
		public int? UniKeyCode { get; set; }

		public MNKeyEventData(MNKeyEventType eventType, int keyCode, DateTime time)
		{
			EventType = eventType;
			KeyCode = keyCode;
			Time = time;
		}

		/// <summary>
		/// Time and UniKeyCode take no part in equality. Key codes also match when they are the
		/// same letter in different case, e.g. 97 and 65.
		/// </summary>
		public override bool Equals(object obj)
		{
			var mnKeyEvent = obj as MNKeyEventData;
			if (mnKeyEvent == null) return false;
			return EventType == mnKeyEvent.EventType && (KeyCode == mnKeyEvent.KeyCode || char.ToUpper((char)KeyCode) == char.ToUpper((char)mnKeyEvent.KeyCode));
		}

		/// <summary>
		/// Hashes the upper-case form of the key code, so events equal by case-insensitive match
		/// hash the same.
		/// </summary>
		public override int GetHashCode()
		{
			return (EventType.ToString() + ((int)char.ToUpper((char)KeyCode)).ToString()).GetHashCode();
		}
	}
}
