/*
 * Extends a row property change with a map from item index to changed item property, for changes
 * inside collection properties.
 */
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Style;
using AldeLin.ViewModelController;
using System.Collections.Generic;

namespace AldeLin.Card
{
    public class CardItemRowCollectionPropertyChangeInfo : CardItemRowPropertyChangeInfo
    {
        public Dictionary<int, CardItemRowCollectionItemProperty> PropertiesByItemIndex { get; set; }

        public CardItemRowCollectionPropertyChangeInfo(CardItemRowProperty property)
            : base(property)
        {
        }
    }
}
