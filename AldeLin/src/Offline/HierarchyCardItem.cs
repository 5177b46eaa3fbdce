/*
 * Card item whose value belongs to a field that links to other cards. It either holds an original
 * and a modified related card under a given hierarchy type, or a list of cards under
 * FlowFieldList. Both constructors create the item's value with FieldValueFactory.Create(field).
 * ToString prints the field, its values and the related cards for debugging.
 */
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.Model.Configuration;

using System.Collections.Generic;
using System.Text;

namespace AldeLin.Offline
{
    public class HierarchyCardItem : CardItem
    {
        public Card.Card OriginalCard { get; private set; }
        
        public Card.Card ModifiedCard { get; private set; }

        public IList<Card.Card> Cards { get; private set; }

        public HierarchyType Type { get; private set; }
        
        /// <summary>
        /// Pairs the related card before and after change; Cards stays null with this constructor.
        /// </summary>
        public HierarchyCardItem(Field field, Card.Card originalCard, Card.Card modifiedCard, HierarchyType type) : base(FieldValueFactory.Create(field), field) 
        {
            this.OriginalCard = originalCard;
            this.ModifiedCard = modifiedCard;
            this.Type = type;
        }

        /// <summary>
        /// List form: the type is always FlowFieldList, and OriginalCard and ModifiedCard stay
        /// null.
        /// </summary>
        public HierarchyCardItem(Field field, IList<Card.Card> cards) : base(FieldValueFactory.Create(field), field)
        {
            this.Cards = cards;
            this.Type = HierarchyType.FlowFieldList;
        }

        /// <summary>
        /// Each section prints only when it has data: a related card only when its matching value
        /// HasValue, and the "Cards:" header only for a non-empty list.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Field: {0}", Field.Name);
            sb.AppendLine();
            if (this.ValueOriginal.HasValue)
            {
                sb.AppendFormat(" Ori: {0}", this.ValueOriginal.GetReal());
                sb.AppendLine();

                if (this.OriginalCard != null)
                {
                    sb.Append(this.OriginalCard.ToString());
                    sb.AppendLine();
                }
            }
            if (this.ValueModified.HasValue)
            {
                sb.AppendFormat(" Mod: {0}", this.ValueModified.GetReal());
                sb.AppendLine();

                if (this.ModifiedCard != null)
                {
                    sb.AppendLine(this.ModifiedCard.ToString());
                }
            }
            if (this.Cards != null)
            {
                if (this.Cards.Count > 0)
                {
                    sb.AppendLine("Cards:");
                }

                foreach (Card.Card card in Cards)
                {
                    sb.AppendLine(card.ToString());
                    sb.AppendLine();
                }
            }
            return sb.ToString();
        }
    }
}
