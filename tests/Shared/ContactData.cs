// The contacts jobs' change to a copy of the ERP stand-in's data folder, compiled into the Android and the WinCE tests:
// the customer card's Contact is the contact's name, a phone number field joins it, and Relecloud (C00050) has one.
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace AldeLin.Tests.Shared
{
    static class ContactData
    {
        public static void Prepare(string dataFolder)
        {
            string fields = Path.Combine(dataFolder, "tables", "AldeLinField.xml");
            var fieldDoc = XDocument.Load(fields);
            var contact = fieldDoc.Root.Elements().First(r => (string)r.Element("PageName") == "CustomerCard" && (string)r.Element("FieldName") == "Contact");
            contact.SetElementValue("MobileType", "ContactName");
            var phone = new XElement(contact);
            phone.SetElementValue("FieldName", "Phone_No");
            phone.SetElementValue("LocalizedFieldName", "Phone No.");
            phone.SetElementValue("MobileType", "PhoneNumber");
            phone.SetElementValue("Field_No", "9");
            contact.AddAfterSelf(phone);
            fieldDoc.Save(fields);
            string customers = Path.Combine(dataFolder, "tables", "Customer.xml");
            var customerDoc = XDocument.Load(customers);
            customerDoc.Root.Elements().First(r => (string)r.Element("No") == "C00050").Element("Contact").AddAfterSelf(new XElement("Phone_No", "+14255550100"));
            customerDoc.Save(customers);
        }
    }
}
