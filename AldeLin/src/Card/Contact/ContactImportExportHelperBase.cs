/*
 * Moves contact data between a card and the device's contacts, picking card items by field kind.
 * Import opens the platform's contact selector and, once a contact is picked, writes its values
 * into the matching items and calls onCompleted. Export gathers item values into a ContactInfo,
 * formats phone numbers for dialing, and requires a name and at least one phone number before
 * handing the contact to the platform. Subclasses supply the selector and the export itself.
 */
using System;
using AldeLin.Login;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Utils;
using AldeLin.Card.FieldValues;

namespace AldeLin.Card.Contact
{
	/// <summary>
	/// Thrown by Export when no name was collected, before anything reaches the platform.
	/// </summary>
	public class EmptyContactNameException : Exception { }

	/// <summary>
	/// Thrown by Export when neither phone number was collected.
	/// </summary>
	public class EmptyPhoneNumberException : Exception { }

	public class ContactInfo
	{
		public string Name { get; set; }
		public string PhoneNumber { get; set; }
		public string PhoneNumberMobile { get; set; }
		public string Email { get; set; }
		public string AddressCity { get; set; }
		public string AddressCountry { get; set; }
		public string AddressStreet { get; set; }
		public string AddressZipCode { get; set; }
		public string HomePage { get; set; }
	}

	public abstract class ContactImportExportHelperBase
	{
		protected abstract void ShowContactSelector(Action<ContactInfo> onContactSelected);

		protected abstract void ExportContact(ContactInfo contact, Action<bool> onContactExported);

		public virtual bool IsExportPossible(Card card)
		{
			return (card.Page.IsExportable);
		}

		public virtual bool IsImportPossible(Card card)
		{
			return (card.Page.IsImportable);
		}

		/// <summary>
		/// When the page is not importable this does nothing, and onCompleted is never called.
		/// </summary>
		public void Import(Card card, Action onCompleted)
		{
			if (!IsImportPossible(card)) return;

			ShowContactSelector(
			    contact =>
			    {
			        StoreContactInfo(card, contact);
			        onCompleted();
			    });
		}

		private void StoreContactInfo(Card card, ContactInfo contact)
		{
			foreach (var cardItem in card.Items)
			{
				if (cardItem.Field.IsContactName)
				{
					cardItem.SaveTextField(contact.Name);
				}
				else if (cardItem.Field.MobileType == MobileType.PhoneNumber)
				{
					cardItem.SaveTextField(contact.PhoneNumber);
				}
				else if (cardItem.Field.MobileType == MobileType.PhoneNumberMobile)
				{
					cardItem.SaveTextField(contact.PhoneNumberMobile);
				}
				else if (cardItem.Field.MobileType == MobileType.Email)
				{
					cardItem.SaveTextField(contact.Email);
				}
				else if (cardItem.Field.IsAddressCity)
				{
					cardItem.SaveTextField(contact.AddressCity);
				}
				else if (cardItem.Field.IsAddressCountry)
				{
					cardItem.SaveTextField(contact.AddressCountry);
				}
				else if(cardItem.Field.IsAddress1)
				{
					cardItem.SaveTextField(contact.AddressStreet);
				}
				else if (cardItem.Field.IsAddressPostCode)
				{
					cardItem.SaveTextField(contact.AddressZipCode);
				}
				else if(cardItem.Field.MobileType == MobileType.Hyperlink)
				{
					cardItem.SaveTextField(contact.HomePage);
				}
			}
		}

		/// <summary>
		/// Each item feeds at most one field, from the first branch that matches, and a later item
		/// of the same kind overwrites an earlier one.
		/// </summary>
		public void Export(Card card, Action onCompleted)
		{
			var contact = new ContactInfo();
			foreach (var cardItem in card.Items)
			{
				if (cardItem.Field.IsContactName)
				{
					contact.Name = cardItem.ValueModified.GetReal();
				}
				else if (cardItem.Field.MobileType == MobileType.PhoneNumber)
				{
					contact.PhoneNumber = MNPlatform.Inst.ExtraActionHelper.FormatPhoneNumberForDialing(cardItem.ValueModified.GetReal());
				}
				else if (cardItem.Field.MobileType == MobileType.PhoneNumberMobile)
				{
					contact.PhoneNumberMobile = MNPlatform.Inst.ExtraActionHelper.FormatPhoneNumberForDialing(cardItem.ValueModified.GetReal());
				}
				else if (cardItem.Field.MobileType == MobileType.Email)
				{
					contact.Email = cardItem.ValueModified.GetReal();
				}
				else if (cardItem.Field.IsAddressCity)
				{
					contact.AddressCity = cardItem.ValueModified.GetReal();
				}
				else if (cardItem.Field.IsAddressCountry)
				{
					contact.AddressCountry = cardItem.ValueModified.GetReal();
				}
				else if (cardItem.Field.IsAddress1 || (cardItem.Field.IsAddress2 && string.IsNullOrEmpty(contact.AddressStreet)))
				{
					contact.AddressStreet = cardItem.ValueModified.GetReal();
				}
				else if (cardItem.Field.IsAddressPostCode)
				{
					contact.AddressZipCode = cardItem.ValueModified.GetReal();
				}
				else if (cardItem.Field.MobileType == MobileType.Hyperlink)
				{
					contact.HomePage = cardItem.ValueModified.GetReal();
				}
			}

			if (string.IsNullOrEmpty(contact.Name))
			{
				throw new EmptyContactNameException();
			}

			if (string.IsNullOrEmpty(contact.PhoneNumber) && string.IsNullOrEmpty(contact.PhoneNumberMobile))
			{
				throw new EmptyPhoneNumberException();
			}

			// onCompleted runs only when the platform reports success.
			ExportContact(contact, exported =>
			    {
			        if (exported)
			        {
			            onCompleted();
			        }
			    });
		}
	}
}
