using System;
using AldeLin.Card.FieldValues;
using AldeLin.Model.Configuration;
using AldeLin.Resources.Strings;
using Xunit;
namespace AldeLin.Tests.Core
{
    /// <summary>The rules a card's editors rest on: an edited value becomes the value sent to the server, and a number out of its limits is refused.</summary>
    public class CardFieldRulesTests
    {
        public CardFieldRulesTests() { TestPlatform.Create(); }
        static Field F(FieldType type) { return new Field { Name = "F", Type = type, FirstDecimalPlace = 2, SecondDecimalPlace = 2 }; }
        [Theory]
        [InlineData(FieldType.Integer, "6", "6")]
        [InlineData(FieldType.Decimal, "3100.75", "3100.75")]
        public void AnEditedValueIsSentInTheServersForm(FieldType type, string edited, string real)
        {
            Assert.Equal(real, FieldValueFactory.CreateWithEditableValue(F(type), edited, null).GetReal());
        }
        [Fact]
        public void DatesAndTimesAreSentInTheServersForm()
        {
            Assert.Equal("2027-03-01", FieldValueFactory.CreateWithDate(F(FieldType.Date), new DateTime(2027, 3, 1)).GetReal());
            Assert.Equal("2026-12-11T16:45:00.000Z", FieldValueFactory.CreateWithDate(F(FieldType.DateTime), new DateTime(2026, 12, 11, 16, 45, 0, DateTimeKind.Utc).ToLocalTime()).GetReal());
            Assert.StartsWith("10:15:00", FieldValueFactory.CreateWithDate(F(FieldType.Time), new DateTime(2012, 12, 12, 10, 15, 0)).GetReal());
            // what the server sends back shows in the editor's form
            Assert.Equal("09:30", FieldValueFactory.CreateWithRealValue(F(FieldType.Time), "09:30:00").GetVisible(true, false));
        }
        [Fact]
        public void ADateTimeFilterInTheServersTimeZoneReadsBackAsTheSameTime()
        {
            // a server one hour ahead of UTC: filter text, as a saved flow filter keeps it, is written in its time
            var convertDateTime = typeof(AldeLin.Utils.MNPlatform).GetProperty("ConvertDateTime");
            var platformConversion = convertDateTime.GetValue(AldeLin.Utils.MNPlatform.Inst);
            convertDateTime.SetValue(AldeLin.Utils.MNPlatform.Inst, (Func<DateTime, string, DateTime>)((d, zone) => d.AddHours(1)));
            try
            {
                string filter = FieldValueFactory.CreateWithRealValue(F(FieldType.DateTime), "2026-12-11T16:45:00.000Z").GetServerFilter(false, true, false);
                Assert.Equal("12-11-2026 17:45:00.000", filter);
                Assert.Equal("2026-12-11T16:45:00.000Z", FieldValueFactory.CreateWithServerFilterValue(F(FieldType.DateTime), filter, false).GetReal());
            }
            finally { convertDateTime.SetValue(AldeLin.Utils.MNPlatform.Inst, platformConversion); }
        }
        [Fact]
        public void ANumberOutsideItsLimitsIsRefusedWithTheLimit()
        {
            var limits = new DecimalValidationParameter { MinValue = 0, MaxValue = 31 };
            var over = Assert.Throws<NumberLimitReachedException>(() => FieldValueFactory.CreateWithEditableValue(F(FieldType.Integer), "40", limits));
            Assert.Equal(Strings.INC_DEC_LIMIT_REACHED + " (31)", over.Message);
            var under = Assert.Throws<NumberLimitReachedException>(() => FieldValueFactory.CreateWithEditableValue(F(FieldType.Decimal), "-0.5", limits));
            Assert.Equal(Strings.INC_DEC_LIMIT_REACHED + " (0)", under.Message);
            Assert.Equal("31", FieldValueFactory.CreateWithEditableValue(F(FieldType.Integer), "31", limits).GetReal());
            // text that is no number, or more decimals than the field has, is a format error, not a limit
            Assert.IsNotType<NumberLimitReachedException>(Assert.Throws<FormatException>(() => FieldValueFactory.CreateWithEditableValue(F(FieldType.Decimal), "1.234", limits)));
            var wrong = Assert.Throws<FormatException>(() => FieldValueFactory.CreateWithEditableValue(F(FieldType.Integer), "six", limits));
            Assert.IsNotType<NumberLimitReachedException>(wrong);
        }
        [Fact]
        public void ANegativeAmountRoundedUpToAWholeOneKeepsItsSign()
        {
            // a credit of -0.999 on a field with two decimals shows as -1.00, not 1.00
            Assert.Equal("-1.00", FieldValueFactory.CreateWithRealValue(F(FieldType.Decimal), "-0.999").GetVisible(true, false));
        }
    }
}
