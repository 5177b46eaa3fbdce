/*
 * Checks the exchange-rate and feature parsers on XML built in the server's init-config namespace.
 * Rates wraps each code and rate pair in an ExchRate element with CurrCode and CurrExchRate
 * children.
 */
using System.Xml.Linq;
using AldeLin.WebService.Exceptions;
using AldeLin.WebService.Parser;
using Xunit;

namespace AldeLin.Tests.Core
{
    public class InitConfigParserTests
    {
        private const string NS = "urn:microsoft-dynamics-nav/xmlports/AldeLinInitConfig";

        private static XElement Rates(params (string code, string rate)[] rates)
        {
            var root = new XElement(XName.Get("ExchRates", NS));
            foreach (var (code, rate) in rates)
            {
                root.Add(new XElement(XName.Get("ExchRate", NS),
                    new XElement(XName.Get("CurrCode", NS), code),
                    new XElement(XName.Get("CurrExchRate", NS), rate)));
            }
            return root;
        }

        [Fact]
        public void ExchangeRates_SkipEmptyEntries_AndKeepTheLastRateOfACode()
        {
            // The entries with an empty code or an empty rate are dropped. Of the two EUR entries
            // the later one, 1.25, is kept, so one entry is left.
            var rates = ExchangeRateParser.Parse(Rates(("EUR", "1.5"), ("", "2"), ("USD", ""), ("EUR", "1.25")));

            Assert.Single(rates);
            Assert.Equal(1.25, rates["EUR"]);
        }

        [Fact]
        public void ExchangeRates_ARateThatIsNoXmlNumber_IsAnInvalidSoapAnswer()
        {
            // A decimal comma is not a valid XML number, so the parser throws
            // InvalidSOAPException.
            Assert.Throws<InvalidSOAPException>(() => ExchangeRateParser.Parse(Rates(("EUR", "1,25"))));
        }

        [Fact]
        public void Features_TheRfidFeatureTheServerLists_IsEnabled()
        {
            var features = new XElement(XName.Get("Features", NS), new XElement(XName.Get("Feature", NS), "RFID"));

            // The Feature element's text RFID maps to MNFeature.RFID.
            Assert.Equal(new[] { AldeLin.Utils.MNFeature.RFID }, FeatureParser.Parse(features));
        }
    }
}
