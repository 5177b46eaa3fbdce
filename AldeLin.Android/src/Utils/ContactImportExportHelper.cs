/*
 * Moves contacts between the app and the device address book. Export and import both first ask the
 * current activity for contact permissions, and they go ahead only when access is granted. Export
 * fills an insert intent for the contacts app. Import opens the contact picker, and the chosen
 * contact is read back through several content-provider queries into a ContactInfo.
 * DoImportContact only stores a handler in OnContactSelected, so the picked contact is processed
 * once that handler is invoked with the returned Intent.
 */
using Android.Content;
using AldeLin.Card.Contact;
using AldeLin.And.Native.Pages;
using System;

namespace AldeLin.Utils
{
    public class ContactImportExportHelper : ContactImportExportHelperBase
    {
        /// <summary>
        /// Holds only the handler of the latest import, so starting another import replaces a
        /// pending one.
        /// </summary>
        public Action<Intent> OnContactSelected;

        /// <summary>
        /// Casts the current activity to PagesView on each access. The helper works only while that
        /// page host is the current activity; otherwise the cast fails.
        /// </summary>
        private PagesView Activity
        {
            get
            {
                return (PagesView)Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
            }
        }

        protected override void ExportContact(ContactInfo contact, Action<bool> onContactExported)
        {
            // When RequestContactPermissions returns true, the export runs at once. Otherwise the
            // callback decides later: it shows an error if deny is set and exports if not.
            if (Activity.RequestContactPermissions((deny) =>
            {
                if (deny)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(AldeLin.Resources.Strings.Strings.PERMISSION_MESSAGE_DENIED, null);
                    return;
                }

                DoExportContact(contact, onContactExported);
            }))
            {
                DoExportContact(contact, onContactExported);
            }
        }

        /// <summary>
        /// The insert intent carries a single phone, so the mobile number is used only when the
        /// main phone is null or empty.
        /// </summary>
        private void DoExportContact(ContactInfo contact, Action<bool> onContactExported)
        {
            var name = contact.Name;
            var email = contact.Email;
            var phone = contact.PhoneNumber;

            if (string.IsNullOrEmpty(phone))
            {
                phone = contact.PhoneNumberMobile;
            }

            Intent intent = new Intent(Android.Content.Intent.ActionInsert);
            // Together with ACTION_INSERT, the dir/contact type targets the new-contact screen,
            // which reads the name, phone and email extras along with their type codes.
            intent.SetType("vnd.android.cursor.dir/contact");
            intent.AddCategory(Android.Content.Intent.CategoryDefault);

            intent.PutExtra("com.android.contacts.action.FORCE_CREATE", true);
            intent.PutExtra("name", name);

            intent.PutExtra("phone_type", 3); //Work phone
            intent.PutExtra("phone", phone);

            intent.PutExtra("email_type", 2); //Work email
            intent.PutExtra("email", email);

            try
            {
                Activity.StartActivity(intent);
                // onContactExported is called with true only after the editor has launched. On
                // either caught exception only a toast is shown, and the callback is never called.
                onContactExported(true);
            }
            catch (Android.Content.ActivityNotFoundException)
            {
               Android.Widget.Toast.MakeText(Activity, AldeLin.Resources.Strings.Strings.ERROR_INTENT_NOT_FOUND, Android.Widget.ToastLength.Short).Show();
            }
            catch (System.Security.SecurityException)
            {
                 Android.Widget.Toast.MakeText(Activity, AldeLin.Resources.Strings.Strings.ERROR_INTENT_NOT_FOUND, Android.Widget.ToastLength.Short).Show();
            }
        }


