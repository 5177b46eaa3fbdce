/*
 * Finds the page field that identifies the current user and adds an equality filter on it to list
 * filters. GetUserInfoValue supplies the user's value for a field: from the platform behavior on
 * Portal, or from the session's user infos elsewhere. GetOwnFieldAndValue picks the first page
 * field with a non-empty value, and both AddOwnCriteria overloads build on that pair. IsOwnField
 * and HasForcedOwnField reuse the same lookup to classify fields.
 */
using System.Collections.Generic;
using AldeLin.Card.FieldValues;
using AldeLin.List.Filter;
using AldeLin.Model;
using AldeLin.Model.Configuration;

namespace AldeLin.Utils
{
    public static class OwnFilterHelper
    {
        /// <summary>
        /// If forceReplace is false and a criteria already exists on the own field, the list is
        /// left unchanged. If forceReplace is true, that first matching criteria is removed and a
        /// new own-flagged one is appended at the end. A criteria flagged IsOwn also counts as a
        /// match, even when it targets a different field.
        /// </summary>
        public static void AddOwnCriteria(IList<ListFilterCriteria> filters, Page page, bool forceReplace, ListFilterType type)
        {
            Field ownField;
            IFieldValue ownValue;

            GetOwnFieldAndValue(page, out ownField, out ownValue);

            if (ownField == null)
                return;

            foreach (var f in filters)
            {
                var field = f.Field;
                if (field.Name == ownField.Name || f.IsOwn)
                {
                    if (!forceReplace)
                        return;
                    // The break right after Remove stops the foreach from enumerating a list that
                    // has just been modified.
                    filters.Remove(f);
                    break;
                }
            }
            filters.Add(new ListFilterCriteria(ownField, ownValue, type, true));
        }

        public static void AddOwnCriteria(ListFilter filter, Page page, ListFilterType type)
        {
            Field ownField;
            IFieldValue ownValue;

            GetOwnFieldAndValue(page, out ownField, out ownValue);

            if (ownField == null)
                return;

            // Predefined types are looked up and added only among predefined entries; every other
            // type uses only configured entries. If an entry for the field name already exists, it
            // is kept and nothing is added.
            if (type == ListFilterType.Predefined || type == ListFilterType.PredefinedFromConfigured)
            {
                if (filter.GetPredefined(ownField.Name) != null)
                    return;

                filter.AddPredefined(ownField, ownValue, FilterSearchType.Equal, true, type == ListFilterType.PredefinedFromConfigured);
                return;
            }

            if (filter.GetConfigured(ownField.Name) != null)
                return;

            filter.AddConfigured(ownField, ownValue, FilterSearchType.Equal, type == ListFilterType.ConfiguredGrouped, true);
        }

        public static void GetOwnFieldAndValue(Page page, out Field ownField, out IFieldValue ownValue)
        {
            ownField = null;
            ownValue = null;
            // Field order decides the result: the first field with a non-empty user value wins and
            // any later candidates are ignored. If no field matches, both outputs stay null.
            foreach (Field field in page.Fields)
            {
                var realValue = GetUserInfoValue(field);

                if (string.IsNullOrEmpty(realValue))
                    continue;

                ownField = field;
                ownValue = FieldValueFactory.Create(field);
                ownValue.SetReal(realValue, false);
                return;
            }
        }

        public static bool IsOwnField(Field field)
        {
            return !string.IsNullOrEmpty(GetUserInfoValue(field));
        }

        static string GetUserInfoValue(Field field)
        {
            // On Portal only CustomerNo fields can match, and they all share the single
            // PortalOwnFieldValue. Other platforms compare the field's MobileTypeText with each
            // user info key and return the first match's value, which may itself be empty.
            switch (MNPlatform.Inst.PlatformType)
            {
                case MNPlatformType.Portal:
                    if (field.MobileType == MobileType.CustomerNo)
                        return MNPlatform.Inst.PlatformBehavior.PortalOwnFieldValue;
                    break;
                default:
                    foreach (var pair in SessionManager.Instance.UserInfos)
                    {
                        if (field.MobileTypeText == pair.Key)
                            return pair.Value;
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Unlike GetOwnFieldAndValue, this checks every own field, not just the first. It returns
        /// true as soon as one of them is not visible as a filter.
        /// </summary>
        public static bool HasForcedOwnField(Page page)
        {
            foreach (Field field in page.Fields)
            {
                var realValue = GetUserInfoValue(field);

                if (string.IsNullOrEmpty(realValue))
                    continue;

                if (!field.IsVisibleAsFilter)
                    return true;
            }
            return false;
        }
    }
}
