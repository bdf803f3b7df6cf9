/*
 * Exercises the library's small helpers with xUnit facts: string utilities, an XPath-driven editor
 * of an XML file, the mapping between the custom and Oracle database types, lookups in SQL
 * parameter collections, string-value attributes read by reflection, and the random letter
 * generator. Each fact builds its own inputs and shares no state with the others. Only the XML
 * fact touches the disk, through a temporary file that its finally block deletes.
 */
using System;
using System.Data;
using System.Data.OracleClient;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using BRIMEBEX.Helpers;
using BRIMEBEX.Security.ActiveDirectory;
using BRIMEBEX.Text;
using Xunit;

namespace BRIMEBEX.Tests
{
    public class HelperTests
    {
        [Fact]
        public void StringHelperFunctions()
        {
            // Dots split words as well as spaces: "again" after the dot comes back as "Again", and
            // upper-case letters inside a word are lowered.
            Assert.Equal("Hello World.Again", StringHelper.ToTitleCase("hELLO wORLD.again"));
            Assert.Equal("cba", StringHelper.Reverse("abc"));
            // Empty input comes back empty from both Reverse and ToTitleCase, with no exception.
            Assert.Equal("", StringHelper.Reverse(""));
            Assert.Equal("", StringHelper.ToTitleCase(""));
            // a long string is reversed without running out of stack
            Assert.Equal("b" + new string('a', 100000), StringHelper.Reverse(new string('a', 100000) + "b"));
            // A word that reads the same backwards passes; "abca" fails because its middle letters
            // differ.
            Assert.True(StringHelper.isPalindrome("racecar"));
            Assert.False(StringHelper.isPalindrome("abca"));
            Assert.Equal("ab", StringHelper.Left("abc", 2));
            // Left clamps the count: 9 on a three-letter string returns the whole string, and -1
            // returns an empty string without throwing.
            Assert.Equal("abc", StringHelper.Left("abc", 9));
            Assert.Equal("", StringHelper.Left("abc", -1));
            Assert.Equal("bc", StringHelper.Right("abc", 2));
            // The substring is counted wherever it occurs, including at the very end, so "a,b,c,"
            // has three commas.
            Assert.Equal(3, StringHelper.CharCount("a,b,c,", ","));
            // The third argument turns on case-insensitive matching. With true, both X and x count
            // (2); with false, only the lower-case x counts (1).
            Assert.Equal(2, StringHelper.CharCount("aXbx", "x", true));
            Assert.Equal(1, StringHelper.CharCount("aXbx", "x", false));
            Assert.Equal("a b", StringHelper.ToSingleSpace("a    b"));
            // isNumeric accepts digits only, so "1.5" fails. isDecimal accepts a point but rejects
            // "1.", which has no digits after it.
            Assert.True(StringHelper.isNumeric("123"));
            Assert.False(StringHelper.isNumeric("1.5"));
            Assert.True(StringHelper.isDecimal("1.5"));
            Assert.False(StringHelper.isDecimal("1."));
        }

