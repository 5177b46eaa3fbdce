using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Barcode;
using AldeLin.Common.ViewModelController;
using Xunit;

namespace AldeLin.Tests.Core
{
    /// <summary>
    /// The keyboard-wedge reader's rules: a scan is the keys between the prefix and the postfix, typed faster than the
    /// maximum time between keys, with the learnt translations applied; an emulated barcode's groups.
    /// </summary>
    public class BarcodeScanRulesTests
    {
        private static readonly DateTime Start = new DateTime(2026, 12, 14, 8, 0, 0);

        /// <summary>Prefix "$" and postfix Enter, 100 ms between keys; a scanner typing z for y and y for z.</summary>
        private static BarcodeReaderKeyboard Reader(List<string> read, Dictionary<int, int> translations = null)
        {
            var reader = new BarcodeReaderKeyboard(new BarcodeReaderSettingsKeyboard
            {
                BarcodePrefix = Keys("$", Start).ToList(),
                BarcodePostfix = Keys("\n", Start).ToList(),
                BarcodeMaxTimeDelta = 100,
                BarcodeTranslations = translations ?? new Dictionary<int, int> { ['z'] = 'y', ['y'] = 'z' },
            });
            reader.BarcodeScanned += (barcode, original) => read.Add(barcode + "|" + original);
            return reader;
        }

        /// <summary>Each character's key down, press and up, the events <paramref name="gapMs"/> apart.</summary>
        private static IEnumerable<MNKeyEventData> Keys(string text, DateTime from, int gapMs = 5)
        {
            int i = 0;
            foreach (char c in text)
                foreach (var type in new[] { MNKeyEventType.KeyDown, MNKeyEventType.KeyPress, MNKeyEventType.KeyUp })
                    yield return new MNKeyEventData(type, c, from.AddMilliseconds(gapMs * i++));
        }

        [Fact]
        public void AScanBetweenThePrefixAndThePostfixIsReadTranslated()
        {
            var read = new List<string>();
            var reader = Reader(read);
            var handled = Keys("ab$xzy1\n", Start).Select(reader.HandleKeyEvent).ToList();

            Assert.Equal(new[] { "xyz1|$xzy1" }, read);
            // the keys before the prefix are the user's: passed on; the prefix and the scan are consumed
            Assert.All(handled.Take(6), h => Assert.False(h));
            Assert.True(handled[8]);
            Assert.True(handled.Last());
        }

        [Fact]
        public void KeysTypedSlowerThanTheMaximumGapAreNotAScan()
        {
            var read = new List<string>();
            var reader = Reader(read);
            foreach (var key in Keys("$123\n", Start, 150))
                reader.HandleKeyEvent(key);

            Assert.Empty(read);
        }

        [Fact]
        public void ACharacterTranslatedToNothingIsLeftOut()
        {
            var read = new List<string>();
            var reader = Reader(read, new Dictionary<int, int> { ['-'] = 0 });
            foreach (var key in Keys("$12-34\n", Start))
                reader.HandleKeyEvent(key);

            Assert.Equal(new[] { "1234|$12-34" }, read);
        }

        /// <summary>An emulated barcode's "###n###" groups are the characters they code; an unpaired one stays.</summary>
        [Fact]
        public void AnEmulatedBarcodesGroupsAreTheCharactersTheyCode()
        {
            Func<string, string> toChar = s => ((char)int.Parse(s)).ToString();
            Assert.Equal("0104012345678901\u001d10ABC", BarcodeReaderHandlerEmulation.ReplaceGroupSeparators("0104012345678901###29###10ABC", toChar));
            Assert.Equal("A\u001dB###C", BarcodeReaderHandlerEmulation.ReplaceGroupSeparators("A###29###B###C", toChar));
        }

        /// <summary>A barcode part mapped to a date field with a year-and-month format is the month's last day, January too.</summary>
        [Fact]
        public void AYearAndMonthDateIsTheLastDayOfTheMonth()
        {
            var date = new AldeLin.Model.Configuration.Field { Name = "Expiration_Date", Type = AldeLin.Model.Configuration.FieldType.Date };

            Assert.Equal(BarcodeHelper.GetRealValue("20260228", date, "yyyyMMdd"), BarcodeHelper.GetRealValue("202602", date, "yyyyMM"));
            Assert.Equal(BarcodeHelper.GetRealValue("20260131", date, "yyyyMMdd"), BarcodeHelper.GetRealValue("202601", date, "yyyyMM"));
        }
    }
}
