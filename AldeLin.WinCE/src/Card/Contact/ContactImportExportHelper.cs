/*
 * Imports contacts from, and exports contacts to, the SIM phone book. Import loads every entry,
 * sorts it and shows the names in a full-screen modal list. When the list closes with OK, the
 * chosen entry becomes a ContactInfo for the callback. Export cuts the name to the SIM limit,
 * refuses an existing name and writes a new entry. SimExists gates both directions by probing the
 * card state and the phone book.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resco.Phone.SIM;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.Resources.Strings;

namespace AldeLin.Card.Contact
{
	internal class ContactImportExportHelper : ContactImportExportHelperBase
	{
		/// <summary>
		/// Exported names keep at most this many characters, so a 20-character name keeps its first
		/// 16, and the duplicate check compares this shortened name.
		/// </summary>
		const int MAX_NAME_LENGTH = 16;

		protected override void ShowContactSelector(Action<ContactInfo> onContactSelected)
		{
			Sim sim = new Sim();
			PhoneBook pb = sim.PhoneBook;
			if (pb == null)
			{
				Trace.LogInfo("No phone book on sim card");
				return;
			}
			
			List<PhoneBookEntry> entries = new List<PhoneBookEntry>();
			
			foreach (PhoneBookEntry entry in pb)
				entries.Add(entry);
			// The names list is built from this sorted list, so a selected index points at the
			// matching entry when the dialog closes.
			entries.Sort(new PhoneBookEntryComparer());

			List<string> names = new List<string>();
			// Each entry shows its name, else its number, else an empty string, which gives
			// exactly one item per entry.
			foreach (PhoneBookEntry entry in entries)
				names.Add(!string.IsNullOrEmpty(entry.Name) ? entry.Name :
						  !string.IsNullOrEmpty(entry.Number) ? entry.Number : string.Empty);

			ContactListForm form = new ContactListForm();
			// dlg is declared before the controller so the close lambda captures the variable, and
			// that variable holds the dialog by the time the controller calls it.
			ICloseableDialog dlg = null;
			var controller = new ContactListController(form, names, () => { dlg.CloseDialog(); });
			dlg = MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(
				null,
				Strings.MENU_IMPORT,
				controller,
				ModalDialogButtonListHelper.GetCloseButton(),
				ModalDialogSize.FullScreen,
                ModalDialogStyle.Basic,
				(byButton) =>
					{
						// The callback runs only when the controller's result is OK, and closing
						// any other way leaves it uncalled.
						if (controller.Result == System.Windows.Forms.DialogResult.OK)
						{
							onContactSelected(CreateContactInfo(entries[controller.SelectedIndex]));
						}
					});
		}

		ContactInfo CreateContactInfo(PhoneBookEntry entry)
		{
			return new ContactInfo()
			{
				Name = entry.Name,
				PhoneNumber = entry.Number
			};
		}

		public override bool IsExportPossible(Card card)
		{
			// Export additionally needs a SIM that is not full.
			return SimExists
				&& !Sim.IsFull
				&& base.IsExportPossible(card);
		}

		public override bool IsImportPossible(Card card)
		{
			return SimExists
				&& base.IsImportPossible(card);
		}

		protected override void ExportContact(ContactInfo contact, Action<bool> onContactExported)
		{
			Sim sim = new Sim();
			PhoneBook pb = sim.PhoneBook;
			if (pb == null)
			{
				Trace.LogInfo("No phone book on sim card");
				return;
			}
			
			// Example: a 20-character name becomes its first 16 characters, while a 5-character
			// name stays whole.
			string name = contact.Name.Substring(0, Math.Min(contact.Name.Length, MAX_NAME_LENGTH));
			foreach (PhoneBookEntry entry in pb)
			{
				// A matching name throws AlreadyExistsException before anything is written.
				if (entry.Name == name)
					throw new AlreadyExistsException();
			}

			string number = contact.PhoneNumber;
			// An empty landline number falls back to the mobile number.
			if (string.IsNullOrEmpty(number))
				number = contact.PhoneNumberMobile;
			
			PhoneBookEntry newEntry = new PhoneBookEntry();
			newEntry.Name = name;
			newEntry.Number = number;
			pb[-1] = newEntry;
			// This callback is reached only after the write, and the early return for a missing
			// phone book never calls it.
			onContactExported(true);
		}

		public static bool SimExists
		{
			get
            {
                try
                {
                    // Any unsupported, missing, invalid, blocked or PIN-waiting state reports
                    // false before a Sim is created.
                    if (!Sim.IsSupported || Sim.IsMissing || Sim.IsInvalid || Sim.IsBlocked || Sim.WaitingForPin)
                        return false;

                    Sim sim = new Sim();
                    try
                    {
                        // The probe Sim is disposed in finally, and any exception anywhere in the
                        // check reports false.
                        return sim.PhoneBook != null;
                    }
                    finally
                    {
                        sim.Dispose();
                    }
                }
                catch (Exception)
                {
                    return false;
                }
			}
		}
	}
}
