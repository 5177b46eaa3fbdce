/*
 * SGTIN variant whose 140-bit serial is read as twenty 7-bit characters and URI-escaped, giving 14
 * + 44 + 140 = 198 bits.
 */
namespace AldeLin.RFID.TagTranslation.Schemas
{
    public class SGTIN198 : SGTIN
    {
        public override int? LastPartLength
        {
            get { return 140; }
        }

        public override string SchemaName
        {
            get { return "sgtin-198"; }
        }

        public override bool IsLastPartIsString
        {
            get
            {
                return true;
            }
        }

        public override bool EscapeNeeded
        {
            get { return true; }
        }
    }
}
