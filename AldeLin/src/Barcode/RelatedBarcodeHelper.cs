/*
 * Turns a scanned or typed barcode into field values for a list or card field. Candidate barcode
 * fields are either used directly with the barcode as their value or, for lookup relations,
 * matched by loading the related page's records filtered by the barcode; chained relations are
 * then walked back through their code fields until one record remains or the user picks one.
 * Instance methods store the caller's selection, cache and cancel callbacks and show menus and
 * dialogs. The static methods do the filtering, loading and chain walking, so they can run inside
 * BackgroundWorkStarter jobs and report back through finished delegates. Destroy drops the stored
 * callbacks.
 */
using AldeLin.Barcode.Exceptions;
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.Common;
using AldeLin.List;
using AldeLin.List.Filter;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Pages;
using AldeLin.Resources.Strings;
using AldeLin.Utils.Modal;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeLin.Barcode
{
    /// <summary>
    /// One instance serves one selection at a time: each HandleFieldSelection or SmartScan call
    /// overwrites the stored callbacks, and the menu and download handlers read them back later,
    /// possibly after a background job has finished.
    /// </summary>
    class RelatedBarcodeHelper
    {
        /// <summary>
        /// Receives the chosen field and its values. OnMenuClicked and
        /// OnDownloadRelatedListByBarcodeFinished set it to null right after calling it, so a
        /// second result for the same selection finds nothing to call.
        /// </summary>
        private Action<FieldSelectionResult> _FieldSelectedCallback;
        /// <summary>
        /// Optional lookup consulted by OnMenuClicked before any download; a non-null
        /// CacheCheckResult is delivered as the selection and no list is loaded.
        /// </summary>
        private Func<BarcodeFieldInfo, CacheCheckResult> _CacheCheckCallback;
        /// <summary>
        /// Handed to every background job this instance starts and placed into
        /// DownloadRelatedListParam, so nested loads can show progress and modal prompts through
        /// it.
        /// </summary>
        private IProgressView _ProgressView;
        /// <summary>
        /// Modal owner used for error boxes and the multiple-record dialog raised by the result
        /// handlers, which is separate from the owner parameter that only anchors the field menu.
        /// </summary>
        private object _Owner;
        /// <summary>
        /// Called with true when a download fails or finds nothing, and with false when the field
        /// menu or the multiple-record list is dismissed without a choice. Only the eight-parameter
        /// HandleFieldSelection overload and the smart-scan menu paths assign it.
        /// </summary>
        private Action<bool> _RelatedListDownloadCanceledCallback;
        /// <summary>
        /// List-level filters; DownloadRelatedListByBarcode adds the ones that
        /// CollectListPredefinedFilters picks for the relation, and only for direct lookups whose
        /// OriginalRelation is null.
        /// </summary>
        private List<FilterCriteria> _ListPredefinedFilters;


        /// <summary>
        /// No callbacks are set here; they come with each HandleFieldSelection or SmartScan call.
        /// </summary>
        public RelatedBarcodeHelper(IProgressView progressView, object owner, List<FilterCriteria> listPredefinedFilters)
        {
            _ProgressView = progressView;
            _Owner = owner;
            _ListPredefinedFilters = listPredefinedFilters;
        }

        /// <summary>
        /// Stores only the selection callback, so cache and cancel callbacks stored by an earlier
        /// call on this instance stay in effect for this selection.
        /// </summary>
        public void HandleFieldSelection(ViewModelController.MNRect menuRect, object owner, IList<BarcodeFieldInfo> fieldInfos, string barcode,
            Action<FieldSelectionResult> fieldSelectedCallback, Dictionary<Relation, IList<FilterCriteria>> predefinedFilters)
        {
            _FieldSelectedCallback = fieldSelectedCallback;
            ShowMenuIfNeeded(menuRect, owner, fieldInfos, barcode, predefinedFilters);
        }

        /// <summary>
        /// Forwards with a null cache check; because the eight-parameter overload assigns both
        /// fields, any cache callback from an earlier call is cleared.
        /// </summary>
        public void HandleFieldSelection(ViewModelController.MNRect menuRect, object owner, IList<BarcodeFieldInfo> fieldInfos, string barcode,
            Action<FieldSelectionResult> fieldSelectedCallback, Dictionary<Relation, IList<FilterCriteria>> predefinedFilters, Action<bool> relatedListDownloadCanceledCallback)
        {
            HandleFieldSelection(menuRect, owner, fieldInfos, barcode, fieldSelectedCallback, null, predefinedFilters, relatedListDownloadCanceledCallback);
        }

        /// <summary>
        /// The cancel and cache callbacks must be stored before delegating, because a single-entry
        /// menu resolves at once inside ShowMenuIfNeeded and OnMenuClicked reads them immediately.
        /// </summary>
        public void HandleFieldSelection(ViewModelController.MNRect menuRect, object owner, IList<BarcodeFieldInfo> fieldInfos, string barcode,
            Action<FieldSelectionResult> fieldSelectedCallback, Func<BarcodeFieldInfo, CacheCheckResult> cacheCheckCallback,
            Dictionary<Relation, IList<FilterCriteria>> predefinedFilters, Action<bool> relatedListDownloadCanceledCallback)
        {
            _RelatedListDownloadCanceledCallback = relatedListDownloadCanceledCallback;
            _CacheCheckCallback = cacheCheckCallback;
            HandleFieldSelection(menuRect, owner, fieldInfos, barcode, fieldSelectedCallback, predefinedFilters);
        }

        /// <summary>
        /// Manual selection: with a null barcode the menu shows plain field names and OnMenuClicked
        /// hands back the chosen field with a null value, without downloading; the empty filter
        /// dictionary is never consulted on that path.
        /// </summary>
        public void HandleFieldSelection(ViewModelController.MNRect menuRect, object owner,
            IList<BarcodeFieldInfo> fieldInfos, Action<FieldSelectionResult> fieldSelectedCallback)
        {
            _FieldSelectedCallback = fieldSelectedCallback;
            ShowMenuIfNeeded(menuRect, owner, fieldInfos, null, new Dictionary<Relation, IList<FilterCriteria>>());
        }

        /// <summary>
        /// Reads the offline state once on the calling thread and passes the same flag to the
        /// worker and to the finish handler, so every download of one scan uses one connection
        /// mode.
        /// </summary>
        public void SmartScan(ViewModelController.MNRect menuRect, object owner, SmartScanSearchFieldInfo smartScanSearchFieldInfo, string barcode,
            Action<FieldSelectionResult> fieldSelectedCallback, Action<bool> relatedListDownloadCanceledCallback)
        {
            var isConnectedOffline = ConnectionStateManager.Inst.IsConnectedOffline;
            // With no lookup candidates there is nothing to download, so the finish handler runs
            // synchronously with an empty result set.
            if (smartScanSearchFieldInfo.LookupSmartScanningFieldInfos.Count == 0)
            {
                // RelationsWithFilters is null here, but it is read only through
                // ShowMoreResultFoundAndCheckRelationsIfNeeded, which needs a lookup result with
                // records, and this empty Results array has none.
                OnSmartScanningListDownloadingFinished(null, new SmartScanListDownloadingResult()
                {
                    Results = new RelatedResult[] { },
                    RelationsWithFilters = null,
                    IsConnectedOffline = isConnectedOffline
                },
                smartScanSearchFieldInfo.LocalNotRegexFieldInfos, smartScanSearchFieldInfo.LocalSmartScanningFieldInfos,
                menuRect, owner, barcode, fieldSelectedCallback, relatedListDownloadCanceledCallback);
                return;
            }

            // The first delegate runs on a worker and returns the combined results; the second
            // receives either the exception or the result and performs the menu and dialog work.
            Utils.BackgroundWorkHelper.BackgroundWorkStarter.StartWithRet<SmartScanListDownloadingResult>(_ProgressView, delegate (IProgressView p)
            {
                Utils.ThreadHierarchy.Inst.SetName("sms");
                return DownloadingListsForSmartScanning(p, smartScanSearchFieldInfo.LookupSmartScanningFieldInfos, barcode, isConnectedOffline);
            }, delegate (Exception ex, SmartScanListDownloadingResult res)
            {
                OnSmartScanningListDownloadingFinished(ex, res,
                smartScanSearchFieldInfo.LocalNotRegexFieldInfos, smartScanSearchFieldInfo.LocalSmartScanningFieldInfos,
                menuRect, owner, barcode, fieldSelectedCallback, relatedListDownloadCanceledCallback);
                return;
            });
        }

        /// <summary>
        /// Sorts the candidates into three lists, keeping input order. Example with barcode
        /// "12345": any entry with a Relation goes to LookupSmartScanningFieldInfos together with
        /// its filters; a barcode field without regex and DataLength 5 or 0 goes to
        /// LocalNotRegexFieldInfos, while DataLength 4 drops it; a regex field goes to
        /// LocalSmartScanningFieldInfos only if its pattern matches.
        /// </summary>
        public static SmartScanSearchFieldInfo CalculateSmartScanSearchFieldInfo(string barcode, IList<KeyValuePair<BarcodeFieldInfo, Dictionary<Relation, IList<FilterCriteria>>>> fieldInfos)
        {
            SmartScanSearchFieldInfo calculatedFields = new SmartScanSearchFieldInfo
            {
                LocalNotRegexFieldInfos = new List<BarcodeFieldInfo>(),
                LocalSmartScanningFieldInfos = new List<BarcodeFieldInfo>(),
                LookupSmartScanningFieldInfos = new List<KeyValuePair<BarcodeFieldInfo, Dictionary<Relation, IList<FilterCriteria>>>>()
            };

            foreach (var fieldWithFilter in fieldInfos)
            {
                var fi = fieldWithFilter.Key;
                // Lookup entries are kept without checking the barcode here; regex splitting and
                // length checks happen per field during the download.
                if (fi.Relation != null)
                {
                    calculatedFields.LookupSmartScanningFieldInfos.Add(fieldWithFilter);
                    continue;
                }

                // A field without relation that is not marked as a barcode field cannot take the
                // scan and is left out of every list.
                if (!fi.Field.IsBarcode)
                {
                    continue;
                }

                if (!fi.Field.HasRegex)
                {
                    // DataLength of zero or less means no length limit; a barcode longer than the
                    // field is dropped, the same rule CheckBarcodeLength enforces for related
                    // fields.
                    if (fi.Field.DataLength <= 0 || fi.Field.DataLength >= barcode.Length)
                    {
                        calculatedFields.LocalNotRegexFieldInfos.Add(fi);
                    }
                }
                else
                {
                    // The pattern is compiled for every call; Regex.Match succeeds on a match
                    // anywhere in the barcode unless the pattern itself is anchored.
                    System.Text.RegularExpressions.Regex regEx = new System.Text.RegularExpressions.Regex(fi.Field.RegEx);
                    if (regEx.Match(barcode).Success)
                    {
                        calculatedFields.LocalSmartScanningFieldInfos.Add(fi);
                    }
                }
            }

            return calculatedFields;
        }

        /// <summary>
        /// Order-sensitive: the lists are compared position by position, so the same entries in a
        /// different order compare unequal. Lookup entries must also carry filter dictionaries with
        /// the same relations and filters equal under FilterHelper.CompareFilters.
        /// </summary>
        public static bool CompareSmartScanFieldInfos(SmartScanSearchFieldInfo first, SmartScanSearchFieldInfo second)
        {
            if (first.LocalNotRegexFieldInfos.Count != second.LocalNotRegexFieldInfos.Count ||
                first.LocalSmartScanningFieldInfos.Count != second.LocalSmartScanningFieldInfos.Count ||
                first.LookupSmartScanningFieldInfos.Count != second.LookupSmartScanningFieldInfos.Count
                )
            {
                return false;
            }

            for (int i = 0; i < first.LocalNotRegexFieldInfos.Count; i++)
            {
                BarcodeFieldInfo f = first.LocalNotRegexFieldInfos[i];
                BarcodeFieldInfo s = second.LocalNotRegexFieldInfos[i];

                if (!CompareBarcodeFieldInfos(f, s))
                {
                    return false;
                }
            }

            for (int i = 0; i < first.LocalSmartScanningFieldInfos.Count; i++)
            {
                BarcodeFieldInfo f = first.LocalSmartScanningFieldInfos[i];
                BarcodeFieldInfo s = second.LocalSmartScanningFieldInfos[i];

                if (!CompareBarcodeFieldInfos(f, s))
                {
                    return false;
                }
            }

            for (int i = 0; i < first.LookupSmartScanningFieldInfos.Count; i++)
            {
                KeyValuePair<BarcodeFieldInfo, Dictionary<Relation, IList<FilterCriteria>>> f = first.LookupSmartScanningFieldInfos[i];
                KeyValuePair<BarcodeFieldInfo, Dictionary<Relation, IList<FilterCriteria>>> s = second.LookupSmartScanningFieldInfos[i];

                BarcodeFieldInfo fi = f.Key;
                BarcodeFieldInfo si = s.Key;

                if (!CompareBarcodeFieldInfos(fi, si))
                {
                    return false;
                }

                Dictionary<Relation, IList<FilterCriteria>> fD = f.Value;
                Dictionary<Relation, IList<FilterCriteria>> sD = s.Value;

                // Equal counts plus every key of the first dictionary being found in the second
                // means both hold the same set of relations.
                if (fD.Count != sD.Count)
                {
                    return false;
                }

                foreach (var d in fD)
                {
                    if (!sD.TryGetValue(d.Key, out IList<FilterCriteria> value))
                    {
                        return false;
                    }

                    if (!FilterHelper.CompareFilters(d.Value, value))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Compares Field, Relation, RelatedField and OriginalRelation with ==; AllRelations is not
        /// part of the comparison.
        /// </summary>
        public static bool CompareBarcodeFieldInfos(BarcodeFieldInfo firstBarcodeFieldInfo, BarcodeFieldInfo secondBarcodeFieldInfo)
        {
            return firstBarcodeFieldInfo.Field == secondBarcodeFieldInfo.Field &&
                firstBarcodeFieldInfo.Relation == secondBarcodeFieldInfo.Relation &&
                firstBarcodeFieldInfo.RelatedField == secondBarcodeFieldInfo.RelatedField &&
                firstBarcodeFieldInfo.OriginalRelation == secondBarcodeFieldInfo.OriginalRelation;
        }

        /// <summary>
        /// Binds the menu choice to OnMenuClicked, which resolves the chosen id as an index into
        /// the same fieldInfos list and downloads with these relation filters.
        /// </summary>
        private void ShowMenuIfNeeded(ViewModelController.MNRect menuRect, object owner, IList<BarcodeFieldInfo> fieldInfos, string barcode,
            Dictionary<Relation, IList<FilterCriteria>> predefinedFilters)
        {
            ShowMenuIfNeeded(menuRect, owner, fieldInfos, barcode, delegate (string menuId)
            {
                OnMenuClicked(menuId, fieldInfos, barcode, predefinedFilters);
            });
        }

        /// <summary>
        /// A single menu entry is chosen at once with no menu and no sound. Otherwise an error
        /// sound marks a scan that matched more than one field, the modal menu opens, and
        /// dismissing it reports a cancel with false.
        /// </summary>
        private void ShowMenuIfNeeded(ViewModelController.MNRect menuRect, object owner, IList<BarcodeFieldInfo> fieldInfos, string barcode, Action<string> onMenuClicked)
        {
            // A null barcode means a manual pick, so group entries are captioned with the field's
            // own name instead of related field and page.
            bool localNamesOnly = barcode == null;
            IList<MNMenuItem> items = CollectMenuItems(fieldInfos, localNamesOnly);
            // Ids are positions in fieldInfos, so passing item.Id on lets the handler index that
            // list directly.
            if (items.Count == 1)
            {
                MNMenuItem item = items[0];
                onMenuClicked(item.Id);
                return;
            }

            if (!string.IsNullOrEmpty(barcode))
            {
                Utils.Utilities.PlaySound(Settings.SoundType.Error);
            }

            Utils.MNPlatform.Inst.ModalMenuHandler.Show(items, delegate (string s)
            {
                onMenuClicked(s);
            }, owner, menuRect, delegate
            {
                Utils.ActionHelper.Call(_RelatedListDownloadCanceledCallback, false);
            });
        }

        /// <summary>
        /// Builds menu items whose ids are running indexes over fieldInfos in input order, which
        /// OnMenuClicked and the smart-scan menu use as list positions. Example: [A, B via R1, B
        /// via R2] gives item "0" captioned A, then a group B holding "1" and "2" captioned with
        /// the related field and page names.
        /// </summary>
        private IList<MNMenuItem> CollectMenuItems(IList<BarcodeFieldInfo> fieldInfos, bool localNamesOnly)
        {
            var menuItems = new List<MNMenuItem>();
            Field lastField = null;
            List<List<BarcodeFieldInfo>> groupedByFields = new List<List<BarcodeFieldInfo>>();
            List<BarcodeFieldInfo> group = null;
            //grouping
            foreach (BarcodeFieldInfo barcodeFieldInfo in fieldInfos)
            {
                // Only consecutive entries with the same Field share a group; the same field
                // appearing again after a different one starts a new group.
                if (lastField == null || barcodeFieldInfo.Field != lastField)
                {
                    group = new List<BarcodeFieldInfo>();
                    groupedByFields.Add(group);
                    lastField = barcodeFieldInfo.Field;
                }
                group.Add(barcodeFieldInfo);
            }

            MNMenuItemGroup lastMenuGroup = null;
            int index = -1;
            for (int i = 0; i < groupedByFields.Count; i++)
            {
                group = groupedByFields[i];
                for (int j = 0; j < group.Count; j++)
                {
                    index++;
                    string id = index.ToString();
                    BarcodeFieldInfo bfi = group[j];
                    string caption;
                    // A field with one entry becomes a plain item captioned with the field name,
                    // even when that entry is a lookup.
                    if (group.Count == 1)
                    {
                        caption = bfi.Field.LocalizedName;
                        menuItems.Add(new MNMenuItem(id, caption));
                    }
                    else
                    {
                        // The first entry of a multi-entry group creates the header item named
                        // after the field; it and the rest of the entries are nested under it.
                        if (j == 0)
                        {
                            lastMenuGroup = new MNMenuItemGroup(bfi.Field.LocalizedName);
                            menuItems.Add(lastMenuGroup);
                        }
                        caption = GetBarcodeFieldCaption(bfi, localNamesOnly);
                        lastMenuGroup.Items.Add(new MNMenuItem(id, caption));
                    }
                }
            }

            // When everything falls into one group the header is dropped and its children are
            // returned as a flat menu; for [B via R1, B via R2] that is two items with ids "0" and
            // "1".
            if (menuItems.Count == 1 && menuItems[0] is MNMenuItemGroup)
            {
                return ((MNMenuItemGroup)menuItems[0]).Items;
            }

            return menuItems;
        }

        /// <summary>
        /// Lookup entries read "related field (related page)"; entries without a relation, and all
        /// entries during a manual pick, use the field's localized name.
        /// </summary>
        private string GetBarcodeFieldCaption(BarcodeFieldInfo barcodeFieldInfo, bool localNamesOnly)
        {
            if (barcodeFieldInfo.Relation == null || localNamesOnly)
            {
                return barcodeFieldInfo.Field.LocalizedName;
            }

            return string.Format("{0} ({1})", barcodeFieldInfo.RelatedField.LocalizedName,
                barcodeFieldInfo.Relation.RelatedPage.LocalizedName);
        }

        /// <summary>
        /// Returns one inner list per filter item that has barcode field infos, skipping the rest;
        /// only the filter's predefined criteria are passed, with an empty user criteria list.
        /// </summary>
        public static IList<IList<BarcodeFieldInfo>> GetBarcodeFieldsForPage(Page page, AldeLin.List.Filter.ListFilter filter, bool skipFlowField)
        {
            IList<IList<BarcodeFieldInfo>> result = new List<IList<BarcodeFieldInfo>>();
            IList<FilterItem> filterItems = FilterHelper.GetFilterItems(page, filter.Predefined, new List<ListFilterCriteria>(), skipFlowField);
            foreach (var filterItem in filterItems)
            {
                if (filterItem.BarcodeFieldInfos.Count > 0)
                {
                    result.Add(filterItem.BarcodeFieldInfos);
                }
            }
            return result;
        }

        /// <summary>
        /// Result order: the field itself when it is a barcode field, then for each lookup relation
        /// one entry per barcode field of the related page, followed by the chained entry from
        /// CollectCodeFieldRelationBarcodes. All entries carry the same Field, so CollectMenuItems
        /// places them in one group.
        /// </summary>
        public static IList<BarcodeFieldInfo> GetBarcodeFieldsForField(Field field)
        {
            List<BarcodeFieldInfo> barcodeFieldInfos = new List<BarcodeFieldInfo>();
            if (field.IsBarcode)
            {
                BarcodeFieldInfo barcodeFieldInfo = new BarcodeFieldInfo();
                barcodeFieldInfo.Field = field;
                barcodeFieldInfos.Add(barcodeFieldInfo);
            }

            foreach (Relation relation in field.Relations.Values)
            {
                // Relations that are not lookups contribute no entries.
                if (!relation.IsLookup)
                {
                    continue;
                }

                foreach (Field lookupBarcodeField in relation.RelatedPage.GetBarcodeFieldsForFilter())
                {
                    BarcodeFieldInfo barcodeFieldInfo = new BarcodeFieldInfo();
                    barcodeFieldInfo.Field = field;
                    barcodeFieldInfo.Relation = relation;
                    barcodeFieldInfo.RelatedField = lookupBarcodeField;
                    // AllRelations starts with just this relation; DownloadRelatedListByBarcode
                    // removes it after the search, leaving no further relation to walk for a
                    // direct lookup.
                    barcodeFieldInfo.AllRelations = new List<Relation> { relation };
                    barcodeFieldInfos.Add(barcodeFieldInfo);
                }

                // The chained entry starts with OriginalRelation set and an empty path;
                // CollectCodeFieldRelationBarcodes fills Relation, RelatedField and AllRelations.
                CollectCodeFieldRelationBarcodes(barcodeFieldInfos, relation, new BarcodeFieldInfo
                {
                    Field = field,
                    OriginalRelation = relation,
                    AllRelations = new List<Relation>()
                });
            }

            return barcodeFieldInfos;
        }

        /// <summary>
        /// Same construction as GetBarcodeFieldsForField but for the card item's single Relation,
        /// which is used without an IsLookup check; a barcode field with a regex returns only its
        /// own entry and skips all lookups.
        /// </summary>
        public static IList<BarcodeFieldInfo> GetBarcodeFieldsForCardItem(CardItem item)
        {
            List<BarcodeFieldInfo> barcodeFieldInfos = new List<BarcodeFieldInfo>();
            if (item.Field.IsBarcode)
            {
                BarcodeFieldInfo barcodeFieldInfo = new BarcodeFieldInfo();
                barcodeFieldInfo.Field = item.Field;
                barcodeFieldInfos.Add(barcodeFieldInfo);

                if (item.Field.HasRegex)
                {
                    return barcodeFieldInfos;
                }
            }

            if (item.Relation != null)
            {
                foreach (Field lookupBarcodeField in item.Relation.RelatedPage.GetBarcodeFieldsForFilter())
                {
                    BarcodeFieldInfo barcodeFieldInfo = new BarcodeFieldInfo();
                    barcodeFieldInfo.Field = item.Field;
                    barcodeFieldInfo.Relation = item.Relation;
                    barcodeFieldInfo.RelatedField = lookupBarcodeField;
                    barcodeFieldInfo.AllRelations = new List<Relation> { item.Relation };
                    barcodeFieldInfos.Add(barcodeFieldInfo);
                }

                CollectCodeFieldRelationBarcodes(barcodeFieldInfos, item.Relation, new BarcodeFieldInfo
                {
                    Field = item.Field,
                    OriginalRelation = item.Relation,
                    AllRelations = new List<Relation>()
                });
            }
            return barcodeFieldInfos;
        }

        /// <summary>
        /// Depth-first walk through the code fields of the related page and their relations,
        /// appending each visited relation to info.AllRelations. Example: R1's page has code field
        /// C with relation R2 to a page holding barcode field B; info ends with AllRelations [R2],
        /// Relation R2, RelatedField B and OriginalRelation R1. The same info object is filled
        /// throughout, and a return ends only the current level, leaving the caller's loops
        /// running.
        /// </summary>
        private static void CollectCodeFieldRelationBarcodes(List<BarcodeFieldInfo> result, Relation relation, BarcodeFieldInfo info)
        {
            // A relation without code fields ends the walk along that branch.
            if (relation.RelatedPgCodeFields == null)
            {
                return;
            }

            foreach (Field field in relation.RelatedPgCodeFields)
            {
                foreach (Relation relatedPgRelation in field.Relations.Values)
                {
                    var page = relatedPgRelation.RelatedPage;
                    info.AllRelations.Add(relatedPgRelation);
                    // The loop body returns on its first pass, so this takes the page's first
                    // barcode filter field if it has one; a page without any lets the walk descend
                    // one relation further.
                    foreach (Field lookupBarcodeField in page.GetBarcodeFieldsForFilter())
                    {
                        info.Relation = relatedPgRelation;
                        info.RelatedField = lookupBarcodeField;
                        result.Add(info);
                        return;
                    }

                    CollectCodeFieldRelationBarcodes(result, relatedPgRelation, info);
                }
            }
        }

        /// <summary>
        /// menuItemId is a position in fieldInfos, as produced by CollectMenuItems. Entries without
        /// a relation, and any manual pick, return the barcode (or null) as the field's value;
        /// lookup entries go through the cache check and then a background download.
        /// </summary>
        private void OnMenuClicked(string menuItemId, IList<BarcodeFieldInfo> fieldInfos, string barcode, Dictionary<Relation, IList<FilterCriteria>> filters)
        {
            int selectedIndex = Convert.ToInt32(menuItemId);
            BarcodeFieldInfo info = fieldInfos[selectedIndex];
            // The description shown to the caller is the barcode itself.
            if (info.Relation == null || barcode == null)
            {
                if (_FieldSelectedCallback != null)
                {
                    _FieldSelectedCallback(new FieldSelectionResult()
                    {
                        Info = info,
                        Values = new FieldAndValue[] { new FieldAndValue(info.Field, barcode) },
                        Description = (barcode)
                    });
                    // Cleared after the call so the selection is delivered once.
                    _FieldSelectedCallback = null;
                }
                return;
            }

            // A non-null cache result is delivered as the selection and no list is downloaded.
            if (_CacheCheckCallback != null)
            {
                CacheCheckResult cacheCheckResult = _CacheCheckCallback(info);
                if (cacheCheckResult != null)
                {
                    if (_FieldSelectedCallback != null)
                    {
                        _FieldSelectedCallback(new FieldSelectionResult()
                        {
                            Info = info,
                            Values = cacheCheckResult.Values,
                            Description = (cacheCheckResult.Description)
                        });
                        _FieldSelectedCallback = null;
                    }
                    return;
                }
            }

            // Fresh per click and passed by ref, so CheckOnlineCall inside the download can record
            // that the online-call check already happened during this search.
            bool isOnlineCallChecked = false;
            Utils.BackgroundWorkHelper.BackgroundWorkStarter.StartWithRet<RelatedResult>(_ProgressView, delegate (IProgressView p)
            {
                Utils.ThreadHierarchy.Inst.SetName("drl");
                return DownloadRelatedListByBarcode(info, barcode, _ListPredefinedFilters, ref isOnlineCallChecked, new DownloadRelatedListParam()
                {
                    ProgressView = _ProgressView,
                    ModalOwner = _Owner,
                    IsConnectedOffline = ConnectionStateManager.Inst.IsConnectedOffline,
                    FiltersByRelation = filters
                });
            }, delegate (Exception ex, RelatedResult res)
            {
                // Runs with either the exception or the result of the worker.
                OnDownloadRelatedListByBarcodeFinished(ex, res);
            });
        }

        /// <summary>
        /// Defaults to showing the progress message and the multiple-record dialog.
        /// </summary>
        public static RelatedResult DownloadRelatedListByBarcode(BarcodeFieldInfo fieldInfo, string barcode, List<FilterCriteria> listPredefinedFilters, ref bool isOnlineCallChecked,
            DownloadRelatedListParam param)
        {
            return DownloadRelatedListByBarcode(fieldInfo, barcode, listPredefinedFilters, true, true, ref isOnlineCallChecked, param);
        }

        /// <summary>
        /// Builds the filters for the related page: this relation's filters from param, the barcode
        /// as a filter on the related field (or one filter per regex part), the page's predefined
        /// filters, and list filters for direct lookups. Filters on global fields are dropped
        /// before loading. Several records go to HandleCheckRelationResult, a single record with
        /// relations left on the path goes to CheckRelations, and the rest to
        /// HandleDifferentCodeAndDescField. A barcode longer than a target field throws
        /// BarcodeTooLongException.
        /// </summary>
        public static RelatedResult DownloadRelatedListByBarcode(BarcodeFieldInfo fieldInfo, string barcode, List<FilterCriteria> listPredefinedFilters, bool showProgressMessage, bool showMoreResultFound, ref bool isOnlineCallChecked,
            DownloadRelatedListParam param)
        {
            if (showProgressMessage)
            {
                param.ProgressView.ProgressMessage = Strings.PLEASE_WAIT;
            }

            List<FilterCriteria> filters = new List<FilterCriteria>();
            // ToList copies the stored filters, so adding barcode criteria below does not change
            // the lists held in param.FiltersByRelation.
            if (param.FiltersByRelation != null && param.FiltersByRelation.Count > 0)
            {
                if (param.FiltersByRelation.ContainsKey(fieldInfo.Relation))
                {
                    filters = param.FiltersByRelation[fieldInfo.Relation].ToList();
                }
            }

            IDictionary<Field, string> splittedBarcodes = null;
            // For a regex related field the barcode is split into values per field of the related
            // page; a null split falls back to filtering the whole barcode on the related field.
            if (fieldInfo.RelatedField.HasRegex)
            {
                splittedBarcodes = BarcodeHelper.Split(fieldInfo.Relation.RelatedPage, fieldInfo.RelatedField, barcode);
            }

            if (splittedBarcodes == null)
            {
                // Checked before the criterion is added; for example DataLength 10 with a
                // 12-character barcode throws, while 10 characters pass.
                CheckBarcodeLength(barcode, fieldInfo.RelatedField);
                filters.Add(new FilterCriteria(fieldInfo.RelatedField, FieldValueFactory.CreateWithRealValue(fieldInfo.RelatedField, barcode)));
            }
            else
            {
                foreach (var pair in splittedBarcodes)
                {
                    CheckBarcodeLength(pair.Value, pair.Key);
                    filters.Add(new FilterCriteria(pair.Key, FieldValueFactory.CreateWithRealValue(pair.Key, pair.Value)));
                }

                // For every field in the same regex category as the related field that Split
                // produced no value for, the first filter with that field's name is removed,
                // including one that came from FiltersByRelation, so those fields are filtered
                // only by parts the split returned.
                foreach (var barcodeField in fieldInfo.Relation.RelatedPage.Fields.Where(delegate (Field f)
                {
                    return BarcodeHelper.IsFieldBelongToRegexCategory(fieldInfo.RelatedField, f);
                }))
                {
                    if (!splittedBarcodes.ContainsKey(barcodeField))
                    {
                        FilterCriteria containedFilter = filters.FirstOrDefault(f => f.Field.Name == barcodeField.Name);
                        if (containedFilter != null)
                        {
                            filters.Remove(containedFilter);
                        }
                    }
                }
            }
            // Page predefined filters are added after the barcode criteria.
            FilterHelper.AddPagePredefinedFilters(fieldInfo.Relation.RelatedPage, filters);
            // List-level filters apply only to direct lookups; chained entries search a page
            // reached through other relations and get none.
            if (fieldInfo.OriginalRelation == null)
            {
                filters.AddRange(FilterHelper.CollectListPredefinedFilters(listPredefinedFilters, fieldInfo.Relation));
            }

            //do not call service if we have global filters only
            IList<ListItem> listItems;
            // Global-field filters are not sent to the loader; when nothing else is left the load
            // is skipped and the result is empty, which ends as a not-found for the caller.
            List<FilterCriteria> filtersWithoutGlobal = new List<FilterCriteria>();
            foreach (var filter in filters)
            {
                if (filter.Field.IsGlobal)
                {
                    continue;
                }
                filtersWithoutGlobal.Add(filter);
            }
            if (filtersWithoutGlobal.Count == 0)
            {
                listItems = new ListItem[] { };
            }
            else
            {
                // May prompt about the online call; the settings id combines the fixed id with the
                // related page, and the ref flag records that the check was made.
                ListAndCard.ActionProcessing.PageActionBase.CheckOnlineCall(fieldInfo.Relation.RelatedPage,
                    Utils.DontAskOrRememberHelper.MakeSettingsId(Utils.DontAskOrRememberHelper.Id.OnlineCallDownloadRelatedListByBarcode, fieldInfo.Relation.RelatedPage),
                    param.ProgressView, ref isOnlineCallChecked, param.ModalOwner);
                listItems = LoadOrDownloadListItems(fieldInfo.Relation.RelatedPage, filtersWithoutGlobal, param.IsConnectedOffline, param.ProgressView, param.ResultCache);
            }

            // Global filters are passed as null here, so additional code values come only from the
            // loaded records.
            RelatedResult result = CreateRelatedResult(fieldInfo, fieldInfo.Relation, listItems, null);
            // The finished delegate overwrites result, and the method returns whatever result
            // holds once HandleCheckRelationResult returns.
            if (result.Count > 1)
            {
                HandleCheckRelationResult(showMoreResultFound ? ShowMoresultFound.Show : ShowMoresultFound.No, fieldInfo, result, fieldInfo.Relation, param, delegate (RelatedResult res)
                {
                    result = res;
                }, result);
                return result;
            }

            // Removes the relation just searched, so AllRelations keeps only the relations still
            // to walk and its last element is the next one to check.
            fieldInfo.AllRelations.Remove(fieldInfo.Relation);
            // One record and a path relation other than the original one left means the chain
            // continues; a walk that ends with records is returned, otherwise the code/description
            // handling below still runs on the latest result.
            if (result.Count == 1 && fieldInfo.AllRelations.Any(x => x != fieldInfo.OriginalRelation))
            {
                CheckRelations(showMoreResultFound ? ShowMoresultFound.Show : ShowMoresultFound.No, fieldInfo, result, fieldInfo.AllRelations.Last(), param, delegate (RelatedResult relatedPageResult)
                {
                    result = relatedPageResult;
                });
                if (result.Count > 0)
                {
                    return result;
                }
            }
            // Reached for zero records, for direct lookups, and for chains with nothing left to
            // walk.
            HandleDifferentCodeAndDescField(fieldInfo, result, param, delegate (RelatedResult newResult)
            {
                result = newResult;
            });
            return result;
        }


        // If the description field differs from the code field and there is only 1 result we search again
        // by applying filter on the code field with the value field and filtering cache by the rest filters (silent call)
        private static void HandleDifferentCodeAndDescField(BarcodeFieldInfo fieldInfo, RelatedResult result, DownloadRelatedListParam param,
            Action<RelatedResult> finished)
        {
            // Only chained entries with exactly one record are searched again; every other result
            // is passed through unchanged.
            if (result.Count != 1 || fieldInfo.OriginalRelation == null)
            {
                finished(result);
                return;
            }

            // The original relation is searched again when it has its own filters, when its code
            // and description fields differ, or when it has additional code fields; otherwise the
            // code value itself becomes the description.
            if ((param.FiltersByRelation != null && param.FiltersByRelation.Count > 0 && param.FiltersByRelation[fieldInfo.OriginalRelation].Count > 0) ||
                fieldInfo.OriginalRelation.RelatedPgCodeField != fieldInfo.OriginalRelation.RelatedPgDescField ||
                fieldInfo.OriginalRelation.RelatedPgAdditionalCodeFields != null && fieldInfo.OriginalRelation.RelatedPgAdditionalCodeFields.Count > 0)
            {
                // Copied so the code-value criteria added next do not change the list stored in
                // FiltersByRelation.
                List<FilterCriteria> originalFilters = new List<FilterCriteria>(param.FiltersByRelation[fieldInfo.OriginalRelation]);
                AddCodeFieldValuesToFilter(fieldInfo.OriginalRelation, result, originalFilters);
                List<FilterCriteria> globalFilters;
                List<FilterCriteria> originalFiltersWithoutGlobal = RemoveGlobalFields(originalFilters, out globalFilters);
                IList<ListItem> listItems;
                if (originalFiltersWithoutGlobal.Count == 0) //do not call service if we have global filters only
                {
                    listItems = new ListItem[] { };
                }
                else
                {
                    // Without a progress view the load runs as its own background job and finished
                    // is called from its completion; on error the exception is logged and shown
                    // and finished is not called. With a progress view the load runs synchronously
                    // on the current thread.
                    if (param.ProgressView == null)
                    {
                        Utils.BackgroundWorkHelper.BackgroundWorkStarter.StartWithRet<IList<ListItem>>(param.ProgressView, delegate (IProgressView p)
                        {
                            Utils.ThreadHierarchy.Inst.SetName("hdf");
                            return LoadOrDownloadListItems(fieldInfo.OriginalRelation.RelatedPage, originalFiltersWithoutGlobal, param.IsConnectedOffline, param.ProgressView, param.ResultCache);
                        }, delegate (Exception ex, IList<ListItem> res)
                        {
                            if (ex != null)
                            {
                                Utils.Trace.LogError(ex);
                                Utils.ErrorHelper.ShowError(ex, null, param.ModalOwner);
                                return;
                            }
                            // The global filters are passed so additional code fields with empty
                            // record values take their value from the matching global filter.
                            finished(CreateRelatedResult(fieldInfo, fieldInfo.OriginalRelation, res, globalFilters));
                        });
                        return;
                    }
                    else
                    {
                        listItems = LoadOrDownloadListItems(fieldInfo.OriginalRelation.RelatedPage, originalFiltersWithoutGlobal, param.IsConnectedOffline, param.ProgressView, param.ResultCache);
                    }
                }
                finished(CreateRelatedResult(fieldInfo, fieldInfo.OriginalRelation, listItems, globalFilters));
                return;
            }

            // No re-search needed, so the first code value is used as the visible description.
            result.Description = result.Values[0].Value;
            finished(result);
        }

        /// <summary>
        /// Maps the result's values positionally: Values[0] filters the relation's code field, and
        /// Values[i + 1] filters the source field of the i-th additional code field of
        /// result.Relation. Example: Values ["A1", "7"] with one additional code field gives code
        /// field = "A1" and its source field = "7".
        /// </summary>
        private static void AddCodeFieldValuesToFilter(Relation relation, RelatedResult result, IList<FilterCriteria> originalFilters)
        {
            originalFilters.Add(new FilterCriteria(relation.RelatedPgCodeField,
                FieldValueFactory.CreateWithRealValue(relation.RelatedPgCodeField, result.Values[0].Value)));
            if (result.Relation.RelatedPgAdditionalCodeFields != null)
            {
                for (int i = 0; i < result.Relation.RelatedPgAdditionalCodeFields.Count; i++)
                {
                    AdditonalCodeField acf = result.Relation.RelatedPgAdditionalCodeFields[i];
                    originalFilters.Add(new FilterCriteria(acf.SourceField,
                        FieldValueFactory.CreateWithRealValue(acf.SourceField, result.Values[i + 1].Value)));
                }
            }
        }

        /// <summary>
        /// Inverse layout of the result values: the first value goes to the given field and each
        /// later value to the source field of the additional code field one position earlier.
        /// Example: ["A1", "7"] gives (field, "A1") and (first additional source field, "7"); a
        /// null or empty list gives an empty result.
        /// </summary>
        public static List<FieldAndValue> CollectCodeValuesWithSourceFields(Field field, Relation relation, IList<string> resultValues)
        {
            List<FieldAndValue> siblings = new List<FieldAndValue>();
            if (resultValues == null || resultValues.Count == 0)
            {
                return siblings;
            }

            siblings.Add(new FieldAndValue(field, resultValues[0]));
            for (int i = 1; i < resultValues.Count; i++)
            {
                siblings.Add(new FieldAndValue(relation.RelatedPgAdditionalCodeFields[i - 1].SourceField, resultValues[i]));
            }

            return siblings;
        }

        /// <summary>
        /// Same order as CollectCodeValuesWithSourceFields: the field's name first, then each
        /// additional code field's source field name.
        /// </summary>
        public static List<string> CollectSourceFieldNames(Field field, Relation relation)
        {
            List<string> siblings = new List<string>();
            siblings.Add(field.Name);
            if (relation.RelatedPgAdditionalCodeFields != null)
            {
                for (int i = 0; i < relation.RelatedPgAdditionalCodeFields.Count; i++)
                {
                    siblings.Add(relation.RelatedPgAdditionalCodeFields[i].SourceField.Name);
                }
            }
            return siblings;
        }

        /// <summary>
        /// DataLength of zero or less means no limit; otherwise a longer barcode throws
        /// BarcodeTooLongException carrying the barcode, the field's name and the limit.
        /// </summary>
        private static void CheckBarcodeLength(string barcode, Field field)
        {
            if (field.DataLength > 0 && field.DataLength < barcode.Length)
            {
                throw new BarcodeTooLongException(barcode, field.LocalizedName, field.DataLength);
            }
        }

        /// <summary>
        /// Show opens the multiple-record list when a check finds several records; ShowPromptly
        /// also opens it but makes CheckRelations handle the result it is given without querying
        /// first; No returns multi-record results without any dialog.
        /// </summary>
        enum ShowMoresultFound
        {
            Show,
            ShowPromptly,
            No
        }

        /// <summary>
        /// Checks one relation of the chain against the current result and hands the outcome to
        /// HandleCheckRelationResult, which decides whether to ask the user, move to the next
        /// relation or finish.
        /// </summary>
        private static void CheckRelations(ShowMoresultFound showMoresultFound, BarcodeFieldInfo fieldInfo, RelatedResult result, Relation relation, DownloadRelatedListParam param, Action<RelatedResult> finished)
        {
            if (showMoresultFound == ShowMoresultFound.ShowPromptly)
            {
                HandleCheckRelationResult(showMoresultFound, fieldInfo, result, relation, param, finished, result);
                return;
            }

            // The base filters are the list stored in param.FiltersByRelation for this relation;
            // CheckRelation appends the current code values to that list itself.
            CheckRelation(fieldInfo, param.FiltersByRelation[relation], result, relation, param, delegate (RelatedResult relatedPageResult)
            {
                HandleCheckRelationResult(showMoresultFound, fieldInfo, result, relation, param, finished, relatedPageResult);
            });
        }

        /// <summary>
        /// Several records with Show or ShowPromptly remove the relation and open the list; several
        /// with No finish with them as they are. Zero or one record removes the relation and
        /// continues with the last relation still on the path, or finishes when none is left.
        /// Example: AllRelations [R2], one record found for R2, then R2 is removed and finished
        /// gets that record.
        /// </summary>
        private static void HandleCheckRelationResult(ShowMoresultFound showMoresultFound, BarcodeFieldInfo fieldInfo, RelatedResult result, Relation relation, DownloadRelatedListParam param, Action<RelatedResult> finished, RelatedResult relatedPageResult)
        {
            if (relatedPageResult.Count > 1)
            {
                if (showMoresultFound == ShowMoresultFound.Show || showMoresultFound == ShowMoresultFound.ShowPromptly)
                {
                    fieldInfo.AllRelations.Remove(relation);
                    // With a progress view the list is shown through ShowModalDialog, whose
                    // finishedModal action is called once the user has answered; without one the
                    // list is opened directly.
                    if (param.ProgressView != null)
                    {
                        param.ProgressView.ShowModalDialog(delegate (Action finishedModal)
                        {
                            ShowMoreResultFoundAndCheckNextRelation(showMoresultFound, fieldInfo,
                            result, finished, relatedPageResult, param, finishedModal);
                        });
                    }
                    else
                    {
                        ShowMoreResultFoundAndCheckNextRelation(showMoresultFound, fieldInfo,
                            result, finished, relatedPageResult, param, null);
                    }
                }
                else
                {
                    finished(relatedPageResult);
                }
            }
            else
            {
                fieldInfo.AllRelations.Remove(relation);
                // The next relation is the last one still on the path, matching the backward order
                // in which CollectCodeFieldRelationBarcodes built it.
                Relation nextRelation = result.FieldInfo.AllRelations.LastOrDefault();
                if (nextRelation == null)
                {
                    finished(relatedPageResult);
                }
                else
                {
                    CheckRelations(showMoresultFound, fieldInfo, relatedPageResult, nextRelation, param, finished);
                }
            }
        }

        /// <summary>
        /// A dismissed list finishes with null. A chosen row becomes a one-record result against
        /// result.Relation; if relations other than the original remain it is checked against the
        /// next one, otherwise it goes to HandleDifferentCodeAndDescField. The finally block runs
        /// finishedModal even when a continuation throws.
        /// </summary>
        private static void ShowMoreResultFoundAndCheckNextRelation(ShowMoresultFound showMoresultFound, BarcodeFieldInfo fieldInfo,
            RelatedResult result, Action<RelatedResult> finished, RelatedResult relatedPageResult, DownloadRelatedListParam param, Action finishedModal)
        {
            ShowMoreResultFound(relatedPageResult, param.ModalOwner, delegate (MoreResultFoundSelectionResult fieldSelectionRes)
            {
                try
                {
                    if (fieldSelectionRes == null || fieldSelectionRes.SelectedValues == null)
                    {
                        finished(null);
                    }
                    else
                    {
                        RelatedResult fullResult = CreateRelatedResult(result.FieldInfo, result.Relation, new List<ListItem> { fieldSelectionRes.ListItem }, null);
                        Relation nextRelation = result.FieldInfo.AllRelations.LastOrDefault();
                        if (fullResult.Count == 1 && fieldInfo.AllRelations.Any(x => x != fieldInfo.OriginalRelation))
                        {
                            if (nextRelation == null)
                            {
                                finished(fullResult);
                            }
                            else
                            {
                                CheckRelations(showMoresultFound, fieldInfo, fullResult, nextRelation, param, finished);
                            }
                        }
                        else
                        {
                            HandleDifferentCodeAndDescField(fullResult.FieldInfo, fullResult, param, finished);
                        }
                    }
                }
                finally
                {
                    if (finishedModal != null) finishedModal();
                }
            });
        }

        /// <summary>
        /// Searches the relation's page using the current result's code values added to the given
        /// filters, with the same split as HandleDifferentCodeAndDescField: a background job when
        /// there is no progress view, otherwise a synchronous load; an error is logged and shown
        /// and finished is not called.
        /// </summary>
        private static void CheckRelation(BarcodeFieldInfo fieldInfo, IList<FilterCriteria> originalFilters, RelatedResult result, Relation relation, DownloadRelatedListParam param, Action<RelatedResult> finished)
        {
            AddCodeFieldValuesToFilter(relation, result, originalFilters);
            IList<ListItem> listItems;
            List<FilterCriteria> globalFilters;
            var originalFiltersWithoutGlobal = RemoveGlobalFields(originalFilters, out globalFilters);
            // Only global filters left means no load, giving an empty result.
            if (originalFiltersWithoutGlobal.Count == 0)  //do not call service if we have global filters only
            {
                listItems = new ListItem[] { };
            }
            else
            {
                if (param.ProgressView == null)
                {
                    Utils.BackgroundWorkHelper.BackgroundWorkStarter.StartWithRet<IList<ListItem>>(param.ProgressView, delegate (IProgressView p)
                    {
                        Utils.ThreadHierarchy.Inst.SetName("chl");
                        return LoadOrDownloadListItems(relation.RelatedPage, originalFiltersWithoutGlobal, param.IsConnectedOffline, param.ProgressView, param.ResultCache);
                    }, delegate (Exception ex, IList<ListItem> res)
                    {
                        if (ex != null)
                        {
                            Utils.Trace.LogError(ex);
                            Utils.ErrorHelper.ShowError(ex, null, param.ModalOwner);
                            return;
                        }
                        finished(CreateRelatedResult(fieldInfo, relation, res, null));
                    });
                    return;
                }
                else
                {
                    listItems = LoadOrDownloadListItems(relation.RelatedPage, originalFiltersWithoutGlobal, param.IsConnectedOffline, param.ProgressView, param.ResultCache);
                }
            }

            finished(CreateRelatedResult(fieldInfo, relation, listItems, null));
        }

        /// <summary>
        /// Splits by Field.IsGlobal, keeping input order in both lists.
        /// </summary>
        private static List<FilterCriteria> RemoveGlobalFields(IList<FilterCriteria> originalFilters, out List<FilterCriteria> globalFilters)
        {
            List<FilterCriteria> originalFiltersWithoutGlobal = new List<FilterCriteria>();
            globalFilters = new List<FilterCriteria>();
            foreach (FilterCriteria f in originalFilters)
            {
                if (!f.Field.IsGlobal)
                {
                    originalFiltersWithoutGlobal.Add(f);
                }
                else
                {
                    globalFilters.Add(f);
                }
            }
            return originalFiltersWithoutGlobal;
        }

        /// <summary>
        /// Loads the page's records with the given filters and image downloading off. With a cache,
        /// a ListDownloadParam equal as a dictionary key returns the stored list without loading,
        /// and new results are stored under it; a null cache, as the smart-scan download passes,
        /// loads each time.
        /// </summary>
        private static IList<ListItem> LoadOrDownloadListItems(Page page, List<FilterCriteria> predefinedFilters, bool isConnectedOffline,
            IProgressView progressView, Dictionary<ListDownloadParam, IList<ListItem>> resultCache)
        {
            var param = new ListDownloadParam(page)
            {
                ProgressView = progressView,
                PredefinedFilters = predefinedFilters,
                IsConnectedOffline = isConnectedOffline,
                IsCacheableImagesDownloadingNeeded = false
            };
            IList<ListItem> result;
            if (resultCache != null && resultCache.TryGetValue(param, out result))
            {
                return result;
            }

            result = new List.ListDownloader().LoadOrDownload(param);
            if (resultCache != null)
            {
                resultCache[param] = result;
            }
            return result;
        }

        /// <summary>
        /// Looks for an additional code field whose destination is this code field. If found, the
        /// value goes to its source field: taken from the record, or, when the record value is
        /// empty and global filters exist, from the global filter on that code field. Example:
        /// empty record value and a global filter on it with "X" gives (source field, "X"). False
        /// means no mapping exists.
        /// </summary>
        private static bool GetAdditionalCodeFieldValue(Relation relation, Field relatedPgCodeField, List<FilterCriteria> globalFilters, List.ListItemField valueListItemField,
            out FieldAndValue fieldAndValue)
        {
            fieldAndValue = null;
            if (relation.RelatedPgAdditionalCodeFields != null)
            {
                var additionalCodeField = relation.RelatedPgAdditionalCodeFields.FirstOrDefault(delegate (AdditonalCodeField af)
                {
                    return af.DestionationField == relatedPgCodeField;
                });
                if (additionalCodeField != null)
                {
                    if (!string.IsNullOrEmpty(valueListItemField.Value) || globalFilters == null || globalFilters.Count == 0)
                    {
                        fieldAndValue = new FieldAndValue(additionalCodeField.SourceField, valueListItemField.Value);
                    }
                    else
                    {
                        fieldAndValue = new FieldAndValue
                        (
                            additionalCodeField.SourceField,
                            globalFilters.FirstOrDefault(delegate (FilterCriteria x)
                            {
                                return x.Field == relatedPgCodeField;
                            }).FieldValue.GetReal()
                        );
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Turns loaded records into one result. Each record's code values are mapped to source
        /// fields and its description is read from the description field. The first record fixes
        /// Values and Description; later records are added to ListItems only if they differ from
        /// that first one. Example: records A, A, B keep [A, B]; records A, B, B keep [A, B, B]. No
        /// records give a result with an empty ListItems and no Values.
        /// </summary>
        private static RelatedResult CreateRelatedResult(BarcodeFieldInfo fieldInfo, Relation relation, IList<ListItem> listItems, List<FilterCriteria> globalFilters)
        {
            RelatedResult relatedResult = null;
            if (listItems.Count == 0)
            {
                return new RelatedResult()
                {
                    FieldInfo = fieldInfo,
                    ListItems = new List<ListItem>(),
                    Relation = relation
                };
            }
            // Computed once for all records; it decides which field of the next relation each code
            // value is reported under.
            Relation nextRelation = GetNextRelation(fieldInfo.AllRelations, relation, fieldInfo.OriginalRelation);
            foreach (var listItem in listItems)
            {
                List<FieldAndValue> siblings = new List<FieldAndValue>();
                string description = null;
                foreach (var relatedPgCodeField in relation.RelatedPgCodeFields)
                {
                    Field srcField = GetSrcField(relation, nextRelation, relatedPgCodeField);
                    var cv = listItem.Values.FirstOrDefault(lif => lif.Field.Name == relatedPgCodeField.Name);
                    // A record lacking a code field contributes no value for it.
                    if (cv != null)
                    {
                        FieldAndValue codeFieldAndValue;
                        bool foundAdditionalCodeField = GetAdditionalCodeFieldValue(relation, relatedPgCodeField, globalFilters, cv, out codeFieldAndValue);
                        if (foundAdditionalCodeField)
                        {
                            siblings.Add(codeFieldAndValue);
                        }
                        else
                        {
                            siblings.Add(new FieldAndValue(srcField, cv.Value));
                        }
                    }
                }

                // The description is read only when at least one code value was found.
                if (siblings.Count > 0)
                {
                    //value of the description field
                    var descLif = listItem.Values.FirstOrDefault(lif => lif.Field.Name == relation.RelatedPgDescField.Name);
                    if (descLif != null)
                    {
                        description = descLif.Value;
                    }
                }

                if (relatedResult == null)
                {
                    relatedResult = new RelatedResult()
                    {
                        Values = siblings,
                        Description = description,
                        FieldInfo = fieldInfo,
                        ListItems = new List<ListItem> { listItem },
                        Relation = relation
                    };
                }
                else
                {
                    // SequenceEqual compares the FieldAndValue entries with their Equals, position
                    // by position.
                    if (!siblings.SequenceEqual(relatedResult.Values) || description != relatedResult.Description)
                    {
                        relatedResult.ListItems.Add(listItem);
                    }
                }
            }

            return relatedResult;
        }

        /// <summary>
        /// Without a next relation, or when it is this relation, the code field is reported under
        /// itself. Otherwise the next relation's code fields are searched for one with a relation
        /// whose code field is this one, or whose additional code field has this one as
        /// destination, and that field is returned; null when none qualifies.
        /// </summary>
        private static Field GetSrcField(Relation relation, Relation nextRelation, Field relatedPgCodeField)
        {
            if (nextRelation != null && nextRelation != relation)
            {
                foreach (Field nextF in nextRelation.RelatedPgCodeFields)
                {
                    if (nextF.AllRelations.Where(
                        x => (x.Value.RelatedPgCodeField == relatedPgCodeField)).Count() > 0)
                    {
                        return nextF;
                    }
                    else
                    {
                        var additionalSourceField = nextF.AllRelations.Where(
                            x => x.Value.RelatedPgAdditionalCodeFields.FirstOrDefault(
                                y => y.DestionationField == relatedPgCodeField) != null).First()
                                .Value.RelatedPgAdditionalCodeFields.FirstOrDefault(
                                    x => x.DestionationField == relatedPgCodeField).SourceField;
                        if (additionalSourceField != null)
                        {
                            return additionalSourceField;
                        }
                    }
                }
            }
            else
            {
                return relatedPgCodeField;
            }

            return null;
        }

        /// <summary>
        /// Returns the relation just before the found index, which the chain checks next. A relation at
        /// index 0, or one missing from the list (index -1), falls back to originalRelation.
        /// </summary>
        private static Relation GetNextRelation(List<Relation> allRelations, Relation actualRelation, Relation originalRelation)
        {
            // Example: AllRelations [R2, R3] with R3 gives R2; with R2 it gives originalRelation.
            int i = allRelations.IndexOf(actualRelation);
            if (i > 0)
            {
                return allRelations[i - 1];
            }

            return originalRelation;
        }

        /// <summary>
        /// A null result or an error reports a cancel, and a null result without an error stops. Errors are shown unless they
        /// are cancellations. A regex mismatch gets its own message. No match reports a download
        /// cancel (true). Several matches open the record list.
        /// </summary>
        private void OnDownloadRelatedListByBarcodeFinished(Exception ex, RelatedResult result)
        {
            if (ex != null || result == null)
            {
                Utils.ActionHelper.Call(_RelatedListDownloadCanceledCallback, true);
                if (ex == null)
                {
                    return;
                }

                // Cancellations end silently after the cancel callback.
                if (ex is CancelledException)
                {
                    return;
                }
                else if (ex is Exceptions.RegExBarcodeException)
                {
                    Utils.MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_BARCODE_REGEX_NO_MATCH, null, _Owner);
                    return;
                }
                else if (!(ex is OnlineCallCanceledException))
                {
                    Utils.ErrorHelper.ShowError(ex, false, null, _Owner);
                }
                return;
            }

            // Nothing found reports a cancel with true before the error box.
            if (result.Count == 0)
            {
                Utils.ActionHelper.Call(_RelatedListDownloadCanceledCallback, true);
                Utils.MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_RELATED_BARCODE_NOT_FOUND, null, _Owner);
                return;
            }
            else if (result.Count > 1)
            {
                // The stored selection callback is handed to the list, which delivers the chosen
                // row or reports a cancel with false.
                ShowMoreResultFound(result, _Owner, _FieldSelectedCallback);
                return;
            }

            if (_FieldSelectedCallback != null)
            {
                _FieldSelectedCallback(new FieldSelectionResult()
                {
                    Info = result.FieldInfo,
                    Values = result.Values,
                    Description = result.Description
                });
                _FieldSelectedCallback = null;
            }
        }

        /// <summary>
        /// Adapts a row picked in the list into a FieldSelectionResult whose Description is the
        /// row's visible value; a dismissed list reports a cancel with false.
        /// </summary>
        private void ShowMoreResultFound(RelatedResult result, object owner, Action<FieldSelectionResult> fieldSelectedCallback)
        {
            RelatedBarcodeHelper.ShowMoreResultFound(result, owner, delegate (MoreResultFoundSelectionResult moreRes)
            {
                if (moreRes != null && moreRes.SelectedValues != null)
                {
                    if (fieldSelectedCallback != null)
                    {
                        fieldSelectedCallback(new FieldSelectionResult()
                        {
                            Info = result.FieldInfo,
                            Values = moreRes.SelectedValues,
                            Description = moreRes.VisibleValue
                        });
                        // Clears only this closure's parameter; _FieldSelectedCallback keeps its
                        // value.
                        fieldSelectedCallback = null;
                    }
                }
                else
                {
                    Utils.ActionHelper.Call(_RelatedListDownloadCanceledCallback, false);
                }
            });
        }

        /// <summary>
        /// Carries the row chosen in the multiple-record list: its selected values, the text to
        /// show and the record itself for further chain checks.
        /// </summary>
        private class MoreResultFoundSelectionResult
        {
            public IList<FieldAndValue> SelectedValues { get; set; }

            public string VisibleValue { get; set; }

            public ListItem ListItem { get; set; }
        }

        /// <summary>
        /// Opens a lookup list over result.ListItems of the related page in a full-height modal
        /// dialog, playing the error sound first. Confirming a row calls callBack with its values,
        /// visible text and record; the Close button calls callBack with null. Activating a row in
        /// the list also closes the dialog.
        /// </summary>
        private static void ShowMoreResultFound(RelatedResult result, object owner, Action<MoreResultFoundSelectionResult> callBack)
        {
            var listView = Utils.MNPlatform.Inst.ViewFactory.CreateLookupListView();
            ICloseableDialog dialog = null;
            Action okAction = null;

            listView.Init(new ViewModelController.MNThickness(1, 0, 1, 1), 450);
            ListController listController = null;
            // Stays false until listController exists, so focus changes raised while the lookup is
            // opened or the controller is built do not reach a null controller.
            bool callHandleFocusChange = false;

            Utils.Utilities.PlaySound(Settings.SoundType.Error);

            var listPageInfo = new ListPageInfo(new ListPageInfoConstructorParam(
                0,
                result.FieldInfo.Relation.RelatedPage, "", result.ListItems, null, null, null,
                ListController.CreateDefaultQuickFilterSettings(result.FieldInfo.Relation.RelatedPage)));

            var focusManager = new FocusManager(
                delegate { return new PageInfo[] { listPageInfo }; },
                delegate (Dictionary<int, FocusChangeInfo> infos)
                {
                    if (callHandleFocusChange)
                    {
                        listController.HandleFocusChange(infos.Values.First());
                    }
                }, true);

            // The list opens with the first record selected and the result's relation as lookup
            // context.
            var lookupSelectionInfo = new LookupSelectionInfo()
            {
                SelectedIndex = 0,
                SelectedValues = null,
                Relation = result.FieldInfo.Relation
            };

            focusManager.HandleListLookupOpen(listPageInfo, lookupSelectionInfo);
            listController = new ListController(listView, listPageInfo, result.FieldInfo.Relation.RelatedPage, result.ListItems,
                focusManager.GetListFocusInfoA(0), focusManager, lookupSelectionInfo,
                delegate
                {
                    // okAction and dialog are assigned further down; this delegate only runs after
                    // the user acts, by which time both are set.
                    okAction();
                    dialog.CloseDialog();
                });

            //call focus change handler after the elements are build
            callHandleFocusChange = true;

            okAction = delegate
            {
                ListItem li;
                ListController.SelectedItem selectedItem = listController.GetSelectedItem(result.FieldInfo.Field, out li);
                // The controller is destroyed before the callback; with no row selected nothing is
                // reported.
                listController.Destroy();

                if (selectedItem == null)
                {
                    return;
                }

                callBack(new MoreResultFoundSelectionResult()
                {
                    SelectedValues = selectedItem.Values,
                    VisibleValue = selectedItem.VisibleValue,
                    ListItem = li
                });
            };

            // Set by Close, so the dialog's closed handler destroys the controller after a cancel;
            // after OK the controller was already destroyed in okAction.
            bool isCanceled = false;

            Action closeAction = delegate
            {
                isCanceled = true;
                callBack(null);
            };
            List<ModalDialogButton> buttons = new List<ModalDialogButton>();
            buttons.Add(new ModalDialogButtonText(ModalDialogButtonType.OK, delegate (ViewModelController.MNRect r)
            {
                okAction();
            }));
            buttons.Add(new ModalDialogButtonText(ModalDialogButtonType.Close, delegate (ViewModelController.MNRect r)
            {
                closeAction();
            }));

            dialog = Utils.MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(owner, Strings.MULTIPLE_RECORD_FOUND,
                listController, buttons, ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue, delegate (bool byButton)
                {
                    // A close not caused by a button, or a cancel, destroys the controller here.
                    if (!byButton || isCanceled)
                        listController.Destroy();
                }, false);
        }

        /// <summary>
        /// Runs on a worker. Regex and length failures skip that field and are only logged, so one
        /// bad field does not stop the others. RelationsWithFilters holds the filters of each
        /// entry in Results, in the same order, so skipped fields leave no entry in either.
        /// </summary>
        private SmartScanListDownloadingResult DownloadingListsForSmartScanning(IProgressView progressView,
            IList<KeyValuePair<BarcodeFieldInfo, Dictionary<Relation, IList<FilterCriteria>>>> fieldInfosWithFilter,
            string barcode, bool isConnectedOffline)
        {
            List<RelatedResult> results = new List<RelatedResult>();
            List<Dictionary<Relation, IList<FilterCriteria>>> relationsWithFilters = new List<Dictionary<Relation, IList<FilterCriteria>>>();

            // One flag for the whole scan, so the online-call check is made once across all lookup
            // fields.
            bool isOnlineCallChecked = false;
            foreach (var fieldInfoWithFilter in fieldInfosWithFilter)
            {
                try
                {
                    results.Add(
                        DownloadRelatedListByBarcode(fieldInfoWithFilter.Key, barcode, _ListPredefinedFilters, ref isOnlineCallChecked,
                        new DownloadRelatedListParam
                        {
                            ProgressView = progressView,
                            FiltersByRelation = fieldInfoWithFilter.Value,
                            IsConnectedOffline = isConnectedOffline,
                            ModalOwner = _Owner,
                            ResultCache = null
                        }));
                    // Added only after a successful download, which keeps RelationsWithFilters
                    // aligned by index with Results; other exceptions end the loop and reach the
                    // finish handler as ex.
                    relationsWithFilters.Add(fieldInfoWithFilter.Value);
                }
                catch (Exceptions.RegExBarcodeException ex)
                {
                    Utils.Trace.LogError(ex.Message);
                    Utils.Trace.LogError("Barcode not matched. Skipped");
                }
                catch (BarcodeTooLongException ex)
                {
                    Utils.Trace.LogError(ex.Message);
                    Utils.Trace.LogError("Barcode too long for field. Skipped");
                }
            }

            return new SmartScanListDownloadingResult()
            {
                Results = results,
                RelationsWithFilters = relationsWithFilters,
                IsConnectedOffline = isConnectedOffline
            };
        }

        /// <summary>
        /// Chooses by the number of lookup results with records plus regex-matched local fields.
        /// None: not-found error, the single plain local field, or a menu of plain local fields.
        /// Exactly one: that result or field is delivered, or a list opens when the lookup found
        /// several records. More: a menu with regex-matched local fields first, then lookup fields.
        /// </summary>
        private void OnSmartScanningListDownloadingFinished(Exception ex, SmartScanListDownloadingResult downloadResult,
            IList<BarcodeFieldInfo> localNotRegexFieldInfos, IList<BarcodeFieldInfo> localSmartScanningFieldInfos,
            ViewModelController.MNRect menuRect, object owner, string barcode, Action<FieldSelectionResult> fieldSelectedCallback, Action<bool> relatedListDownloadCanceledCallback)
        {
            if (ex != null)
            {
                // Cancellations are not shown, but every error reports a cancel with true.
                if (!(ex is OnlineCallCanceledException) && !(ex is CancelledException))
                {
                    Utils.ErrorHelper.ShowError(ex, null, _Owner);
                }
                Utils.ActionHelper.Call(relatedListDownloadCanceledCallback, true);
                return;
            }
            IList<RelatedResult> results = downloadResult.Results;
            // Null results and results without records are ignored.
            var lookupResultsWithAtLeastOneItem = results.Where(r => r != null && r.Count >= 1).ToList();
            if (lookupResultsWithAtLeastOneItem.Count + localSmartScanningFieldInfos.Count == 0)
            {
                if (localNotRegexFieldInfos.Count == 0)
                {
                    Utils.MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_RELATED_BARCODE_NOT_FOUND, null, _Owner);
                    Utils.ActionHelper.Call(relatedListDownloadCanceledCallback, true);
                    return;
                }

                // A single plain local field is delivered with the barcode as value, without a
                // menu.
                if (localNotRegexFieldInfos.Count == 1)
                {
                    fieldSelectedCallback(new FieldSelectionResult()
                    {
                        Info = localNotRegexFieldInfos[0],
                        Values = new FieldAndValue[] { new FieldAndValue(localNotRegexFieldInfos[0].Field, barcode) },
                        Description = (barcode)
                    });
                    return;
                }

                _FieldSelectedCallback = fieldSelectedCallback;
                _RelatedListDownloadCanceledCallback = relatedListDownloadCanceledCallback;
                // The cast picks the overload that routes through OnMenuClicked; these entries
                // have no relation, so it returns the barcode as value and the null filters are
                // never read.
                ShowMenuIfNeeded(menuRect, owner, localNotRegexFieldInfos, barcode, (Dictionary<Relation, IList<FilterCriteria>>)null);
            }
            else if (lookupResultsWithAtLeastOneItem.Count + localSmartScanningFieldInfos.Count == 1)
            {
                if (lookupResultsWithAtLeastOneItem.Count == 1)
                {
                    RelatedResult r = lookupResultsWithAtLeastOneItem[0];
                    // Several records for the only matching lookup open the list, after the chain
                    // is walked first for chained entries.
                    if (r.Count > 1)
                    {
                        ShowMoreResultFoundAndCheckRelationsIfNeeded(downloadResult, owner, fieldSelectedCallback, results, r);
                        return;
                    }

                    fieldSelectedCallback(new FieldSelectionResult()
                    {
                        Info = r.FieldInfo,
                        Values = r.Values,
                        Description = r.Description
                    });
                    return;
                }
                else
                {
                    fieldSelectedCallback(new FieldSelectionResult()
                    {
                        Info = localSmartScanningFieldInfos[0],
                        Values = new FieldAndValue[] { new FieldAndValue(localSmartScanningFieldInfos[0].Field, barcode) },
                        Description = (barcode)
                    });
                }
            }
            else
            {
                _FieldSelectedCallback = fieldSelectedCallback;
                _RelatedListDownloadCanceledCallback = relatedListDownloadCanceledCallback;
                // Regex-matched local fields come first, so a menu index below their count picks a
                // local field and any other index picks lookupResultsWithAtLeastOneItem at index
                // minus that count; with two local fields, menu id "3" picks the second lookup
                // result.
                var menuFieldInfos = localSmartScanningFieldInfos.Union(lookupResultsWithAtLeastOneItem.Select(r => r.FieldInfo)).ToList();
                ShowMenuIfNeeded(menuRect, owner, menuFieldInfos, barcode, delegate (string menuId)
                {
                    int selectedIndex = Convert.ToInt32(menuId);
                    if (selectedIndex < localSmartScanningFieldInfos.Count)
                    {
                        fieldSelectedCallback(new FieldSelectionResult()
                        {
                            Info = localSmartScanningFieldInfos[selectedIndex],
                            Values = new FieldAndValue[] { new FieldAndValue(localSmartScanningFieldInfos[selectedIndex].Field, barcode) },
                            Description = (barcode)
                        });
                        return;
                    }

                    RelatedResult res = lookupResultsWithAtLeastOneItem[selectedIndex - localSmartScanningFieldInfos.Count];
                    if (res.Count > 1)
                    {
                        ShowMoreResultFoundAndCheckRelationsIfNeeded(downloadResult, owner, fieldSelectedCallback, results, res);
                        return;
                    }

                    fieldSelectedCallback(new FieldSelectionResult()
                    {
                        Info = res.FieldInfo,
                        Values = res.Values,
                        Description = res.Description
                    });
                });
            }
        }

        /// <summary>
        /// Chained entries resolve every multi-record chained result in Results, then report the
        /// entry now at this result's index; direct lookups just open the record list.
        /// </summary>
        private void ShowMoreResultFoundAndCheckRelationsIfNeeded(SmartScanListDownloadingResult downloadResult, object owner,
            Action<FieldSelectionResult> fieldSelectedCallback, IList<RelatedResult> results, RelatedResult result)
        {
            if (result.FieldInfo.OriginalRelation != null)
            {
                // Taken before the walk because ShowMoreResultFoundAndCheckRelations replaces
                // entries in place, and the final callback reads the replacement at this index.
                int resultIndex = results.IndexOf(result);
                ShowMoreResultFoundAndCheckRelations(results, 0, result.FieldInfo, downloadResult.RelationsWithFilters, downloadResult.IsConnectedOffline, owner,
                    delegate
                    {
                        RelatedResult resolved = results[resultIndex];
                        fieldSelectedCallback(new FieldSelectionResult()
                        {
                            Info = resolved.FieldInfo,
                            Values = resolved.Values,
                            Description = resolved.Description
                        });
                    });
            }
            else
            {
                ShowMoreResultFound(result, owner, fieldSelectedCallback);
            }
        }

        /// <summary>
        /// Walks the results by index, resolving each multi-record chained result in turn, and
        /// calls finished after the last. relationsWithFilters is indexed in parallel with
        /// results.
        /// </summary>
        private static void ShowMoreResultFoundAndCheckRelations(IList<RelatedResult> results, int resultIndex, BarcodeFieldInfo fieldInfo, IList<Dictionary<Relation, IList<FilterCriteria>>> relationsWithFilters,
            bool isConnectedOffline, object owner, Action finished)
        {
            RelatedResult result = results[resultIndex];
            Dictionary<Relation, IList<FilterCriteria>> filtersByRelation = relationsWithFilters[resultIndex];
            // Only multi-record chained results are checked; the param has no progress view, so
            // dialogs open directly and nested loads run as their own background jobs.
            if (result.Count > 1 && result.FieldInfo.OriginalRelation != null)
            {
                var param = new DownloadRelatedListParam
                {
                    ProgressView = null,
                    ModalOwner = owner,
                    FiltersByRelation = filtersByRelation,
                    IsConnectedOffline = isConnectedOffline
                };
                // ShowPromptly makes CheckRelations open the list for this result at once,
                // starting from the last relation on its path.
                CheckRelations(ShowMoresultFound.ShowPromptly, fieldInfo, result,
                result.FieldInfo.AllRelations.Last(), param, delegate (RelatedResult newResult)
                {
                    if (newResult != null)
                    {
                        // The resolved result replaces the entry at the same index; a null from a
                        // dismissed list leaves the old entry in place.
                        results.RemoveAt(resultIndex);
                        results.Insert(resultIndex, newResult);
                    }
                    HandleDifferentCodeAndDescField(fieldInfo, newResult, param, delegate (RelatedResult newResultDiff)
                    {
                        // Replaced again only when the code/description step produced a different
                        // result object.
                        if (newResultDiff != newResult)
                        {
                            results.RemoveAt(resultIndex);
                            results.Insert(resultIndex, newResultDiff);
                        }
                        CallNextShowMoreResultFoundAndCheckRelations(results, resultIndex, fieldInfo, relationsWithFilters, isConnectedOffline, owner, finished);
                    });
                });
            }
            else
            {
                CallNextShowMoreResultFoundAndCheckRelations(results, resultIndex, fieldInfo, relationsWithFilters, isConnectedOffline, owner, finished);
            }
        }

        /// <summary>
        /// Moves on to the next index, or calls finished after the last one, so finished runs once
        /// per walk.
        /// </summary>
        private static void CallNextShowMoreResultFoundAndCheckRelations(IList<RelatedResult> results, int resultIndex, BarcodeFieldInfo fieldInfo, IList<Dictionary<Relation, IList<FilterCriteria>>> relationsWithFilters,
            bool isConnectedOffline, object owner, Action finished)
        {
            if (resultIndex < results.Count - 1)
            {
                ShowMoreResultFoundAndCheckRelations(results, resultIndex + 1, fieldInfo, relationsWithFilters, isConnectedOffline, owner, finished);
            }
            else
            {
                finished();
            }
        }

        /// <summary>
        /// True when any lookup entry built for the field, direct or chained, targets a related
        /// barcode field with a regex; the field's own entry has no RelatedField and never counts.
        /// </summary>
        public static bool HasBarcodeRelationWithRegex(Field field)
        {
            var fields = GetBarcodeFieldsForField(field);

            foreach (var item in fields)
            {
                if (item.Field == field && item.RelatedField != null && item.RelatedField.HasRegex)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// After this, a download or dialog finishing later finds _FieldSelectedCallback null and
        /// delivers no selection; the progress view, owner and list filters stay as they were.
        /// </summary>
        public void Destroy()
        {
            _FieldSelectedCallback = null;
            _RelatedListDownloadCanceledCallback = null;
            _CacheCheckCallback = null;
        }
    }
}
