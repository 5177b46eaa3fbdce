/*
 * Builds a map from currency code to exchange rate out of the children of an XML element, each
 * child holding CurrCode and CurrExchRate in a fixed namespace. Entries with an empty code or
 * empty rate text are left out. Any exception raised during the walk is rethrown as
 * InvalidSOAPException.
 */
using AldeLin.WebService.Exceptions;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace AldeLin.WebService.Parser
{
    public static class ExchangeRateParser
    {
        private static string TAG_CURR_CODE = "CurrCode";
        private static string TAG_CURR_EXCH_RATE = "CurrExchRate";

        private static string EXCH_RATE_NAMESPACE = "urn:microsoft-dynamics-nav/xmlports/AldeLinInitConfig";
        
        public static Dictionary<string, double> Parse(XElement soap)
        {
            Dictionary<string, double> exchangeRates = new Dictionary<string, double>();
            try
            {
                foreach(var element in soap.Elements())
                {
                    string currCode = (string)element.Element(XName.Get(TAG_CURR_CODE, EXCH_RATE_NAMESPACE));
                    double? currExchRate = null;
                    var currencyExchangeRate = element.Element(XName.Get(TAG_CURR_EXCH_RATE, EXCH_RATE_NAMESPACE));
                    // Empty rate text is skipped rather than cast, because the double cast on
                    // XElement uses XmlConvert: "1.25" parses under any culture, while "" would
                    // throw.
                    if(currencyExchangeRate.Value.Length > 0)
                    {
                        currExchRate = (double)currencyExchangeRate;
                    }

                    if (!String.IsNullOrEmpty(currCode) && currExchRate.HasValue)
                    {
                        // Assigning through the indexer lets a repeated currency code overwrite
                        // the earlier rate instead of throwing.
                        exchangeRates[currCode] = currExchRate.Value;
                    }
                }

                return exchangeRates;
            }
            catch (Exception e)
            {
                throw new InvalidSOAPException(e);
            }
        }
    }
}
