using System;
using System.Diagnostics.CodeAnalysis;

namespace PublicDomain.ZoneInfo
{
    /// <summary>
    /// Stores an offset for a timezone at a given time.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
    public struct OffsetInfo
    {
        /// <summary>
        /// MinValue together with HasRule false means no cutover applies.
        /// </summary>
        private readonly DateTime _cutoverDate;
        private bool _hasRule;
        private TimeSpan _dstOffset;
        private TimeSpan _gmtOffset;

        /// <summary>
        /// Initializes a new instance of the <see cref="OffsetInfo"/> struct using the specified
        /// <see cref="ZoneRule"/>, <see cref="Rule"/>, and cutover date.
        /// </summary>
        /// <param name="zone">The zone.</param>
        /// <param name="rule">The rule.</param>
        /// <param name="cutoverDate">The cutover date.</param>
        public OffsetInfo(ZoneRule zone, Rule rule, DateTime cutoverDate)
        {
            _cutoverDate = cutoverDate;
            _gmtOffset = zone.GmtOffset;
            _dstOffset = rule.Save;
            _hasRule = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OffsetInfo"/> struct using the specified
        /// <see cref="ZoneRule"/>.
        /// </summary>
        /// <param name="zone">The zone.</param>
        public OffsetInfo(ZoneRule zone)
        {
            _gmtOffset = zone.GmtOffset;
            _hasRule = false;
            _cutoverDate = DateTime.MinValue;
            _dstOffset = TimeSpan.Zero;
        }

        /// <summary>
        /// Gets the cutover date.
        /// </summary>
        /// <value>The cutover date.</value>
        public DateTime CutoverDate
        {
            get { return _cutoverDate; }
        }

        /// <summary>
        /// Gets the DST offset.
        /// </summary>
        /// <value>The DST offset.</value>
        public TimeSpan DstOffset
        {
            get { return _dstOffset; }
        }

        /// <summary>
        /// Gets the GMT offset.
        /// </summary>
        /// <value>The GMT offset.</value>
        public TimeSpan GmtOffset
        {
            get { return _gmtOffset; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="OffsetInfo"/> has a rule.
        /// </summary>
        /// <value><c>true</c> if has rule; otherwise, <c>false</c>.</value>
        public bool HasRule
        {
            get { return _hasRule; }
        }
    }
}
