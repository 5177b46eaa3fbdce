/*
 * Exception whose message is the given card's title, taken from CardTitleHelper.GetTitle.
 */
using System;

namespace AldeLin.Offline
{
    public class NotAllRequiredFieldsFilledException : Exception
    {
        public NotAllRequiredFieldsFilledException(AldeLin.Card.Card card) : base(AldeLin.Card.CardTitleHelper.GetTitle(card))
        {
        }
    }
}
