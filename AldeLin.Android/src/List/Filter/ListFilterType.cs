/*
 * Names the four kinds of list filter (predefined or configured, single or grouped) as a plain
 * enum.
 */
using AldeLin.Utils;
using AldeLin.Pages;
using AldeLin.Model;
using System.Collections.Generic;

namespace AldeLin.List.Filter
{
	public enum ListFilterType
	{
		Predefined,
		PredefinedFromConfigured,
		ConfiguredSingle,
		ConfiguredGrouped
	}
}
