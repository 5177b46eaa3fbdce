/*
 * Passes a parameter and an optional callback to a view that is about to open, keyed by view type,
 * through one lazily created instance. Each entry can be read only once. Add stores or replaces
 * the entry for a type, and Get hands it out once and removes it, so a second Get for that type
 * returns null with a null action.
 */
using System;
using System.Collections.Generic;

namespace AldeLin.Utils
{
    /// <summary>
    /// Note: Not thread safe
    /// </summary>
    class NavigationParamContainer
    {
        private Dictionary<NavigationViewType, NavigationParam> _ParamsByKey = new Dictionary<NavigationViewType, NavigationParam>();
        private static NavigationParamContainer __Inst;
        public static NavigationParamContainer Inst
        {
            get
            {
                if (__Inst == null)
                {
                    __Inst = new NavigationParamContainer();
                }

                return __Inst;
            }
        }

        public void Add(NavigationViewType type, object par)
        {
            Add(type, par, null);
        }

        public void Add(NavigationViewType type, object par, Action action)
        {
            // Assigning through the indexer replaces any unread entry for the same type instead of
            // throwing.
            _ParamsByKey[type] = new NavigationParam { Param = par, NavigateAction = action };
        }

        public object Get(NavigationViewType type, out Action navigateAction)
        {
            navigateAction = null;
            if (_ParamsByKey.TryGetValue(type, out NavigationParam param))
            {
                _ParamsByKey.Remove(type);
                navigateAction = param.NavigateAction;
                return param.Param;
            }

            return null;
        }

        private class NavigationParam
        {
            public NavigationParam()
            {
                this.CreationTime = DateTime.Now;
            }

            public DateTime CreationTime { get; private set; }
            public object Param { get; set; }
            public Action NavigateAction { get; set; }
        }
    }
}
