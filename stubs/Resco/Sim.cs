// Stand-in for Resco.Phone.SIM (Resco MobileForms): the phone's SIM card and its phone book. This machine
// has no phone: Sim.IsSupported is false and IsMissing true; a Sim made anyway has an empty phone book
// held in memory.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Resco.Phone.SIM
{
    public class PhoneBookEntry
    {
        public string Name { get; set; }
        public string Number { get; set; }
    }

    public class PhoneBookEntryComparer : IComparer<PhoneBookEntry>
    {
        public int Compare(PhoneBookEntry x, PhoneBookEntry y)
        {
            return string.Compare(x == null ? null : x.Name, y == null ? null : y.Name, StringComparison.CurrentCultureIgnoreCase);
        }
    }

    public class PhoneBook : IEnumerable<PhoneBookEntry>
    {
        private readonly List<PhoneBookEntry> _entries = new List<PhoneBookEntry>();

        public int Count
        {
            get { return _entries.Count; }
        }

        /// <summary>The entry at an index; setting index -1 adds the entry at the first free place.</summary>
        public PhoneBookEntry this[int index]
        {
            get { return _entries[index]; }
            set
            {
                if (index < 0)
                    _entries.Add(value);
                else
                    _entries[index] = value;
            }
        }

        public IEnumerator<PhoneBookEntry> GetEnumerator()
        {
            return _entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Sim : IDisposable
    {
        private static readonly PhoneBook _phoneBook = new PhoneBook();

        public static bool IsSupported { get { return false; } }
        public static bool IsMissing { get { return true; } }
        public static bool IsInvalid { get { return false; } }
        public static bool IsBlocked { get { return false; } }
        public static bool WaitingForPin { get { return false; } }
        public static bool IsFull { get { return false; } }

        public PhoneBook PhoneBook
        {
            get { return _phoneBook; }
        }

        public void Dispose()
        {
        }
    }
}
