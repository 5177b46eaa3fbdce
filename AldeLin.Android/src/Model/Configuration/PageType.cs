/*
 * Lists the page kinds: list-and-card, list, card, report, offline and offline card. Because no
 * member sets a value, ListCard is 0 and is also the default for an unset PageType.
 */
using System.Collections.Generic;
using AldeLin.Utils;
using AldeLin.Restriction;
using AldeLin.Navigation;
using AldeLin.Model.Page;
using AldeLin.Model.ShowOption;
using AldeLin.Model.Filter;
using AldeLin.Model.Sort;
using AldeLin.Model.Card;
using Android.Content;
using Android.OS;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Shortcut;
using AldeLin.Controls.MobileGroups;

namespace AldeLin.Model.Configuration
{
	public enum PageType                         { ListCard, List, Card, Report, Offline, OfflineCard }
}
