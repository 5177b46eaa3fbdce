using AldeLin.Card.FieldValues;
using AldeLin.Model.Configuration;
using Xunit;

namespace AldeLin.Tests.Core
{
    public class TimeFieldValueTests
    {
        // A card with an empty time field: the edit of another field compares every field with its original value.
        [Fact]
        public void AnEmptyTimeIsNullAndDiffersFromASetOne()
        {
            var field = new Field { Name = "Opening_Time", Type = FieldType.Time };
            IFieldValue empty = FieldValueFactory.CreateWithRealValue(field, "");
            IFieldValue set = FieldValueFactory.CreateWithEditableValue(field, "08:30", false);

            Assert.True(empty.IsNull);
            Assert.Null(empty.GetRealNullable());
            Assert.Equal("", empty.GetEditable());
            Assert.False(empty.Equals(set));
            Assert.Equal("08:30", set.GetEditable());
        }
    }
}
