/*
 * Turns a page's field groups into card group definitions and restores each visible group's
 * expanded state from per-login settings. It also decides whether grouping is shown and lays out
 * the rows and headers for display. `LoadDefinition` must run first, since `Definitions` and
 * `RowDefinitions` depend on it. `CalculateIfGroupsDisplayingNeeded` sets `_AreGroupsDisplayed`,
 * which both `CalculateFlatGroupingInfo` and `CollectRowGroups` read. While that flag is false,
 * both methods fall back to one ungrouped sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Model.Configuration;
using AldeLin.Pages;
using AldeLin.Style;
using AldeLin.Utils;
using AldeLin.Utils.UI;
using AldeLin.ViewModelController;

namespace AldeLin.Card
{
    public class CardItemGroupsDefinition
    {
        public const string GROUP_ID_FORMAT = "#@GROUP_ID#@={0}";

        Page _Page;
        public List<CardItemGroupDefinition> Definitions { get; private set; }
        List<CardItemGroupDefinition> _RowDefinitions;
        /// <summary>
        /// Holds only the non-toolbar groups, in `Definitions` order. It is cached until
        /// `LoadDefinition` clears it.
        /// </summary>
        public List<CardItemGroupDefinition> RowDefinitions 
        { 
            get 
            {
                if (_RowDefinitions == null)
                {
                    _RowDefinitions = Definitions.Where(d => !d.IsToolbar).ToList();
                }
                return _RowDefinitions;
            }
        }
        /// <summary>
        /// Starts false and changes only when grouping is supported on the platform, so unsupported
        /// platforms always get the ungrouped layout.
        /// </summary>
        bool _AreGroupsDisplayed;
        bool _IsGroupingSupported;
        public List<CardItemGroupOrItemId> FlatInfo { get; private set; }

        public CardItemGroupsDefinition(Page page)
        {
            _Page = page;
            _IsGroupingSupported = MNPlatform.Inst.PlatformBehavior.IsGroupingOnCardSupported;
        }

        public void LoadDefinition()
        {
            List<CardItemGroupDefinition> list = new List<CardItemGroupDefinition>();

            // Groups come in page order, and that order sets the order of headers and rows
            // everywhere else. Hidden groups need at least one field, because their Id uses
            // `First()`.
            foreach (GroupOfFields g in _Page.FieldGroups)
            {
                CardItemGroupDefinition def = new CardItemGroupDefinition()
                {
                    Id = g.IsVisible ? g.StartField.Name : string.Format(GROUP_ID_FORMAT, g.Fields.First().Name),
                    Title = g.Title,
                    Fields = g.Fields.ToList(),
                    IsVisible = g.IsVisible,
                    IsToolbar = g.IsToolbar
                };
                // Hidden groups are always expanded. Visible groups reload their saved state and
                // default to collapsed when nothing was saved.
                def.IsExpanded = g.IsVisible ? LoadGroupState(_Page, def) : true;
                list.Add(def);
            }

            // Clears the cache so that `RowDefinitions` is rebuilt from the new list on its next
            // read.
            _RowDefinitions = null;
            Definitions = list;
        }

        /// <summary>
        /// Flips the state and saves it at once under a per-page, per-group key. For example, page
        /// "Order" and group "Qty" give "CardGroupExpanded_Order_Qty", which `LoadGroupState` reads
        /// back.
        /// </summary>
        public void ExpandOrCollapseGroup(CardItemGroupDefinition groupDef)
        {
            groupDef.IsExpanded = !groupDef.IsExpanded;
            SessionManager.Instance.SettingsByLogin.SaveSetting(GetGroupStateId(_Page, groupDef.Id), groupDef.IsExpanded);
        }

        public void CalculateIfGroupsDisplayingNeeded(List<CardItem> presentedCardItems, CardItemVisibilityHelper cardItemVisibilityHelper)
        {
            if (!_IsGroupingSupported) return;
            // Grouping is turned off while a workflow wizard is in progress, or when any presented
            // item is required for insert. This keeps every row in one ungrouped sequence.
            _AreGroupsDisplayed = !cardItemVisibilityHelper.WorkflowWizardHelper.IsInProgress && !presentedCardItems.Any(ci => cardItemVisibilityHelper.IsCardItemRequiredForInsert(ci));
        }

        public void ExpandGroupsIfContainsFailedItem(List<CardItem> presentedCardItems)
        {
            // Only modified items are considered. `ToList` takes a snapshot before the groups are
            // expanded.
            foreach (CardItem ci in presentedCardItems.Where(item => item.IsModified).ToList())
            {
                ExpandGroupsIfContainsField(ci.Field.Name);
            }
        }

        /// <summary>
        /// Expands at most one group, the first collapsed row group that holds the field. Unlike
        /// `ExpandOrCollapseGroup`, this change is not saved to settings. Toolbar groups are never
        /// checked.
        /// </summary>
        public void ExpandGroupsIfContainsField(string fieldName)
        {
            foreach (CardItemGroupDefinition group in RowDefinitions.Where(gr => !gr.IsExpanded))
            {
                if (group.Fields.Any(f => f.Name == fieldName))
                {
                    group.IsExpanded = true;
                    break;
                }
            }
        }

        static bool LoadGroupState(Page page, CardItemGroupDefinition group)
        {
            return SessionManager.Instance.SettingsByLogin.LoadSettingBool(GetGroupStateId(page, group.Id), false);
        }

        static string GetGroupStateId(Page page, string groupId)
        {
            return string.Format("{0}_{1}_{2}", "CardGroupExpanded", page.Name, groupId);
        }

        CardItemGroupDefinition CreateHiddenGroupDefinition()
        {
            return new CardItemGroupDefinition()
            {
                IsVisible = false, 
                Id = "Hidden", 
                Title = "Hidden",
                IsExpanded = true,
                Fields = _Page.Fields
            };
        }

        public void CalculateFlatGroupingInfo(List<CardItem> presentedCardItems)
        {
            // Field names are used as both key and value; a duplicate name in the list makes
            // `ToDictionary` throw.
            var visibleFieldNames = presentedCardItems.ToDictionary(i => i.Field.Name, i => i.Field.Name);
            CalculateFlatGroupingInfo(visibleFieldNames);
        }

        public void CalculateFlatGroupingInfo(Dictionary<string, CardItemRow> rowsByFieldName)
        {
            var visibleFieldNames = rowsByFieldName.ToDictionary(r => r.Key, r => r.Key);
            CalculateFlatGroupingInfo(visibleFieldNames);
        }

        /// <summary>
        /// When grouping is off, the result is every visible field in group order with no headers.
        /// When it is on, each group with a visible field adds a header, but only if the group is
        /// visible. Then an expanded group adds one entry per field, and a collapsed group puts its
        /// fields into its header. Example: expanded A has x and y, collapsed B has z and w; the
        /// result is [A, x, y, B{z, w}]. Groups with no visible field add nothing.
        /// </summary>
        void CalculateFlatGroupingInfo(Dictionary<string, string> visibleFieldNames)
        {
            List<CardItemGroupOrItemId> flatInfo = new List<CardItemGroupOrItemId>();
            if (!_AreGroupsDisplayed)
            {
                for (int gi = 0; gi < RowDefinitions.Count; gi++)
                {
                    var group = RowDefinitions[gi];

                    foreach (Field f in group.Fields)
                    {
                        if (visibleFieldNames.ContainsKey(f.Name))
                        {
                            flatInfo.Add(new CardItemGroupOrItemId(f));
                        }
                    }
                }
                FlatInfo = flatInfo;
                return;
            }

            for (int gi = 0; gi < RowDefinitions.Count; gi++)
            {
                var group = RowDefinitions[gi];
                bool headerAdded = false;
                foreach (Field f in group.Fields)
                {
                    if (visibleFieldNames.ContainsKey(f.Name))
                    {
                        if (!headerAdded)
                        {
                            // Hidden groups get no header entry, so their fields appear as plain
                            // items.
                            if (group.IsVisible) flatInfo.Add(new CardItemGroupOrItemId(group.Id));
                            headerAdded = true;
                        }
                        if (group.IsExpanded)
                        {
                            flatInfo.Add(new CardItemGroupOrItemId(f));
                        }
                        else
                        {
                            // Expects the entry just added as this group's header to be the last
                            // one. Groups collapsed after `LoadDefinition` are visible, so their
                            // header was added above.
                            flatInfo[flatInfo.Count - 1].FieldsOfGroup.Add(f);
                        }
                    }
                }
            }

            FlatInfo = flatInfo;
        }

        /// <summary>
        /// When grouping is off, returns one hidden group that is always expanded and never
        /// focused. It holds the rows of all row groups in group order. When grouping is on,
        /// returns one header row for each group, with title, colors, a promoted-value summary,
        /// focus and barcode state, and its rows. Groups with no rows are left out.
        /// </summary>
        public CardItemGroupRowsContainer CollectRowGroups(Dictionary<string, CardItemRow> rowsByFieldName,
                                                           Dictionary<string, List<CardItemGroupRowProperty>> groupRowChanges,
                                                           CardFocusInfo focusInfo, 
                                                           bool isShortcutEnabled,
                                                           bool isBarcodeFocusVisible,
                                                           CardPageStyle pageStyle,
                                                           FieldsControl fieldsControl,
                                                           IEnumerable<Field> barcodableFields)
        {
            List<CardItemGroupRow> rowGroups = new List<CardItemGroupRow>();
            CardItemGroupRow crg;
            string collapseImage = IconFactory.Instance.GetAppImagePath(AppImageType.expand_less, IconViewType.ExtraAction);
            string expandImage = IconFactory.Instance.GetAppImagePath(AppImageType.expand_more, IconViewType.ExtraAction);

            CardItemGroupDefinition groupDef;
            if (!_AreGroupsDisplayed)
            {
                groupDef = CreateHiddenGroupDefinition();
                var c = CalculateHeaderColors(pageStyle, fieldsControl, groupDef);
                var title = CalculateHeaderTitle(fieldsControl, groupDef);
                crg = new CardItemGroupRow(groupDef, groupRowChanges, c, false, title, null, null, null, null, collapseImage, expandImage, MNColor.CARD_DISABLED_CAPTION);
                rowGroups.Add(crg);
                for (int gi = 0; gi < RowDefinitions.Count; gi++)
                {
                    groupDef = RowDefinitions[gi];
                    foreach (Field f in groupDef.Fields)
                    {
                        CardItemRow row;
                        if (rowsByFieldName.TryGetValue(f.Name, out row))
                        {
                            crg.Rows.Add(row);
                        }
                    }
                }
                return new CardItemGroupRowsContainer(rowGroups);
            }

            // A lazy query, so it is evaluated again on every `Contains` call below.
            var barcodableFieldNames = barcodableFields.Select(f => f.Name);
            for (int gi = 0; gi < RowDefinitions.Count; gi++)
            {
                groupDef = RowDefinitions[gi];
                var colors = CalculateHeaderColors(pageStyle, fieldsControl, groupDef);
                var title = CalculateHeaderTitle(fieldsControl, groupDef);
                var value = CalculateHeaderValue(rowsByFieldName, groupDef);
                // Null means the barcode indicator is off or the group has no barcodable field; no
                // barcode images are passed then. Otherwise it tells whether barcode focus is on
                // one of this group's fields.
                bool? barcodeFocused = isBarcodeFocusVisible
                                       && groupDef.Fields.Any(f => barcodableFieldNames.Contains(f.Name))
                                       ? focusInfo.HasBarcodeFocus && groupDef.Fields.Any(f => f.Name == focusInfo.BarcodeFocusFieldName)
                                       : (bool?) null;

                crg =
                    new CardItemGroupRow(
                        groupDef,
                        groupRowChanges,
                        colors,
                        isShortcutEnabled && focusInfo.HasPageFocus && focusInfo.RowFocusGroupId != null && focusInfo.RowFocusGroupId == groupDef.Id && focusInfo.RowFocusFieldName == null,
                        title,
                        value, 
                        barcodeFocused, 
                        barcodeFocused != null ? IconFactory.Instance.GetAppImagePath(AppImageType.barcode_focused, IconViewType.Toolbar) : null,
                        barcodeFocused != null ? IconFactory.Instance.GetAppImagePath(AppImageType.barcode, IconViewType.Toolbar) : null,
                        collapseImage, expandImage, MNColor.CARD_DISABLED_CAPTION);

                foreach (Field f in groupDef.Fields)
                {
                    CardItemRow row;
                    if (rowsByFieldName.TryGetValue(f.Name, out row))
                    {
                        crg.Rows.Add(row);
                    }
                }

                if (crg.Rows.Count > 0)
                {
                    rowGroups.Add(crg);
                }
            }

            return new CardItemGroupRowsContainer(rowGroups);
        }

        /// <summary>
        /// Defaults come from the page style and the theme. Visible groups can override the title
        /// color, and the background color through the `ValueColor` entry. Both overrides are
        /// looked up in `fieldsControl` by the group Id.
        /// </summary>
        static CardItemGroupRowStyle CalculateHeaderColors(CardPageStyle pageStyle, FieldsControl fieldsControl, CardItemGroupDefinition groupDef)
        {
            CardItemGroupRowStyle ret = new CardItemGroupRowStyle()
            {
                TitleColor = pageStyle.GroupFontStyle.TextColor,
                ValueColor = pageStyle.ValueFontStyle.TextColor,
                FocusedTitleColor = new MNColor(MNColorType.HighlightForeground),
                BackgroundColor = new MNColor(MNColorType.PageBackground),
                FocusedBackgroundColor = new MNColor(MNColorType.HighlightBackground)
            };

            if (!groupDef.IsVisible)
                return ret;

            var cc = fieldsControl.GetValue(groupDef.Id, FCItemType.CaptionColor);
            if (cc != null)
            {
                ret.TitleColor = MNColor.Parse(cc);
            }
            var bc = fieldsControl.GetValue(groupDef.Id, FCItemType.ValueColor);
            if (bc != null)
            {
                ret.BackgroundColor = MNColor.Parse(bc);
            }
            return ret;
        }

        static string CalculateHeaderTitle(FieldsControl fieldsControl, CardItemGroupDefinition groupDef)
        {
            // Hidden groups keep their own title. Visible groups use the `fieldsControl` caption
            // when one is set.
            if (!groupDef.IsVisible)
                return groupDef.Title;

            var title = fieldsControl.GetValue(groupDef.Id, FCItemType.Caption);
            if (title != null)
                return title;
            return groupDef.Title;
        }

        static string CalculateHeaderValue(Dictionary<string, CardItemRow> rowsByFieldName, CardItemGroupDefinition groupDef)
        {
            // No summary is built for hidden groups, or for groups whose first field is a
            // cacheable image.
            if (!groupDef.IsVisible || groupDef.Fields.First().IsCacheableImage)
                return null;

            List<string> values = new List<string>();
            foreach (Field f in groupDef.ValueFields)
            {
                CardItemRow row;
                if (rowsByFieldName.TryGetValue(f.Name, out row))
                {
                    // Values that are blank after trimming are skipped, but the untrimmed value is
                    // kept.
                    if (!string.IsNullOrEmpty(row.VisibleValue.Trim()))
                    {
                        values.Add(row.VisibleValue);
                    }
                }
            }

            // Pads the values so the join gives spaced separators: "A", "B", "C" become "A ", " B
            // ", " C", joined as "A | B | C". A single value stays as it is, and no values give an
            // empty string.
            if (values.Count > 1)
            {
                for (int x = 0; x < values.Count; x++)
                {
                    if (x == 0)
                    {
                        values[x] = values[x] + " ";
                    }
                    else if (x == values.Count - 1)
                    {
                        values[x] = " " + values[x];
                    }
                    else
                    {
                        values[x] = " " + values[x] + " ";
                    }
                }
            }

            return string.Join("|", values.ToArray());
        }
    }
}
