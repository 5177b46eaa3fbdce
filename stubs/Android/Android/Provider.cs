// Stand-in for Android.Provider (part of Mono.Android): the column names and content Uris of the calendar, contacts
// and media providers that the app queries and writes through the host's ContentResolver.
namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ActionVideoCapture = "android.media.action.VIDEO_CAPTURE";
        public const string ExtraOutput = "output";

        public static class Images
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");
            }
        }
    }

    public static class CalendarContract
    {
        /// <summary>The calendar app hands an entry's customAppUri to the app of its customAppPackage with this action.</summary>
        public const string ActionHandleCustomEvent = "android.provider.calendar.action.HANDLE_CUSTOM_EVENT";

        public static class Events
        {
            public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.calendar/events");

            public static class InterfaceConsts
            {
                public const string Id = "_id";
                public const string AllDay = "allDay";
                public const string CalendarId = "calendar_id";
                public const string CustomAppPackage = "customAppPackage";
                public const string CustomAppUri = "customAppUri";
                public const string Description = "description";
                public const string Dtend = "dtend";
                public const string Dtstart = "dtstart";
                public const string EventLocation = "eventLocation";
                public const string EventTimezone = "eventTimezone";
                public const string HasAlarm = "hasAlarm";
                public const string Title = "title";
            }
        }

        public static class Calendars
        {
            public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.calendar/calendars");
        }
    }

    /// <summary>The type column of a contact's phone row (Android's Phone.TYPE_* values).</summary>
    public enum PhoneDataKind
    {
        Mobile = 2,
        Work = 3,
        CompanyMain = 10,
        WorkMobile = 17
    }

    public static class ContactsContract
    {
        public static class Contacts
        {
            public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.contacts/contacts");
            public static class InterfaceConsts { public const string Id = "_id"; }
        }

        public static class ContactsColumns
        {
            public const string DisplayName = "display_name";
        }

        public static class Data
        {
            public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.contacts/data");

            public static class InterfaceConsts
            {
                public const string ContactId = "contact_id";
                public const string Mimetype = "mimetype";
                public const string Data1 = "data1";
            }
        }

        public static class Intents
        {
            public static class Insert
            {
                public const string Name = "name";
                public const string Phone = "phone";
                public const string PhoneType = "phone_type";
                public const string SecondaryPhone = "secondary_phone";
                public const string SecondaryPhoneType = "secondary_phone_type";
                public const string Email = "email";
                public const string EmailType = "email_type";
                public const string Company = "company";
                public const string JobTitle = "job_title";
                public const string Postal = "postal";
                public const string PostalType = "postal_type";
                public const string Notes = "notes";
                public const string Data = "data";
            }
        }

        public static class RawContacts
        {
            public const string ContentType = "vnd.android.cursor.dir/raw_contact";
        }

        public static class CommonDataKinds
        {
            public static class Email
            {
                public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.contacts/data/emails");
                public const string ContentItemType = "vnd.android.cursor.item/email_v2";
                public const string Address = "data1";
                public static class InterfaceConsts { public const string Data = "data1"; public const string Data1 = "data1"; public const string Type = "data2"; }
            }

            public static class Phone
            {
                public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.contacts/data/phones");
                public const string ContentItemType = "vnd.android.cursor.item/phone_v2";
                public const string Number = "data1";
                public static class InterfaceConsts { public const string Data = "data1"; public const string Type = "data2"; }
            }

            public static class StructuredPostal
            {
                public const string ContentItemType = "vnd.android.cursor.item/postal-address_v2";
                public const string Street = "data4";
                public const string City = "data7";
                public const string Postcode = "data9";
                public const string Country = "data10";
                public const string FormattedAddress = "data1";
            }

            public static class Website
            {
                public const string ContentItemType = "vnd.android.cursor.item/website";
                public const string Url = "data1";
                public static class InterfaceConsts { public const string Data = "data1"; public const string Data1 = "data1"; }
            }
        }
    }
}
