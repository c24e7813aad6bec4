/*
 * Checks that JsonDoc.GetBinTypes returns BinType descriptions in order, and that GetDescription
 * falls back to a value's name, or to its number when the value is undefined.
 */
using JsonDataClass.PRILENOR;
using Xunit;

namespace IxnoTec.Tests
{
    public class JsonDocTests
    {
        [Fact]
        public void BinTypesAreListedByDescriptionAndAValueWithoutMemberFallsBackToItsNumber()
        {
            Assert.Equal(new[] { "Ground bin type", "Rack bin type" }, JsonDoc.GetBinTypes());
            Assert.Equal("5", JsonDoc.GetDescription((JsonDoc.BinType)5));
            Assert.Equal("Friday", JsonDoc.GetDescription(DayOfWeek.Friday));
        }
    }
}
