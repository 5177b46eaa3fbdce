/*
 * Parses tz source text into zones and rules and keeps them in process-wide dictionaries.
 * LoadFiles reads every file of a folder through Load, which splits lines into fields and sends
 * Rule lines to ParseRule, and Zone lines and their continuation lines to AddZoneLine; Link lines
 * are collected and resolved once all files are read. The new dictionaries then replace the old
 * ones under _Lock, and GetZone and GetRules read them under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace PublicDomain.ZoneInfo
{
    /// <summary>
    /// The tz (zoneinfo) database, read from its source files: Rule, Zone and Link lines (the
    /// keywords, months and weekdays may be abbreviated, as in tzdata.zi). Load the files once with
    /// LoadFiles, then look zones up by name with GetZone.
    /// </summary>
    public static class Database
    {
        private static readonly string[] MONTHS = { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
        /// <summary>
        /// Sunday comes first so that an index here, cast to DayOfWeek, gives that weekday.
        /// </summary>
        private static readonly string[] DAYS = { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };

        private static readonly object _Lock = new object();
        /// <summary>
        /// Zone names match without regard to case; rule names in _Rules match exactly.
        /// </summary>
        private static Dictionary<string, Zone> _Zones = new Dictionary<string, Zone>(StringComparer.OrdinalIgnoreCase);
        private static Dictionary<string, List<Rule>> _Rules = new Dictionary<string, List<Rule>>();
        private static bool _Loaded;

        public static bool IsTimeZonesLoaded
        {
            get { return _Loaded; }
        }

        /// <summary>Reads every file of the folder (not its subfolders) as tz source.</summary>
        public static void LoadFiles(string directory)
        {
            // Everything is built into new dictionaries and swapped in at the end, so a lookup
            // sees either the old set or the whole new one, and an exception while reading leaves
            // the old set in place.
            var zones = new Dictionary<string, Zone>(StringComparer.OrdinalIgnoreCase);
            var rules = new Dictionary<string, List<Rule>>();
            var links = new List<KeyValuePair<string, string>>();
            foreach (string file in Directory.GetFiles(directory))
                Load(File.ReadAllLines(file), zones, rules, links);
            // Links are resolved after every file is read, so a link may name a zone from another
            // file; a link to an unknown zone is dropped, and a link never replaces an existing
            // zone name.
            foreach (var link in links)
            {
                Zone target;
                if (zones.TryGetValue(link.Key, out target) && !zones.ContainsKey(link.Value))
                    zones[link.Value] = target;
            }
            lock (_Lock)
            {
                _Zones = zones;
                _Rules = rules;
                _Loaded = true;
            }
        }

        /// <summary>The zone of that name (or link); an unknown name throws ArgumentException.</summary>
        public static Zone GetZone(string name)
        {
            Zone zone;
            lock (_Lock)
            {
                if (_Zones.TryGetValue(name, out zone))
                    return zone;
            }
            throw new ArgumentException("Unknown time zone: " + name, "name");
        }

        internal static List<Rule> GetRules(string name)
        {
            List<Rule> rules;
            lock (_Lock)
            {
                if (_Rules.TryGetValue(name, out rules))
                    return rules;
            }
            throw new ArgumentException("Unknown rule: " + name, "name");
        }

        private static void Load(string[] lines, Dictionary<string, Zone> zones, Dictionary<string, List<Rule>> rules, List<KeyValuePair<string, string>> links)
        {
            Zone zone = null;
            foreach (string raw in lines)
            {
                int hash = raw.IndexOf('#');
                // Everything from '#' on is a comment; the rest splits on spaces and tabs with
                // empty fields dropped, so blank and comment-only lines are skipped.
                string[] f = (hash >= 0 ? raw.Substring(0, hash) : raw).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 0)
                    continue;
                // A line continues the open zone when it starts with whitespace or its first field
                // starts with a digit or '-', as a bare offset does; its fields then start at 0.
                bool continuation = char.IsWhiteSpace(raw[0]) || char.IsDigit(f[0][0]) || f[0][0] == '-';
                if (continuation && zone != null)
                {
                    AddZoneLine(zone, f, 0);
                    continue;
                }
                // Any other line closes the current zone, so continuation lines after a Rule or
                // Link line are not added to it, and lines with too few fields or no keyword are
                // skipped.
                zone = null;
                if (IsKeyword(f[0], "Rule") && f.Length >= 10)
                {
                    Rule rule = ParseRule(f);
                    List<Rule> list;
                    if (!rules.TryGetValue(rule.Name, out list))
                        rules[rule.Name] = list = new List<Rule>();
                    list.Add(rule);
                }
                else if (IsKeyword(f[0], "Zone") && f.Length >= 5)
                {
                    zone = new Zone(f[1]);
                    zones[f[1]] = zone;
                    AddZoneLine(zone, f, 2);
                }
                else if (IsKeyword(f[0], "Link") && f.Length >= 3)
                {
                    // Key is the target zone, Value the new name.
                    links.Add(new KeyValuePair<string, string>(f[1], f[2]));
                }
            }
        }

        /// <summary>A keyword matches its full name or any start of it ("R" for Rule, "Z" for Zone, "L" for Link).</summary>
        private static bool IsKeyword(string field, string keyword)
        {
            // The field is tested as a start of the keyword, so "Ru" matches Rule but "Rules" does
            // not.
            return keyword.StartsWith(field, StringComparison.OrdinalIgnoreCase);
        }

        private static Rule ParseRule(string[] f)
        {
            var rule = new Rule { Name = f[1], From = int.Parse(f[2], CultureInfo.InvariantCulture) };
            string to = f[3].ToLowerInvariant();
            // TO may be abbreviated: "o" or "only" means the FROM year, "max" means no end,
            // otherwise it is a year such as "2006".
            if ("only".StartsWith(to))
                rule.To = rule.From;
            else if ("maximum".StartsWith(to))
                rule.To = int.MaxValue;
            else
                rule.To = int.Parse(to, CultureInfo.InvariantCulture);
            // Months are 0-based in the table, so "Apr" gives 3 + 1 = 4.
            rule.Month = ParseName(f[5], MONTHS) + 1;
            rule.On = f[6];
            char kind;
            rule.At = ParseTime(f[7], out kind);
            // AtKind is copied before kind is reused for SAVE, whose kind is not kept.
            rule.AtKind = kind;
            rule.Save = ParseTime(f[8], out kind);
            rule.Letters = f[9] == "-" ? string.Empty : f[9];
            return rule;
        }

        /// <summary>A zone line from field start on: STDOFF RULES FORMAT [UNTIL year [month [day [time]]]].</summary>
        private static void AddZoneLine(Zone zone, string[] f, int start)
        {
            char kind;
            var line = new ZoneRule
            {
                ZoneName = zone.Name,
                GmtOffset = ParseTime(f[start], out kind),
                RuleName = f[start + 1],
                Format = f[start + 2],
                Until = DateTime.MaxValue
            };
            // UNTIL defaults apply field by field: January, the 1st, midnight, wall clock; a line
            // with no UNTIL keeps DateTime.MaxValue.
            char untilKind = 'w';
            if (f.Length > start + 3)
            {
                int year = int.Parse(f[start + 3], CultureInfo.InvariantCulture);
                int month = f.Length > start + 4 ? ParseName(f[start + 4], MONTHS) + 1 : 1;
                DateTime day = f.Length > start + 5 ? ResolveDay(year, month, f[start + 5]) : new DateTime(year, month, 1);
                TimeSpan time = f.Length > start + 6 ? ParseTime(f[start + 6], out untilKind) : TimeSpan.Zero;
                // For "Apr lastSun 2:00s" the until is the last Sunday of April at 2:00, with kind
                // 's'.
                line.Until = day.Add(time);
            }
            zone.AddLine(line, untilKind);
        }

        /// <summary>The date that an ON field names in the month: "5", "lastSun", "Sun>=8" or "Sun&lt;=25".</summary>
        internal static DateTime ResolveDay(int year, int month, string on)
        {
            int day;
            if (int.TryParse(on, NumberStyles.Integer, CultureInfo.InvariantCulture, out day))
                return new DateTime(year, month, day);
            if (on.StartsWith("last", StringComparison.OrdinalIgnoreCase))
            {
                // The weekday name follows "last", so "lastSun" reads "Sun" and steps back from
                // the month's last day to the first Sunday found.
                DayOfWeek dow = (DayOfWeek)ParseName(on.Substring(4), DAYS);
                DateTime d = new DateTime(year, month, DateTime.DaysInMonth(year, month));
                while (d.DayOfWeek != dow)
                    d = d.AddDays(-1);
                return d;
            }
            int ge = on.IndexOf(">=", StringComparison.Ordinal);
            int le = on.IndexOf("<=", StringComparison.Ordinal);
            int op = ge >= 0 ? ge : le;
            if (op < 0)
                throw new FormatException("Bad day: " + on);
            DayOfWeek weekday = (DayOfWeek)ParseName(on.Substring(0, op), DAYS);
            // The bound may lie in the next or previous month (for example "Sun>=31").
            DateTime date = new DateTime(year, month, 1).AddDays(int.Parse(on.Substring(op + 2), CultureInfo.InvariantCulture) - 1);
            while (date.DayOfWeek != weekday)
                date = date.AddDays(ge >= 0 ? 1 : -1);
            return date;
        }

        /// <summary>Index of the name that the field starts (months, weekdays may be abbreviated).</summary>
        private static int ParseName(string field, string[] names)
        {
            // The first name in table order that the field starts wins, so "Ju" gives June, never
            // July.
            for (int i = 0; i < names.Length; i++)
                if (names[i].StartsWith(field, StringComparison.OrdinalIgnoreCase))
                    return i;
            throw new FormatException("Bad name: " + field);
        }

        internal static bool TryParseTime(string field, out TimeSpan time)
        {
            time = TimeSpan.Zero;
            // Only the first character is checked: a digit, or '-' followed by more; a lone "-"
            // gives false here, though ParseTime reads it as zero.
            if (string.IsNullOrEmpty(field) || !(char.IsDigit(field[0]) || (field[0] == '-' && field.Length > 1)))
                return false;
            char kind;
            time = ParseTime(field, out kind);
            return true;
        }

        /// <summary>
        /// A time or offset "[-]h[:mm[:ss]]" with an optional kind letter: w (wall clock, the
        /// default), s (standard), u, g or z (universal); "-" is zero.
        /// </summary>
        private static TimeSpan ParseTime(string field, out char kind)
        {
            kind = 'w';
            if (field == "-")
                return TimeSpan.Zero;
            char last = char.ToLowerInvariant(field[field.Length - 1]);
            if (char.IsLetter(last))
            {
                // g and z become u and d becomes w; any other trailing letter is kept as the kind,
                // so "2:00s" gives 's' and 2 hours.
                kind = last == 'g' || last == 'z' ? 'u' : last == 'd' ? 'w' : last;
                field = field.Substring(0, field.Length - 1);
            }
            bool negative = field.StartsWith("-");
            // The sign is taken off before splitting and applied to the whole sum, so "-0:30"
            // gives minus 30 minutes rather than plus, since "-0" would parse as 0.
            if (negative)
                field = field.Substring(1);
            string[] parts = field.Split(':');
            TimeSpan t = TimeSpan.FromHours(int.Parse(parts[0], CultureInfo.InvariantCulture));
            if (parts.Length > 1)
                t += TimeSpan.FromMinutes(int.Parse(parts[1], CultureInfo.InvariantCulture));
            if (parts.Length > 2)
                t += TimeSpan.FromSeconds(double.Parse(parts[2], CultureInfo.InvariantCulture));
            return negative ? -t : t;
        }
    }
}