        /// <summary>
        /// Uses the same permission flow as ExportContact, but it ends in the contact picker
        /// instead of the editor.
        /// </summary>
        protected override void ShowContactSelector(Action<ContactInfo> onContactSelected)
        {
            if (Activity.RequestContactPermissions((deny) =>
            {
                if (deny)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(AldeLin.Resources.Strings.Strings.PERMISSION_MESSAGE_DENIED, null);
                    return;
                }

                DoImportContact(onContactSelected);
            }))
            {
                DoImportContact(onContactSelected);
            }
        }

        private void DoImportContact(Action<ContactInfo> onContactSelected)
        {
            OnContactSelected = (Intent data) =>
            {
                var uri = data.Data;
                // The picked URI is a contact URI. Its last path segment is the contact id that
                // every query in CreateContactInfo filters by.
                ContactInfo contactInfo = CreateContactInfo(Activity.ContentResolver, uri);
                onContactSelected(contactInfo);
            };


            Intent contactPickerIntent = new Intent(Intent.ActionPick, Android.Provider.ContactsContract.Contacts.ContentUri);
            Activity.StartActivityForResult(contactPickerIntent, RequestCode.CHOOSE_CONTACT);
        }

        /// <summary>
        /// Builds a ContactInfo from five separate queries keyed by the contact id. Fields start as
        /// empty strings, so a value the contact lacks stays empty rather than null. Each cursor is
        /// closed before the variable is reused for the next query.
        /// </summary>
        private static ContactInfo CreateContactInfo(ContentResolver cr, Android.Net.Uri result)
        {
            String contactId = result.LastPathSegment;

            //Clearing contact info
            string name = "";
            string mail = "";
            string homePage = "";
            string phoneNumber = "";
            string phoneNumberMobile = "";
            string address = "";
            string zip = "";
            string city = "";
            string country = "";


            //Getting name
            var cursor = cr.Query(result, null, null, null, null);
            if (cursor.MoveToFirst())
            {
                name = cursor.GetString(cursor.GetColumnIndex(Android.Provider.ContactsContract.ContactsColumns.DisplayName));
            }
            cursor.Close();


            //Getting mail (POSSIBLE MULTIPLE EMAILS EXIST!)
            cursor = cr.Query(Android.Provider.ContactsContract.CommonDataKinds.Email.ContentUri, null, "contact_id=?", new String[] { contactId }, null);
            // Only the first email row is used when several exist.
            if (cursor.MoveToFirst())
            {
                mail = cursor.GetString(cursor.GetColumnIndex(Android.Provider.ContactsContract.CommonDataKinds.Email.InterfaceConsts.Data1));
            }
            cursor.Close();


            //Getting homepage
            string selectHomepage = Android.Provider.ContactsContract.Data.InterfaceConsts.ContactId + " = ? AND " + Android.Provider.ContactsContract.Data.InterfaceConsts.Mimetype + " = ?";
            String[] whereParamsHomepage = new String[] { contactId, Android.Provider.ContactsContract.CommonDataKinds.Website.ContentItemType };
            cursor = cr.Query(Android.Provider.ContactsContract.Data.ContentUri, null, selectHomepage, whereParamsHomepage, null);
            if (cursor.MoveToFirst())
            {
                homePage = cursor.GetString(cursor.GetColumnIndex(Android.Provider.ContactsContract.CommonDataKinds.Website.InterfaceConsts.Data1));
            }
            cursor.Close();

            //Getting phone number (work phone preferred over company main phone, mobile phone preferred over work mobile phone)
            String companyMainPhone = "";
            string workMobilePhone = "";
            cursor = cr.Query(Android.Provider.ContactsContract.CommonDataKinds.Phone.ContentUri, null, "contact_id = ? ", new String[] { contactId }, null);
            // Every phone row is scanned. For each of the four tracked types the last row seen
            // wins, and other types are ignored. Example: rows Work A, CompanyMain B and Work C
            // give phoneNumber C and companyMainPhone B.
            while (cursor.MoveToNext())
            {
                // This would allow you get several phone numbers
                int phoneType_ = cursor.GetInt(cursor.GetColumnIndex(Android.Provider.ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Type));
                String phoneNumber_ = cursor.GetString(cursor.GetColumnIndex(Android.Provider.ContactsContract.CommonDataKinds.Phone.Number));

                if (phoneType_ == (int)Android.Provider.PhoneDataKind.Work)
                {
                    phoneNumber = phoneNumber_;
                }
                else if (phoneType_ == (int)Android.Provider.PhoneDataKind.CompanyMain)
                {
                    companyMainPhone = phoneNumber_;
                }
                else if (phoneType_ == (int)Android.Provider.PhoneDataKind.Mobile)
                {
                    phoneNumberMobile = phoneNumber_;
                }
                else if (phoneType_ == (int)Android.Provider.PhoneDataKind.WorkMobile)
                {
                    workMobilePhone = phoneNumber_;
                }
            }
            cursor.Close();

            // The fallbacks apply only when the preferred type is absent. Example: with only
            // CompanyMain B and WorkMobile D, phoneNumber becomes B and phoneNumberMobile becomes
            // D.
            if (string.IsNullOrEmpty(phoneNumber))
            {
                phoneNumber = companyMainPhone;
            }

            if (string.IsNullOrEmpty(phoneNumberMobile))
            {
                phoneNumberMobile = workMobilePhone;
            }

            //Getting address (POSSIBLE MANY ADDRESSES EXIST!!)
            var whereAddress = Android.Provider.ContactsContract.Data.InterfaceConsts.ContactId + " = ? AND " + Android.Provider.ContactsContract.Data.InterfaceConsts.Mimetype + " = ?";
            var whereAddressParams = new String[] { contactId, Android.Provider.ContactsContract.CommonDataKinds.StructuredPostal.ContentItemType };
            cursor = cr.Query(Android.Provider.ContactsContract.Data.ContentUri, null, whereAddress, whereAddressParams, null);
            // Only the first postal address row is read. Street, city, postcode and country all
            // come from that one row, so they belong together.
            if (cursor.MoveToNext())
            {
                address = cursor.GetString(cursor.GetColumnIndex(Android.Provider.ContactsContract.CommonDataKinds.StructuredPostal.Street));
                city = cursor.GetString(cursor.GetColumnIndex(Android.Provider.ContactsContract.CommonDataKinds.StructuredPostal.City));
                zip = cursor.GetString(cursor.GetColumnIndex(Android.Provider.ContactsContract.CommonDataKinds.StructuredPostal.Postcode));
                country = cursor.GetString(cursor.GetColumnIndex(Android.Provider.ContactsContract.CommonDataKinds.StructuredPostal.Country));
            }
            cursor.Close();

            return new ContactInfo { Name = name, Email = mail, AddressCity = city, AddressCountry = country, AddressStreet = address, AddressZipCode = zip, HomePage = homePage, PhoneNumber = phoneNumber, PhoneNumberMobile = phoneNumberMobile };
        }
    }
}
