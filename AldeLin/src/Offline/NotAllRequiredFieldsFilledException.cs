/*
 * Exception for a card with unfilled required fields; its message is the card's title, built by
 * CardTitleHelper.GetTitle.
 */
using AldeLin.Card;
using System;

namespace AldeLin.Offline
{
    public class NotAllRequiredFieldsFilledException : Exception
    {
        public NotAllRequiredFieldsFilledException(Card.Card card) : base(CardTitleHelper.GetTitle(card, false))
        {

        }
    }
}
