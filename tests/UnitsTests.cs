/*
 * Tests the Units type: its text as prefix plus symbol, its round trip through Device.OmegaUnit,
 * and its equality rules, where user units match on text and a null unit compares without
 * throwing.
 */
using A3xxx;
using Xunit;

namespace Omega.Tests
{
    public class UnitsTests
    {
        [Fact]
        public void GetTextShowsPrefixAndSymbol()
        {
            Assert.Equal("mm/s", Units.mm_s.GetText());
            Assert.Equal("g", Units.g.GetText());
            Assert.Equal("no unit", Units.no_unit.GetText());
            Assert.Equal("pk", Units.user("pk").GetText());
        }

        [Fact]
        public void JsonUnitRoundTripKeepsIdPrefixAndText()
        {
            // mm/s becomes id MinS with prefix Mili in JSON, and FromJsonUnit rebuilds an equal
            // unit. A user unit keeps its text through the same round trip.
            Device.OmegaUnit json = Units.mm_s.GetJsonUnit();
            Assert.Equal((uint)Units.IdEnum.MinS, json.id);
            Assert.Equal((uint)Units.Prefixes.Mili, json.prefix);

            Assert.Equal(Units.mm_s, Units.FromJsonUnit(json));
            Assert.Equal("pk", Units.FromJsonUnit(Units.user("pk").GetJsonUnit()).GetText());
        }

        [Fact]
        public void UserUnitsCompareByTextOnly()
        {
            // A Kilo-prefixed user unit still equals Units.user("x"), so the prefix is ignored. A
            // user unit named "g" still differs from the built-in g.
            Assert.True(Units.user("x") == new Units(Units.IdEnum.USER, Units.Prefixes.Kilo, "x"));
            Assert.False(Units.user("x") == Units.user("y"));
            Assert.False(Units.ms2 == Units.g);
            Assert.False(Units.user("g") == Units.g);
        }

        [Fact]
        public void NullUnitComparesWithoutThrowing()
        {
            // The overloaded == is tested with null on the left, on the right, and on both sides.
            Units? none = null;
            Assert.True(none == null);
            Assert.False(none == Units.g);
            Assert.False(Units.g == none);
        }
    }
}
