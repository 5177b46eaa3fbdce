/*
 * Adds a fixed previous value to a field-value pair; ToString appends it after a comma, for
 * example "Qty = 5, 3".
 */
using AldeLin.Model.Configuration;

namespace AldeLin.Model {
    public class FieldAndValueAndOldValue : FieldAndValue {
        public string OldValue { get; private set; }

        public FieldAndValueAndOldValue(Field field, string value, string oldValue) : base(field,value) {
            OldValue = oldValue;
        }

        public override string ToString() {
            return string.Format("{0} = {1}, {2}", Field.Name, Value, OldValue);
        }
    }
}
