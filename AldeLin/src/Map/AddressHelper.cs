/*
 * Pulls address parts out of a list row or a card and turns them into a MapPoint. Both entry
 * points walk their fields through GetAddressPart, which routes each value by the field's address
 * flag into shared ref variables and clears the emptyAddress flag once any part has text. When
 * nothing was found they return null. Otherwise GetMapPoint builds two strings from the parts. The
 * first, AddressParams, is what MapHelper geocodes and uses as its cache key. The second,
 * AddressText, is the display text. Coordinate text is parsed into numbers when present.
 */
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.List;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using System;
using System.Text;

namespace AldeLin.Map
{
    public class AddressHelper
    {
        /// <summary>
        /// Returns null when every address field is null or empty, so callers can drop rows with no
        /// address.
        /// </summary>
        public static MapPoint GetMapPointFromListItem(ListItem listItem)
        {
            string country = null;
            string region = null;
            string city = null;
            string postCode = null;
            string address1 = null;
            string address2 = null;
            string longitude = null;
            string latitude = null;

            bool emptyAddress = true;
            foreach (ListItemField listItemField in listItem.Values)
            {
                // The value is read through a delegate, so it is only fetched for fields that
                // carry an address flag.
                GetAddressPart(listItemField.Field, () => listItemField.Value, ref country, ref region, ref city,
                               ref postCode, ref address1, ref address2, ref longitude, ref latitude, ref emptyAddress);
            }
            if (emptyAddress)
            {
                return null;
            }

            return GetMapPoint(country, region, city, postCode, address1, address2, longitude, latitude,
                               listItem.FirstLine, listItem.SecondLine, false, listItem.Index);
        }

        private static void AppendAddressParams(StringBuilder addressText, string id, string value)
        {
            if (value == null)
            {
                return;
            }

            if (value.Trim().Length == 0)
            {
                return;
            }

            if (addressText.Length > 0)
            {
                addressText.Append("&");
            }
            addressText.Append(id);
            addressText.Append("=");
            addressText.Append(value);
        }

        private static void AppendAddressText(StringBuilder addressText, string textToAdd)
        {
            if (textToAdd == null)
            {
                return;
            }

            if (addressText.Length > 0)
            {
                addressText.Append(" ");
            }
            addressText.Append(textToAdd);
        }


        /// <summary>
        /// Each field fills at most one part; the first matching flag wins and the method returns.
        /// If two fields share a flag, the later one overwrites the earlier value. emptyAddress
        /// only ever goes from true to false. Coordinates count as address data too, so a row with
        /// only a latitude is not empty.
        /// </summary>
        private static void GetAddressPart(Field field, Func<string> getValueAction, ref string country, ref string region, ref string city, 
            ref string postCode, ref string address1, ref string address2, ref string longitude, ref string latitude, ref bool emptyAddress)
        {
            if (field.IsAddressCountry)
            {
                country = getValueAction();
                if (emptyAddress && !String.IsNullOrEmpty(country))
                {
                    emptyAddress = false;
                }
                return;
            }
            if (field.IsAddressRegion)
            {
                region = getValueAction();
                if (emptyAddress && !String.IsNullOrEmpty(region))
                {
                    emptyAddress = false;
                }
                return;
            }
            if (field.IsAddressCity)
            {
                city = getValueAction();
                if (emptyAddress && !String.IsNullOrEmpty(city))
                {
                    emptyAddress = false;
                }
                return;
            }
            if (field.IsAddressPostCode)
            {
                postCode = getValueAction();
                if (emptyAddress && !String.IsNullOrEmpty(postCode))
                {
                    emptyAddress = false;
                }
                return;
            }
            if (field.IsAddress1)
            {
                address1 = getValueAction();
                if (emptyAddress && !String.IsNullOrEmpty(address1))
                {
                    emptyAddress = false;
                }
                return;
            }
            if (field.IsAddress2)
            {
                address2 = getValueAction();
                if (emptyAddress && !String.IsNullOrEmpty(address2))
                {
                    emptyAddress = false;
                }
                return;
            }
            if (field.IsAddressLongitude)
            {
                longitude = getValueAction();
                if (emptyAddress && !String.IsNullOrEmpty(longitude))
                {
                    emptyAddress = false;
                }
                return;
            }
            if (field.IsAddressLatitude)
            {
                latitude = getValueAction();
                if (emptyAddress && !String.IsNullOrEmpty(latitude))
                {
                    emptyAddress = false;
                }
                return;
            }
        }


        /// <summary>
        /// Cards use the modified real value of each item. They hide the open button, use index 0
        /// and pass no second line, so the address text is always built from the parts.
        /// </summary>
        public static MapPoint GetMapPointFromCard(Card.Card card)
        {
            string country = null;
            string region = null;
            string city = null;
            string postCode = null;
            string address1 = null;
            string address2 = null;
            string longitude = null;
            string latitude = null;

            bool emptyAddress = true;
            foreach (CardItem cardItem in card.Items)
            {
                // The lambda captures the loop variable; it is called right away inside
                // GetAddressPart, so each call sees the current item.
                GetAddressPart(cardItem.Field, () => cardItem.ValueModified.GetReal(), ref country, ref region, ref city,
                               ref postCode, ref address1, ref address2, ref longitude, ref latitude, ref emptyAddress);
            }
            if (emptyAddress)
            {
                return null;
            }

            return GetMapPoint(country, region, city, postCode, address1, address2, longitude, latitude,
                            card.FirstLine, null, true, 0);
        }

        /// <summary>
        /// Builds two strings with different part orders. For city "Berlin" and country "DE",
        /// AddressParams is "Berlin DE". AddressText starts from " ", so AppendAddressText adds
        /// another space before the first part, giving "  DE Berlin". Only null parts are skipped;
        /// an empty string still adds a separator space.
        /// </summary>
        private static MapPoint GetMapPoint(string country, string region, string city, string postCode, string address1, string address2, string longitude, string latitude,
            string firstLine, string secondLine, bool hideOpenButton, int index)
        {
            StringBuilder addressParams = new StringBuilder();
            AppendAddressText(addressParams, region);
            AppendAddressText(addressParams, city);
            AppendAddressText(addressParams, address1);
            AppendAddressText(addressParams, address2);
            AppendAddressText(addressParams, postCode);
            AppendAddressText(addressParams, country);
            string addressParamsValue = addressParams.ToString();

            StringBuilder addressText = new StringBuilder(" ");
            AppendAddressText(addressText, country);
            AppendAddressText(addressText, region);
            AppendAddressText(addressText, postCode);
            AppendAddressText(addressText, city);
            AppendAddressText(addressText, address1);
            AppendAddressText(addressText, address2);
            string addressTextValue = addressText.ToString();

            MapPoint mapPoint = new MapPoint
            {
                AddressParams = addressParamsValue,
                AddressText = secondLine ?? addressTextValue,
                FirstLine = firstLine,
                HideOpenButton = hideOpenButton,
                Index = index
            };

            // Coordinates stay null unless text is present; MapHelper then tries the cache or
            // geocoding.
            if (!String.IsNullOrEmpty(longitude))
            {
                mapPoint.Longitude = DecimalFieldValue.RealValueToDouble(longitude);
            }
            if (!String.IsNullOrEmpty(latitude))
            {
                mapPoint.Latitude = DecimalFieldValue.RealValueToDouble(latitude);
            }
            return mapPoint;
        }
    }
}
