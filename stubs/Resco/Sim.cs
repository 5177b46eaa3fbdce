// Stand-in for Resco.Phone.SIM (Resco MobileForms): the phone's SIM card and its phone book. This machine
// has no phone: the environment variable ALDELIN_SIM_PHONEBOOK names a file on this machine that holds the
// phone book of a SIM put in (one entry a line: name, a tab, number; no file yet is an empty phone book).
// Without it there is no SIM: Sim.IsSupported is false and IsMissing true. Entries added are written to the
// file at once; the SIM holds at most 250 of them (IsFull).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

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
        private readonly string _file;
        private readonly List<PhoneBookEntry> _entries;

        internal PhoneBook(string file)
        {
            _file = file;
            _entries = File.Exists(file)
                ? File.ReadAllLines(file).Where(l => l.Length > 0).Select(l => l.Split('\t'))
                    .Select(p => new PhoneBookEntry { Name = p[0], Number = p.Length > 1 ? p[1] : string.Empty }).ToList()
                : new List<PhoneBookEntry>();
        }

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
                File.WriteAllLines(_file, _entries.Select(e => e.Name + "\t" + e.Number).ToArray());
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
        public const string PhoneBookVariable = "ALDELIN_SIM_PHONEBOOK";
        private const int Capacity = 250;

        private static string PhoneBookFile
        {
            get { return Environment.GetEnvironmentVariable(PhoneBookVariable); }
        }

        public static bool IsSupported { get { return !string.IsNullOrEmpty(PhoneBookFile); } }
        public static bool IsMissing { get { return !IsSupported; } }
        public static bool IsInvalid { get { return false; } }
        public static bool IsBlocked { get { return false; } }
        public static bool WaitingForPin { get { return false; } }
        public static bool IsFull { get { return IsSupported && new PhoneBook(PhoneBookFile).Count >= Capacity; } }

        /// <summary>The SIM's phone book as its file holds it now, or null with no SIM.</summary>
        public PhoneBook PhoneBook
        {
            get { return IsSupported ? new PhoneBook(PhoneBookFile) : null; }
        }

        public void Dispose()
        {
        }
    }
}
