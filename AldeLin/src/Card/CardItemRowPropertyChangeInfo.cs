/*
 * Names one changed row property; these entries are grouped per row index in the shared change
 * dictionary.
 */
namespace AldeLin.Card
{
    public class CardItemRowPropertyChangeInfo
    {
        public CardItemRowProperty Property { get; private set; }

        public CardItemRowPropertyChangeInfo(CardItemRowProperty property)
        {
            this.Property = property;
        }
    }
}
