/*
 * Holds the name, default flag and description of a saved filter, set together by Init.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;

namespace AldeLin.List.Filter
{
    public class FilterSaveViewModel : Common.ViewModelController.MNViewModelBase, IFilterSaveView
    {
        public event Action OnDestroy;

        public string Name { get; set; }
        public bool IsDefault { get; set; }
        public string Description { get; set; }

        public void Init(string name, bool isDefault, string description)
        {
            Name = name;
            IsDefault = isDefault;
            Description = description;
        }

        /// <summary>
        /// Runs base cleanup, raises OnDestroy once for any current subscribers, then clears the
        /// event so a second Destroy notifies nobody.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            if (OnDestroy != null)
            {
                OnDestroy();
            }

            OnDestroy = null;
        }
    }
}
