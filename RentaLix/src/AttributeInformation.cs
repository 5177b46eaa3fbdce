/*
 * Plain mutable record of one attribute: a type and a value held as strings, plus a number,
 * offset, property value and length held as ints. The parameterless constructor leaves the strings
 * null and the ints zero until callers assign them. Every setter stores what it is given without
 * checks.
 */
using System;
using Com.Zebra.Rfid.Api3;

namespace RentaLix
{
    public class AttributeInformation
    {
        private String attributeType;
        private int attributeNumber;
        private String attributeValue;
        private int offset;
        private int propertyValue;
        private int length;
        public AttributeInformation()
        { }
        public String AttributeType
        {
            get
            {
                return attributeType;
            }
            set
            {
                attributeType = value;
            }
        }
        public int AttributeNumber
        {
            get
            {
                return attributeNumber;
            }
            set
            {
                attributeNumber = value;
            }
        }
        public String AttributeValue
        {
            get
            {
                return attributeValue;
            }
            set
            {
                attributeValue = value;
            }
        }
        /// <summary>
        /// Offset and Length accept any int, including negatives. Nothing here checks them against
        /// each other or against the size of the value.
        /// </summary>
        public int Offset
        {
            get
            {
                return offset;
            }
            set
            {
                offset = value;
            }
        }
        public int PropertyValue
        {
            get
            {
                return propertyValue;
            }
            set
            {
                propertyValue = value;
            }
        }
        public int Length
        {
            get
            {
                return length;
            }
            set
            {
                length = value;
            }
        }
    }
}
