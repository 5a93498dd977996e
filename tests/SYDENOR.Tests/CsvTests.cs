using SYDENOR.CSV;
using Xunit;

namespace SYDENOR.Tests
{
    public class CsvTests
    {
        [Fact]
        public void BuildsLinesOfEqualWidthWithQuotedCells()
        {
            var builder = new CSVBuilder(';')
                .AppendValue("name").AppendValue("a;b")
                .AppendLine()
                .AppendValue("x");

            // Each line is padded to the widest line's cell count, two here, and every cell ends
            // with the separator. Line endings are normalised so the expected text holds on any
            // platform.
            Assert.Equal("name;\"a;b\";\nx;;\n", builder.ToString().Replace("\r\n", "\n"));
        }

        /// <summary>
        /// CR LF becomes LF, a lone CR is dropped, quotes are doubled and null gives an empty cell.
        /// </summary>
        [Theory]
        [InlineData("plain", "plain")]
        [InlineData("a,b", "\"a,b\"")]
        [InlineData("say \"hi\"", "\"say \"\"hi\"\"\"")]
        [InlineData("line1\r\nline2", "\"line1\nline2\"")]
        [InlineData("a\rb", "ab")]
        [InlineData(null, "")]
        public void CellsWithSeparatorQuoteOrNewlineAreQuoted(string value, string expected)
        {
            Assert.Equal(expected, CSVBuilder.MakeCellCsvFriendly(value, ","));
        }

        [Fact]
        public void SetValueCreatesMissingLinesAndCells()
        {
            var builder = new CSVBuilder(',');
            builder.SetValue(2, 1, "z");

            Assert.Equal(",,\n,,\n,z,\n", builder.ToString().Replace("\r\n", "\n"));
            var array = builder.ToArray();
            Assert.Equal(3, array.GetLength(0));
            Assert.Equal(2, array.GetLength(1));
            Assert.Null(array[2, 0]);
            Assert.Equal("z", array[2, 1]);
        }
    }
}
