/*
 * Tests how Variable turns its stored Value text into DisplayValue and the other formats by type,
 * how entered text is parsed back into Value, and what CPType gives for type names. FINT is stored
 * as an integer scaled by 1000.
 */
using System;
using Xunit;

namespace ProcDCP.Tests
{
    public class VariableTests
    {
        static Variable Var(string type, string value, int size = 4)
        {
            Variable v = new Variable("PROG.V", type, 0);
            v.Size = size;
            v.Value = value;
            return v;
        }

        [Fact]
        public void ShowsValuesByTypeAndFormat()
        {
            Assert.Equal("TRUE", Var("BOOL", "1").DisplayValue);
            Assert.Equal("1500", Var("TIME", "1500").DisplayValue);
            Assert.Equal("12:30:45", Var("TIME_OF_DAY", "203304192").DisplayValue);
            Assert.Equal("2024-03-05", Var("DATE", "132645637").DisplayValue);
            Assert.Equal("2024-03-05 12:30:45", Var("DATE_AND_TIME", "569708673075391744").DisplayValue);
            // FINT shows three decimals: 12345 gives 12.345 and -5 gives -0.005.
            Assert.Equal("12.345", Var("FINT", "12345").DisplayValue);
            Assert.Equal("-0.005", Var("FINT", "-5").DisplayValue);
            Assert.Equal("1.5", Var("REAL", "1.5").DisplayValue);
            Assert.Equal("OTHER", Var("OTHER", null).DisplayValue);
            // HEX of a REAL shows the IEEE single bits of 1.5 (sign 0, exponent 127, fraction 0.5,
            // so 0x3FC00000) in lower case after 16#.
            Assert.Equal("16#3fc00000", Var("REAL", "1.5").DisplayValueAs(DisplayFormats.HEX));
            Assert.Equal("2#101", Var("INT", "5", 2).DisplayValueAs(DisplayFormats.BIN));
            Assert.Equal("TRUE", Var("INT", "7", 2).DisplayValueAs(DisplayFormats.BOOL));
        }

        [Fact]
        public void ValuesOfWrongFormAreInvalid()
        {
            // Text that doesn't fit the type shows as empty and clears Valid; NaN below is shown
            // as it is but also marked invalid.
            Variable b = Var("BOOL", "abc");
            Assert.Equal("", b.DisplayValue);
            Assert.False(b.Valid);

            // Hour 25: the raw fields are shown.
            Variable tod = Var("TIME_OF_DAY", "419430400");
            Assert.Equal("25:00:00", tod.DisplayValue);
            Assert.False(tod.Valid);

            Variable real = Var("REAL", "NaN");
            Assert.Equal("NaN", real.DisplayValue);
            Assert.False(real.Valid);

            // An 8-byte LREAL has no HEX form here and shows 16#ERROR.
            Assert.Equal("16#ERROR", Var("LREAL", "1.5", 8).DisplayValueAs(DisplayFormats.HEX));
        }

        static string Entered(string type, string text)
        {
            Variable v = Var(type, "0");
            v.DisplayValue = text;
            return v.Value;
        }

        [Fact]
        public void ParsesEnteredValues()
        {
            Assert.Equal("203304192", Entered("TIME_OF_DAY", "12:30:45"));
            Assert.Equal("132645637", Entered("DATE", "2024-03-05"));
            Assert.Equal("569708673075391744", Entered("DATE_AND_TIME", "2024-03-05 12:30:45"));
            // A comma is taken as the decimal separator: -2,5 is stored as -2500 for FINT, and 1,5
            // is stored as 1.5 for REAL.
            Assert.Equal("-2500", Entered("FINT", "-2,5"));
            Assert.Equal("1.5", Entered("REAL", "1,5"));

            Variable constant = Var("INT", "3");
            constant.Constant = true;
            // Setting DisplayValue on a constant is ignored, so Value stays 3.
            constant.DisplayValue = "4";
            Assert.Equal("3", constant.Value);
        }

        [Fact]
        public void ParsesBoolWordsAndRefusesFourDecimals()
        {
            Variable b = Var("BOOL", "0");
            // Parse takes TRUE and FALSE in any case and any nonzero number as true; 'maybe'
            // throws nothing, and the value reads 0 afterwards.
            b.Parse("true");
            Assert.Equal("1", b.Value);
            b.Parse("7");
            Assert.Equal("1", b.Value);
            b.Parse("FALSE");
            Assert.Equal("0", b.Value);
            b.Parse("maybe");
            Assert.Equal("0", b.Value);

            Variable fint = Var("FINT", "0");
            // FINT rejects a fourth decimal and a sign in the middle with FormatException, and a
            // failed parse leaves Value unchanged.
            Assert.Throws<FormatException>(() => fint.Parse("1.2345"));
            Assert.Throws<FormatException>(() => fint.Parse("1-2"));
            Assert.Equal("0", fint.Value);
        }

        [Fact]
        public void NamesTypesAndOffersFormats()
        {
            CPType type = CPType.Parse("$DEFAULT.INT");

            Assert.Equal(CPTypes.INT, (CPTypes)type);
            Assert.True(type == new CPType("INT"));
            Assert.Equal(2, type.SizeOf());
            Assert.Equal(new[] { 1, 4 }, new[] { CPType.Parse("SINT").SizeOf(), CPType.Parse("DWORD").SizeOf() });
            Assert.Equal("$DPPTR", CPType.Parse("$DPPTR").ToString());
            // Names are matched with case, so bool becomes OTHER; $DPPTR comes back unchanged from
            // ToString, and $DEFAULT. is stripped before matching.
            Assert.Equal("OTHER", CPType.Parse("bool").ToString());
            Assert.True(new CPType(CPTypes.BOOL).IsBOOL);
            Assert.Equal(new[] { DisplayFormats.Default, DisplayFormats.BIN, DisplayFormats.BOOL, DisplayFormats.HEX },
                CPType.Parse("REAL").GetDisplayFormats());
            // REAL offers BIN, BOOL and HEX besides Default, while LREAL offers only Default.
            Assert.Equal(new[] { DisplayFormats.Default }, CPType.Parse("LREAL").GetDisplayFormats());
        }
    }
}
