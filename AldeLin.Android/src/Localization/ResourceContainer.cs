/*
 * Looks up a localized string by key in the generated Strings resources, and if the lookup throws,
 * returns the key itself so callers still get text.
 */
using System;
using System.Text;
using AldeLin.Resources.Strings;

namespace AldeLin.Localization
{
    public class ResourceContainer
    {
        public ResourceContainer()
        {
        }

        public string GetString(string key)
        {
            try
            {
                return Strings.ResourceManager.GetString(key);
            }
            catch (Exception ex)
            {
                ex.ToString();
                return key;
            }
        }
    }
}
