using System;
using System.Collections.Generic;

namespace PublicDomain.ZoneInfo
{
    /// <summary>
    /// A time zone of the tz database: its lines (ZoneRule), each in force until its Until,
    /// and the daylight-saving rules they name.
    /// </summary>
    public class Zone
    {
        private readonly List<ZoneRule> _lines = new List<ZoneRule>();
        private readonly List<char> _untilKinds = new List<char>();

        public Zone(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public IList<ZoneRule> Lines
        {
            get { return _lines; }
        }

        internal void AddLine(ZoneRule line, char untilKind)
        {
            _lines.Add(line);
            _untilKinds.Add(untilKind);
        }

        /// <summary>The local time of the zone at the given universal time.</summary>
        public DateTime ConvertToLocal(DateTime utcTime)
        {
            OffsetInfo info = GetOffsetInfo(DateTime.SpecifyKind(utcTime, DateTimeKind.Unspecified));
            return DateTime.SpecifyKind(utcTime.Add(info.GmtOffset).Add(info.DstOffset), DateTimeKind.Unspecified);
        }

        /// <summary>The offsets in force at the given universal time.</summary>
        public OffsetInfo GetOffsetInfo(DateTime utcTime)
        {
            for (int i = 0; i < _lines.Count; i++)
            {
                ZoneRule line = _lines[i];
                if (i == _lines.Count - 1 || utcTime < UntilUtc(i))
                    return GetOffsetInfo(line, utcTime);
            }
            throw new InvalidOperationException("Zone " + Name + " has no lines");
        }

        /// <summary>The end of line i in universal time; a wall-clock Until counts the saving in force then.</summary>
        private DateTime UntilUtc(int i)
        {
            ZoneRule line = _lines[i];
            DateTime until = line.Until;
            switch (_untilKinds[i])
            {
                case 'u':
                    return until;
                case 's':
                    return until - line.GmtOffset;
                default:
                    DateTime standard = until - line.GmtOffset;
                    OffsetInfo before = GetOffsetInfo(line, standard.AddTicks(-1));
                    return standard - before.DstOffset;
            }
        }

        private static OffsetInfo GetOffsetInfo(ZoneRule line, DateTime utcTime)
        {
            if (string.IsNullOrEmpty(line.RuleName) || line.RuleName == "-")
                return new OffsetInfo(line);

            TimeSpan fixedSave;
            if (Database.TryParseTime(line.RuleName, out fixedSave))
                return new OffsetInfo(line, new Rule { Name = line.RuleName, Save = fixedSave }, DateTime.MinValue);

            List<Rule> rules = Database.GetRules(line.RuleName);
            int year = utcTime.Year;

            // The changes of the year before and of this year, in the order they happen; each one's
            // wall-clock time is read with the saving that the change before it set.
            var changes = new List<KeyValuePair<DateTime, Rule>>();
            for (int y = year - 1; y <= year + 1; y++)
                foreach (Rule rule in rules)
                    if (rule.From <= y && y <= rule.To)
                        changes.Add(new KeyValuePair<DateTime, Rule>(rule.GetTransition(y), rule));
            changes.Sort((a, b) => a.Key.CompareTo(b.Key));

            Rule current = LastRuleBefore(rules, year - 1);
            TimeSpan save = current != null ? current.Save : TimeSpan.Zero;
            DateTime cutover = DateTime.MinValue;
            foreach (var change in changes)
            {
                Rule rule = change.Value;
                DateTime changeUtc = change.Key - line.GmtOffset;
                if (rule.AtKind == 'u')
                    changeUtc = change.Key;
                else if (rule.AtKind != 's')
                    changeUtc -= save;
                if (changeUtc > utcTime)
                    break;
                current = rule;
                save = rule.Save;
                cutover = changeUtc;
            }
            return current == null ? new OffsetInfo(line) : new OffsetInfo(line, current, cutover);
        }

        /// <summary>The rule whose change came last in the years before the given one.</summary>
        private static Rule LastRuleBefore(List<Rule> rules, int year)
        {
            Rule last = null;
            DateTime lastTime = DateTime.MinValue;
            foreach (Rule rule in rules)
            {
                if (rule.From >= year)
                    continue;
                int y = Math.Min(rule.To, year - 1);
                DateTime t = rule.GetTransition(y);
                if (last == null || t > lastTime)
                {
                    last = rule;
                    lastTime = t;
                }
            }
            return last;
        }
    }
}
