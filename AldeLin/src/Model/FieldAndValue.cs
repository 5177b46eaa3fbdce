/*
 * Pairs a field with a string value rendered as "Name = value"; the field is fixed after
 * construction while the value can change.
 */
using AldeLin.Model.Configuration;

namespace AldeLin.Model {
    public class FieldAndValue {
        public Field Field { get; private set; }

        public string Value { get; set; }

        public FieldAndValue(Field field, string value) {
            Field = field;
            Value = value;
        }

        public override string ToString() {
            return string.Format("{0} = {1}", Field.Name, Value);
        }
    }
}
