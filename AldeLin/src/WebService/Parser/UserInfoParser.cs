/*
 * Flattens the children of the given element into a dictionary from local name to text content,
 * dropping namespaces. Children whose text is empty are skipped, and any failure is rethrown as
 * InvalidSOAPException.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using AldeLin.WebService.Exceptions;

namespace AldeLin.WebService.Parser
{
    public static class UserInfoParser
    {
        public static Dictionary<string, string> Parse(XElement soap)
        {
            var info = new Dictionary<string, string>();

            try
            {
                foreach (var inf in soap.Elements())
                {
                    var infKey = inf.Name.LocalName;
                    var infVal = inf.Value;

                    if (string.IsNullOrEmpty(infKey) || string.IsNullOrEmpty(infVal))
                    {
                        continue;
                    }

                    // The indexer overwrites instead of throwing, so when two children share a
                    // local name the last one wins.
                    info[infKey] = infVal;
                }

                return info;
            }
            catch (Exception e)
            {
                throw new InvalidSOAPException(e);
            }
        }
    }
}
