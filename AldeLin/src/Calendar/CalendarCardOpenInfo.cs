/*
 * Holds a page name, a NAV key, an offline card id and a configuration name, each set only by the
 * constructor and only readable from outside.
 */
using System.Globalization;
using AldeLin.Card;
using AldeLin.Model.Configuration;
using AldeLin.Utils;

namespace AldeLin.Calendar
{
    public class CalendarCardOpenInfo
    {
        public string PageName { get; private set; }
        public string NAVKey { get; private set; }
        public OfflineCardId CardId { get; private set; }
        public string ConfigName { get; private set; }

        public CalendarCardOpenInfo(string pageName, string navKey, OfflineCardId cardId, string configName)
        {
            PageName = pageName;
            NAVKey = navKey;
            CardId = cardId;
            ConfigName = configName;
        }
    }
}
