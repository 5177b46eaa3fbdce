/*
 * Copies contact details between a card's items and a ContactInfo in both directions, leaving the
 * contact picker and the contact writer to subclasses. Import asks the subclass to show a selector
 * and, once a contact is picked, writes its fields into matching card items. Export gathers item
 * values into a new ContactInfo, checks it and hands it to the subclass. Items are matched to
 * contact fields by flags and mobile type on each item's field, tested in a fixed order, so one
 * item feeds at most one contact field.
 */
using System;
using AldeLin.Common;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Model.FlowFilters;
using AldeLin.Model.AldeLinConfiguration;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Web;
using AldeLin.Card.FieldValues;

namespace AldeLin.Card.Contact
{
    public abstract class ContactImportExportHelperBase
    {
        /// <summary>
        /// Subclasses show a picker and call the callback with the chosen contact; Import finishes
        /// only through this callback.
        /// </summary>
        protected abstract void ShowContactSelector(Action<ContactInfo> onContactSelected);

        /// <summary>
        /// Subclasses write the contact and report success through the callback; false leaves the
        /// caller's completion action unrun.
        /// </summary>
        protected abstract void ExportContact(ContactInfo contact, Action<bool> onContactExported);

        public virtual bool IsExportPossible(Card card)
        {
            return card.Page.IsExportable;
        }

        public virtual bool IsImportPossible(Card card)
        {
            return card.Page.IsImportable;
        }

        /// <summary>
        /// Returns without doing anything when the page is not importable, so onCompleted is then
        /// never called.
        /// </summary>
        public void Import(Card card, Action onCompleted)
        {
            if (!IsImportPossible(card))
                return;

            ShowContactSelector(contact =>
                                    {
                                        StoreContactInfo(card, contact);
                                        onCompleted();
                                    });
        }

        /// <summary>
        /// For each item the first matching branch wins, and items that match none are left
        /// untouched. Only Address1 receives the street here, while Export also reads Address2.
        /// </summary>
        private void StoreContactInfo(Card card, ContactInfo contact)
        {
            foreach (CardItem item in card.Items)
            {
                if (item.Field.IsContactName)
                {
                    item.SaveTextField(contact.Name);
                }
                else if (item.Field.MobileType == MobileType.PhoneNumber)
                {
                    item.SaveTextField(contact.PhoneNumber);
                }
                else if (item.Field.MobileType == MobileType.PhoneNumberMobile)
                {
                    item.SaveTextField(contact.PhoneNumberMobile);
                }
                else if (item.Field.MobileType == MobileType.Email)
                {
                    item.SaveTextField(contact.Email);
                }
                else if (item.Field.IsAddressCity)
                {
                    item.SaveTextField(contact.AddressCity);
                }
                else if (item.Field.IsAddressCountry)
                {
                    item.SaveTextField(contact.AddressCountry);
                }
                else if (item.Field.IsAddress1)
                {
                    item.SaveTextField(contact.AddressStreet);
                }
                else if (item.Field.IsAddressPostCode)
                {
                    item.SaveTextField(contact.AddressZipCode);
                }
                else if (item.Field.MobileType == MobileType.Hyperlink)
                {
                    item.SaveTextField(contact.HomePage);
                }
            }
        }


        public void Export(Card card, Action onCompleted)
        {
            var contact = new ContactInfo();

            foreach (CardItem item in card.Items)
            {
                if (item.Field.IsContactName)
                {
                    contact.Name = item.ValueModified.GetReal();
                }
                else if (item.Field.MobileType == MobileType.PhoneNumber)
                {
                    // Phone numbers pass through the platform's dialing formatter before export,
                    // whereas Import stores them as picked.
                    contact.PhoneNumber = MNPlatform.Inst.ExtraActionHelper.FormatPhoneNumberForDialing(item.ValueModified.GetReal());
                }
                else if (item.Field.MobileType == MobileType.PhoneNumberMobile)
                {
                    contact.PhoneNumberMobile = MNPlatform.Inst.ExtraActionHelper.FormatPhoneNumberForDialing(item.ValueModified.GetReal());
                }
                else if (item.Field.MobileType == MobileType.Email)
                {
                    contact.Email = item.ValueModified.GetReal();
                }
                else if (item.Field.IsAddressCity)
                {
                    contact.AddressCity = item.ValueModified.GetReal();
                }
                else if (item.Field.IsAddressCountry)
                {
                    contact.AddressCountry = item.ValueModified.GetReal();
                }
                else if (item.Field.IsAddress1 || (item.Field.IsAddress2 && string.IsNullOrEmpty(contact.AddressStreet)))
                {
                    contact.AddressStreet = item.ValueModified.GetReal();
                }
                else if (item.Field.IsAddressPostCode)
                {
                    contact.AddressZipCode = item.ValueModified.GetReal();
                }
                else if (item.Field.MobileType == MobileType.Hyperlink)
                {
                    contact.HomePage = item.ValueModified.GetReal();
                }
            }

            // These checks run after all items are collected and before ExportContact, so a card
            // with no name, or with neither phone number, throws and nothing is exported.
            if (string.IsNullOrEmpty(contact.Name))
                throw new EmptyContactNameException();

            if (string.IsNullOrEmpty(contact.PhoneNumber) && string.IsNullOrEmpty(contact.PhoneNumberMobile))
                throw new EmptyPhoneNumberException();
            
            ExportContact(contact, (exported => 
                              { 
                                  if (exported)
                                    onCompleted();
                              }));
        }
    }
}
