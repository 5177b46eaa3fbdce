/*
 * Turns a JSON company list into a dictionary that maps company name to company id. ParseJson
 * reads the root object through ParserBase and walks the array under the "value" property. It
 * hands each entry's properties to ParseCompany, which returns the name and yields the id through
 * an out parameter. If a name repeats, the later id replaces the earlier one, and an entry missing
 * either field aborts the whole parse with an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AldeLin.Utils;
using Newtonsoft.Json.Linq;

namespace AldeLin.WebService.Parser
{
    class CompanyParser
    {
        public static Dictionary<string,string> ParseJson(StreamReader reader)
        {
            var rootObject = ParserBase.ParseJson(reader);
            var parsedCompanies = new Dictionary<string, string>(); // <name=id>

            foreach (JProperty jsonProperty in rootObject.Children())
            {
                if (jsonProperty.Name == "value")
                {
                    foreach (JToken jCompany in jsonProperty.First.Children())
                    {
                        string comapnyId;
                        var comapnyName = ParseCompany(jCompany.Children(), out comapnyId);
                        // Indexer assignment is used instead of Add, so a duplicate company name
                        // keeps the last id rather than throwing.
                        parsedCompanies[comapnyName] = comapnyId;
                    }
                }
            }

            return parsedCompanies;
        }

        /// <summary>
        /// Stops scanning as soon as both id and name have been seen, and reads each one as the
        /// string held in its JValue.
        /// </summary>
        static string ParseCompany(JEnumerable<JToken> tokens, out string companyId)  // <name id>
        {
            string companyName = null;
            companyId = null;
            // iterate over one company - one line with id&Name
            foreach (JProperty jsonProperty in tokens)
            {
                var name = jsonProperty.Name;
                if (name == "id")
                {
                    companyId = (string)((JValue) jsonProperty.Value).Value;
                    if (companyName != null)
                        break;
                }
                else if (name == "name")
                {
                    companyName = (string)((JValue) jsonProperty.Value).Value;
                    if (companyId != null)
                        break;
                }
            }

            if (companyId == null || companyName == null)
                throw new Exception("Invalid company list");

            return companyName;
        }
    }
}