        [Fact]
        public void XMLHelperEditsATemplate()
        {
            // The temporary file acts as the template that XMLHelper loads and edits in memory.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<root><item id=\"1\">a</item><item id=\"2\">b</item><last/></root>");
            try
            {
                XMLHelper xml = new XMLHelper(path);
                // An XPath with no index edits only the first match, so only the first item gets
                // id 10. Setting an attribute the element lacks ("missing") adds nothing, as the
                // expected string shows.
                xml.SetAttribute("/root/item", "id", 10);
                xml.SetAttribute("/root/item", "missing", 1);
                // Indexes are zero-based: index 1 is the second item, whose id becomes 20 and
                // which then gets the new kind attribute.
                xml.SetAttribute("/root/item", 1, "id", 20);
                xml.AddAttribute("/root/item", 1, "kind", "x");
                // The new content is parsed as markup, so <b>A</b> appears as a child element
                // rather than as escaped text.
                xml.SetNode("/root/item", "<b>A</b>");
                // An index past the last match (5 of 2) is ignored without throwing, and the items
                // keep their text.
                xml.SetNode("/root/item", 5, "ignored");
                // Copying and then removing at the same path leaves two <last /> elements, as the
                // expected string shows.
                xml.CopyNode("/root/last", 2);
                xml.RemoveNode("/root/last", 2);
                // ToXmlString writes empty elements with a space before the slash, and the
                // expected string is compared exactly.
                Assert.Equal("<root><item id=\"10\"><b>A</b></item><item id=\"20\" kind=\"x\">b</item><last /><last /></root>",
                    xml.ToXmlString());
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void DBTypeConvertorMapsBothWays()
        {
            // Round trip: every CustomDbType member must map to an Oracle type and back to itself,
            // so a new enum member without both mappings fails here.
            foreach (CustomDbType type in Enum.GetValues(typeof(CustomDbType)))
                Assert.Equal(type, DBTypeConvertor.ToCustomDbType(DBTypeConvertor.ToOracleDbType(type)));
            Assert.Equal(OracleType.Float, DBTypeConvertor.ToOracleDbType(CustomDbType.Single));
            // OracleType.Number has no custom counterpart, so the reverse mapping throws
            // ApplicationException.
            Assert.Throws<ApplicationException>(() => DBTypeConvertor.ToCustomDbType(OracleType.Number));
        }

        [Fact]
        public void DBParameterHelperFindsParameters()
        {
            // The @ prefix is added only when the name lacks it.
            Assert.Equal("@Name", DBParameterHelper.BuildParameterName("Name"));
            Assert.Equal("@Name", DBParameterHelper.BuildParameterName("@Name"));

            SqlParameterCollection parameters = new SqlCommand().Parameters;
            parameters.Add(new SqlParameter("@In", 1));
            // The collection holds only an input parameter, so no return parameter is reported and
            // the lookup yields null.
            Assert.False(DBParameterHelper.HasAddedReturnParam(parameters));
            Assert.Null(DBParameterHelper.GetReturnParam(parameters));

            // The factory is chosen by provider invariant name. The parameter helper's return
            // parameter is the one that HasAddedReturnParam and GetReturnParam recognise.
            IDataParameter returnParam = DBHelperFactories.GetFactory("System.Data.SqlClient").CreateParameterHelper().CreateReturnParameter();
            parameters.Add(returnParam);
            Assert.True(DBParameterHelper.HasAddedReturnParam(parameters));
            Assert.Same(returnParam, DBParameterHelper.GetReturnParam(parameters));
            // Lookups return the same instance that was added, and null for an unknown name.
            Assert.Same(parameters[0], DBParameterHelper.GetParameterByName(parameters, "@In"));
            Assert.Null(DBParameterHelper.GetParameterByName(parameters, "@Out"));

            // The Oracle factory yields OracleParameter objects. Providers the factory does not
            // know, such as Odbc, raise ArgumentException.
            Assert.IsType<OracleParameter>(DBHelperFactories.GetFactory("System.Data.OracleClient").CreateParameterHelper().CreateReturnParameter());
            Assert.Throws<ArgumentException>(() => DBHelperFactories.GetFactory("System.Data.Odbc"));
        }

        [Fact]
        public void StringValueAttributesCarryTheirText()
        {
            // Two StringValueAttribute types live in different namespaces: the enum field is read
            // with the Enums one, and the constructor check uses the Helpers one.
            FieldInfo user = typeof(Category).GetField("User");
            Assert.Equal("Person", ((BRIMEBEX.Enums.StringValueAttribute)user.GetCustomAttribute(typeof(BRIMEBEX.Enums.StringValueAttribute))).Value);
            // A field without the attribute yields null rather than a default text.
            Assert.Null(typeof(Category).GetField("Group").GetCustomAttribute(typeof(BRIMEBEX.Enums.StringValueAttribute)));
            Assert.Equal("x", new BRIMEBEX.Helpers.StringValueAttribute("x").Value);
        }

        [Fact]
        public void RandomStringsAreLetters()
        {
            // The flag picks the case: false gives upper-case and true lower-case. The length is
            // always the exact count asked for, 50 or 8 letters.
            string upper = RandomStringGenerator.Generate(50, false);
            Assert.Matches("^[A-Z]{50}$", upper);
            Assert.Matches("^[a-z]{8}$", RandomStringGenerator.Generate(8, true));
        }
    }
}
