/*
 * Kinds of offline record hierarchy, from none through lookups to flow-field lists and cards.
 */
using AldeLin.Card;
using AldeLin.Model;
using AldeLin.Util;
using System.Linq;
using AldeLin.MainDB;
using AldeLin.Infrastructure;
using AldeLin.Model.Configuration;
using Microsoft.Azure.Mobile;

namespace AldeLin.Offline
{
	public enum HierarchyType { None, Lookup, LookupWithCard, FlowFieldList, FlowFieldCard }

}
