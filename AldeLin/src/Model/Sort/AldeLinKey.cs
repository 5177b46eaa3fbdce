/*
 * Sort key field whose number is stored as text, so 12 becomes "12", plus a localized caption.
 */
namespace AldeLin.Model.Sort {
    public class AldeLinKey {
        public string FieldNo { get; private set; }

        public string FieldLocalizedName { get; private set; }

        public AldeLinKey(int fieldNo, string fieldLocalizedName)
        {
            FieldNo = fieldNo.ToString();
            FieldLocalizedName = fieldLocalizedName;
        }
    }
}
