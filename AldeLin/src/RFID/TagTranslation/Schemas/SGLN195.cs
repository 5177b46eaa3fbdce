/*
 * SGLN variant whose 140-bit extension is decoded as twenty 7-bit characters and URI-escaped; 14
 * header bits plus 41 plus 140 make 195.
 */
namespace AldeLin.RFID.TagTranslation.Schemas
{
    public class SGLN195 : SGLN
    {
        public override string SchemaName
        {
            get { return "sgln-195"; }
        }

        public override int? LastPartLength
        {
            get { return 140; }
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
            get
            {
                return true;
            }
        }
    }
}
