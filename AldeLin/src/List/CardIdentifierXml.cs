using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using AldeLin.Card;

namespace AldeLin.List
{
    /// <summary>
    /// Contains the card identifier, which is parsed to and from xml. 
    /// </summary>
    public class CardIdentifierXml
    {
        /// <summary>
        /// Parameterless constructor used when reading from xml.
        /// </summary>
        public CardIdentifierXml()
        {       
        }

        public CardIdentifierXml(OfflineCardId cardId, IList<string> keys)
        {
            // A missing card id leaves OfflineCardId null, so no CI element is written.
            OfflineCardId = cardId == null ? (int?)null : cardId.Value;
            // The keys are copied into a new list, so later changes to the caller's list do not
            // reach the serialized keys.
            Keys = keys == null ? null : keys.ToList();
        }

        /// <summary>
        /// Gets or sets the offline card identifier. (Number in local database)
        /// </summary>
        [XmlElement(ElementName = "CI")]
        public int? OfflineCardId { get; set; }

        /// <summary>
        /// Gets or sets the online card keys.
        /// </summary>
        [XmlArray("KS", IsNullable = false)]
        [XmlArrayItem(typeof(string), ElementName = "K")]
        public List<string> Keys { get; set; }
    }
}
