using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Xml;
using BRIMEBEX.BusinessEntity;
using BRIMEBEX.DataAccessLogic;
using BRIMEBEX.Helpers;
using Xunit;

namespace BRIMEBEX.Tests
{
    /// <summary>
    /// Product is a plain class, not an entity, and it is filled column by column by ReadProduct.
    /// </summary>
    public class Product
    {
        public string Name;
        public decimal Price;
    }

    /// <summary>
    /// Stock is the concurrency entity used here and by the clone test in BusinessEntityTests.
    /// </summary>
    [Serializable]
    public class Stock : ConcurrencyBusinessEntityBase<int>
    {
    }

    /// <summary>A data access class as a caller writes one, over the SQL Server stand-in.</summary>
    public class ProductDAL : DataAccessLogicBase
    {
        /// <summary>
        /// This is read once when ProductDAL is first used. It also serves as the connection-string
        /// key of the parameter-cache test.
        /// </summary>
        public static readonly string Database = ConfigurationManager.ConnectionStrings["Security"].ConnectionString;

        public ProductDAL()
        {
            ConnectionString = Database;
        }

        /// <summary>
        /// Columns are looked up by their lowercase PostgreSQL names. The casts expect text as
        /// string and numeric as decimal.
        /// </summary>
        private static void ReadProduct(IDataReader reader, Product product)
        {
            product.Name = (string)reader["name"];
            product.Price = (decimal)reader["price"];
        }

        public int Run(string sql) { return ExecuteNonQuery(sql, CommandType.Text); }
        public void InsertDomain(string name, string path, string user, string password)
        {
            // The path, user and password are stored encrypted. The SecurityBPC test compares the
            // stored path with a fresh Encrypt of the same text, so it relies on equal input
            // giving equal output.
            ExecuteNonQuery("INSERT INTO secman.domain VALUES (@name, @path, @user, @password)", CommandType.Text,
                new SqlParameter("@name", name),
                new SqlParameter("@path", BRIMEBEX.Security.Cryptography.CryptographyHelper.Encrypt(path)),
                new SqlParameter("@user", BRIMEBEX.Security.Cryptography.CryptographyHelper.Encrypt(user)),
                new SqlParameter("@password", BRIMEBEX.Security.Cryptography.CryptographyHelper.Encrypt(password)));
        }
        /// <summary>
        /// This overload passes only values, with no names, in the same order as add_product(name,
        /// price).
        /// </summary>
        public int AddProduct(string name, decimal price) { return ExecuteNonQuery("add_product", name, price); }
        public int AddProductByParameters(string name, decimal price)
        {
            // These parameters are named with "@", unlike the function's arguments, name and
            // price. The seeding in the static constructor goes through this form.
            return ExecuteNonQuery("add_product", CommandType.StoredProcedure,
                new SqlParameter("@name", name), new SqlParameter("@price", price));
        }
        public List<string> NamesByText()
        {
            List<string> names = new List<string>();
            using (IDataReader reader = ExecuteReader("SELECT name FROM product ORDER BY name", CommandType.Text))
                while (reader.Read())
                    names.Add(reader.GetString(0));
            return names;
        }
        public List<string> NamesCostingAtLeast(decimal price)
        {
            List<string> names = new List<string>();
            // The value is passed by position to products_from(minimum). In the first test, 2
            // selects Fig (9.00) and Pear (2.50) and leaves Apple (1.25) out.
            using (IDataReader reader = ExecuteReader("products_from", price))
                while (reader.Read())
                    names.Add(FieldToString(reader["name"]));
            return names;
        }
        /// <summary>
        /// A minimum of 0 returns every product. ReadProduct turns each row into a new Product, in
        /// the function's name order.
        /// </summary>
        public List<Product> Products() { return ExecuteReader<Product>("products_from", CommandType.StoredProcedure, ReadProduct, new SqlParameter("@minimum", SqlDbType.Decimal) { Value = 0m }); }
        public Product ProductNamed(string name)
        {
            // With no matching row, the result is null, which ProductNamed("Nothing") asserts.
            return ExecuteReaderSingleResult<Product>("SELECT name, price FROM product WHERE name = @name", CommandType.Text, ReadProduct, new SqlParameter("@name", name));
        }
        public long CountByText() { return ExecuteScalar<long>("SELECT count(*) FROM product", CommandType.Text); }
        public decimal PriceOf(string name) { return ExecuteScalar<decimal>("price_of", name); }
        public DataSet ProductsDataSet() { return ExecuteDataSet("products_from", (object)0m); }
        public void FillProducts(DataSet dataSet)
        {
            // This uses the property form: CommandText and CommandType are set first, then
            // ExecuteDataSet fills a table named "Products" in the caller's DataSet.
            CommandText = "SELECT name, price FROM product ORDER BY name";
            CommandType = CommandType.Text;
            ExecuteDataSet(dataSet, "Products");
        }
        public string XmlByText()
        {
            // The query returns one text value of aggregated elements. With the seed rows that is
            // an Apple element followed by a Pear element, and after MoveToContent, ReadOuterXml
            // returns only the first.
            using (XmlReader reader = ExecuteXmlReader("SELECT xmlagg(xmlelement(name product, xmlattributes(name AS name)) ORDER BY name)::text FROM product", CommandType.Text))
            {
                reader.MoveToContent();
                return reader.ReadOuterXml();
            }
        }
        public string XmlByProcedure(decimal minimum)
        {
            // products_xml(2) yields only the Pear element, so its name attribute is "Pear".
            using (XmlReader reader = ExecuteXmlReader("products_xml", minimum))
            {
                reader.MoveToContent();
                return reader.GetAttribute("name");
            }
        }
        public int Stats(out int total)
        {
            CommandText = "product_stats";
            CommandType = CommandType.StoredProcedure;
            // Clearing first drops any parameters left from an earlier call on the same DAL before
            // this call's set is built.
            ClearAllParameters();
            AddInParameter("@minimum", SqlDbType.Decimal, 0m);
            AddOutParameter("@total", SqlDbType.Int);
            AddReturnParameter();
            // AddReturnParameter is called twice here, and the test still expects a single return
            // value of 7.
            AddReturnParameter();
            ExecuteNonQuery();
            total = GetOutputParamValue<int>("@total");
            // A name that is not among the parameters gives the type's default, 0, with no
            // exception.
            Assert.Equal(0, GetOutputParamValue<int>("@missing"));
            // product_stats is a procedure, so its INOUT return_value (set to 7) is what
            // GetReturnValue gives. total counts the products priced at 0 or more, which is the 2
            // seed rows.
            return GetReturnValue();
        }
        public string[] Discover(bool withReturnValue)
        {
            CommandText = "add_product";
            // No CommandType is set before discovery. Parameters are read from add_product into
            // Command.Parameters, and the return value is added only when asked for.
            DiscoverParameters(withReturnValue);
            List<string> names = new List<string>();
            foreach (IDataParameter parameter in Command.Parameters)
                names.Add(parameter.ParameterName + ":" + parameter.Direction);
            return names.ToArray();
        }
        public void Check(Stock stock) { CheckConcurrency(stock); }
        /// <summary>
        /// The DateTime goes in as a parameter and comes straight back as the single column. The
        /// helper test checks that the 250 ms survive.
        /// </summary>
        public DateTime DateTimeRoundTrip(DateTime value) { return ExecuteScalar<DateTime>("SELECT @at", CommandType.Text, new SqlParameter("@at", value)); }
        public string CharAndFloat()
        {
            // One row holds a char(1), a NULL real and a real. FieldToFloat turns the NULL into 0,
            // so the result is "B 0 2.5".
            using (IDataReader reader = ExecuteReader("SELECT 'B'::char(1) AS grade, NULL::real AS weight, 2.5::real AS height", CommandType.Text))
            {
                reader.Read();
                return FieldToChar(reader["grade"]) + " " + FieldToFloat(reader["weight"]) + " " + FieldToFloat(reader["height"]);
            }
        }
        public string Pascal(string text) { return PascalFormat(text); }
        public int NullScalar() { return ExecuteScalar<int>("SELECT NULL::integer", CommandType.Text); }
        public int Conversions()
        {
            // Null and DBNull become type defaults: DateTime.MinValue, and "" for strings.
            Assert.Equal(DateTime.MinValue, FieldToDateTime(DBNull.Value));
            Assert.Equal("", FieldToString(null));
            // DBNull becomes short.MinValue for a short, not 0.
            Assert.Equal(short.MinValue, FieldToShort(DBNull.Value));
            Assert.Equal(2.5f, FieldToFloat(2.5));
            // FieldToXml is expected to drop the declaration and the trailing newline and to write
            // the attribute in single quotes.
            Assert.Equal("<a x='1'/>", FieldToXml("<?xml version='1.0' encoding='UTF-8' ?><a x=\"1\"/>\n"));
            Assert.Equal('a', FieldToChar("abc"));
            Assert.Equal(' ', FieldToChar(""));
            Assert.True(IsNullableType(typeof(int?)));
            return FieldToInt(7);
        }
    }

    /// <summary>The same over Oracle, here the Oracle stand-in over the test PostgreSQL.</summary>
    public class OracleDAL : DataAccessLogicBase
    {
        public OracleDAL()
        {
            ProviderName = "System.Data.OracleClient";
            ConnectionString = ConfigurationManager.ConnectionStrings["Oracle"].ConnectionString;
        }

        public int Run(string sql) { return ExecuteNonQuery(sql, CommandType.Text); }
        public int Call(string procedure) { return ExecuteNonQuery(procedure, CommandType.StoredProcedure); }
        public void AddItem(object[] item)
        {
            // The placeholders use Oracle's ":name" form. The parameters below are added without
            // the colon and bound by name.
            CommandText = "INSERT INTO item VALUES (:name, :count, :small, :ratio, :weight, :made, :data)";
            CommandType = CommandType.Text;
            ClearAllParameters();
            // The CustomDbType of each parameter follows its column in the item table, in the same
            // order: text, integer, smallint, double, real, timestamp and bytea.
            AddInParameter("name", CustomDbType.String, item[0]);
            AddInParameter("count", CustomDbType.Int32, item[1]);
            AddInParameter("small", CustomDbType.Int16, item[2]);
            AddInParameter("ratio", CustomDbType.Double, item[3]);
            AddInParameter("weight", CustomDbType.Single, item[4]);
            AddInParameter("made", CustomDbType.DateTime, item[5]);
            AddInParameter("data", CustomDbType.Binary, item[6]);
            ExecuteNonQuery();
        }
        public object[] ReadItem(string name)
        {
            CommandText = "SELECT * FROM item WHERE name = :name";
            ClearAllParameters();
            AddInParameter("name", CustomDbType.String, name);
            using (IDataReader reader = ExecuteReader())
            {
                // The array is sized to the column count. The test compares it with the inserted
                // values, so every value has to come back as the same .NET type: short, float,
                // DateTime with milliseconds, and byte[].
                object[] item = new object[reader.FieldCount];
                reader.Read();
                reader.GetValues(item);
                return item;
            }
        }
        public DataSet Items() { return ExecuteDataSet("SELECT * FROM item ORDER BY name", CommandType.Text); }
        public double Total(int minimum)
        {
            CommandText = "item_total";
            CommandType = CommandType.StoredProcedure;
            ClearAllParameters();
            AddInParameter("minimum", CustomDbType.Int32, minimum);
            AddOutParameter("total", CustomDbType.Double);
            ExecuteNonQuery();
            // item_total has an OUT argument. With a minimum of 1, both items count: 1.5 + 2.25 =
            // 3.75.
            return GetOutputParamValue<double>("total");
        }
        public int Count(int minimum)
        {
            CommandText = "item_count";
            CommandType = CommandType.StoredProcedure;
            ClearAllParameters();
            AddInParameter("minimum", CustomDbType.Int32, minimum);
            AddReturnParameter();
            ExecuteNonQuery();
            // item_count returns an integer. With a minimum of 2, only Bolt (count 3) qualifies,
            // which gives 1.
            return GetReturnValue();
        }
        /// <summary>
        /// The same function is called with the value by position. A minimum of 1 counts both
        /// items, which gives 2.
        /// </summary>
        public int CountByPosition(int minimum) { return ExecuteScalar<int>("item_count", minimum); }
        public List<string> Names(int minimum)
        {
            CommandText = "item_names";
            CommandType = CommandType.StoredProcedure;
            ClearAllParameters();
            AddInParameter("minimum", CustomDbType.Int32, minimum);
            // The Cursor output parameter is not sent as an argument. The function's rows are what
            // the reader reads: Bolt, then Nut, in name order.
            AddOutParameter("names", CustomDbType.Cursor);
            List<string> names = new List<string>();
            using (IDataReader reader = ExecuteReader())
                while (reader.Read())
                    names.Add(FieldToString(reader["name"]));
            return names;
        }
        public string[] Discover(bool withReturnValue)
        {
            CommandText = "item_count";
            DiscoverParameters(withReturnValue);
            List<string> names = new List<string>();
            foreach (IDataParameter parameter in Command.Parameters)
                names.Add(parameter.ParameterName + ":" + parameter.Direction);
            return names.ToArray();
        }

        public IDataParameterCollection Build()
        {
            // Only the parameters are built and nothing runs. The test reads back the order,
            // OracleType, value, direction and size of each one.
            AddInParameter("id", CustomDbType.Int32, 5);
            // The test expects DateTime.MinValue to be stored as DBNull.Value.
            AddInParameter("since", CustomDbType.DateTime, DateTime.MinValue);
            // The overload with a DataRowVersion is expected to set SourceColumn to "name".
            AddInParameter("name", CustomDbType.String, "name", DataRowVersion.Current);
            AddOutParameter("total", CustomDbType.Double, 8);
            AddOutParameter("rows", CustomDbType.Cursor);
            AddReturnParameter();
            return Command.Parameters;
        }
    }

    /// <summary>The domains row, deployed as a caller deploys it: encrypted by CryptographyHelper.</summary>
    internal static class Deployment
    {
        /// <summary>
        /// Being static, this flag makes the delete-and-insert run once per application domain,
        /// even though several test classes call EnsureDomains.
        /// </summary>
        private static bool _deployed;

        public static void EnsureDomains()
        {
            if (_deployed)
                return;
            using (ProductDAL dal = new ProductDAL())
            {
                // Deleting first leaves exactly one row, TEST, with encrypted path and
                // credentials.
                dal.Run("DELETE FROM secman.domain");
                dal.InsertDomain("TEST", "LDAP://127.0.0.1", "admin", "admin-password");
            }
            _deployed = true;
        }
    }

    public class DataAccessTests
    {
        /// <summary>
        /// This runs once, before the first test of the class uses it, so every test starts from
        /// the two seed products.
        /// </summary>
        static DataAccessTests()
        {
            Deployment.EnsureDomains();
            using (ProductDAL dal = new ProductDAL())
            {
                // The table is dropped and recreated, while the functions use CREATE OR REPLACE,
                // so rerunning against the same database works.
                dal.Run("DROP TABLE IF EXISTS product CASCADE");
                dal.Run("CREATE TABLE product (name text PRIMARY KEY, price numeric(10,2) NOT NULL)");
                dal.Run("CREATE OR REPLACE FUNCTION add_product(name text, price numeric) RETURNS void LANGUAGE sql AS $$ INSERT INTO product VALUES ($1, $2) $$");
                dal.Run("CREATE OR REPLACE FUNCTION products_from(minimum numeric) RETURNS TABLE (name text, price numeric) LANGUAGE sql AS $$ SELECT p.name, p.price FROM product p WHERE p.price >= $1 ORDER BY p.name $$");
                dal.Run("CREATE OR REPLACE FUNCTION price_of(name text) RETURNS numeric LANGUAGE sql AS $$ SELECT p.price FROM product p WHERE p.name = $1 $$");
                dal.Run("CREATE OR REPLACE FUNCTION products_xml(minimum numeric) RETURNS text LANGUAGE sql AS $$ SELECT xmlagg(xmlelement(name product, xmlattributes(p.name AS name)) ORDER BY p.name)::text FROM product p WHERE p.price >= $1 $$");
                // total and return_value are INOUT because a procedure returns values only through
                // its arguments.
                dal.Run("CREATE OR REPLACE PROCEDURE product_stats(minimum numeric, INOUT total integer, INOUT return_value integer) LANGUAGE plpgsql AS $$ BEGIN SELECT count(*) INTO total FROM product WHERE price >= minimum; return_value := 7; END $$");
                // The seed rows go in through the named-parameter procedure call.
                dal.AddProductByParameters("Apple", 1.25m);
                dal.AddProductByParameters("Pear", 2.50m);
            }
        }

        [Fact]
        public void NonQueryAndReaderByTextAndProcedure()
        {
            using (ProductDAL dal = new ProductDAL())
            {
                // Fig is inserted and deleted in the same test, so the product count stays at two
                // for the other tests.
                Assert.Equal(1, dal.Run("INSERT INTO product VALUES ('Fig', 9.00)"));
                Assert.Equal(new[] { "Apple", "Fig", "Pear" }, dal.NamesByText());
                Assert.Equal(new[] { "Fig", "Pear" }, dal.NamesCostingAtLeast(2m));
                Assert.Equal(1, dal.Run("DELETE FROM product WHERE name = 'Fig'"));
                dal.AddProduct("Kiwi", 3.10m);
                // Kiwi is added through the positional call and read back as numeric 3.10 before
                // it is deleted.
                Assert.Equal(3.10m, dal.PriceOf("Kiwi"));
                Assert.Equal(1, dal.Run("DELETE FROM product WHERE name = 'Kiwi'"));
            }
        }

        [Fact]
        public void ORMReadersFillEntities()
        {
            using (ProductDAL dal = new ProductDAL())
            {
                List<Product> products = dal.Products();
                Assert.Equal(new[] { "Apple", "Pear" }, products.ConvertAll(p => p.Name));
                Assert.Equal(2.50m, products[1].Price);
                Assert.Equal(1.25m, dal.ProductNamed("Apple").Price);
                Assert.Null(dal.ProductNamed("Nothing"));
            }
        }

        [Fact]
        public void ScalarDataSetAndXml()
        {
            using (ProductDAL dal = new ProductDAL())
            {
                // count(*) is bigint in PostgreSQL, hence the long value 2L.
                Assert.Equal(2L, dal.CountByText());

                DataSet products = dal.ProductsDataSet();
                Assert.Equal(2, products.Tables[0].Rows.Count);
                // products_from sorts by name, so row 1 is Pear.
                Assert.Equal("Pear", products.Tables[0].Rows[1]["name"]);

                DataSet filled = new DataSet();
                dal.FillProducts(filled);
                // price is numeric(10,2), so the filled cell holds the decimal 1.25.
                Assert.Equal(1.25m, filled.Tables["Products"].Rows[0]["price"]);

                Assert.Equal("<product name=\"Apple\" />", dal.XmlByText());
                // Only Pear costs 2 or more.
                Assert.Equal("Pear", dal.XmlByProcedure(2m));
            }
        }

        [Fact]
        public void OutputParametersAndReturnValue()
        {
            using (ProductDAL dal = new ProductDAL())
            {
                int total;
                // The 7 is the return_value set by product_stats, and total is the 2 seed
                // products.
                Assert.Equal(7, dal.Stats(out total));
                Assert.Equal(2, total);
            }
        }

        [Fact]
        public void ParametersAreDiscoveredAndCached()
        {
            using (ProductDAL dal = new ProductDAL())
            {
                Assert.Equal(new[] { "@name:Input", "@price:Input" }, dal.Discover(false));
                Assert.Equal(new[] { "@RETURN_VALUE:ReturnValue", "@name:Input", "@price:Input" }, dal.Discover(true));
            }
            IDBHelperParameterCache cache = DBHelperFactories.GetFactory("System.Data.SqlClient").CreateParameterCacheHelper();
            // The cache is keyed by the connection string and the procedure name.
            IDataParameter[] first = cache.GetSpParameterSet(ProductDAL.Database, "add_product");
            IDataParameter[] second = cache.GetSpParameterSet(ProductDAL.Database, "add_product");
            // Each call hands out separate parameter objects with the same names, so a caller can
            // change them without altering the cache.
            Assert.NotSame(first[0], second[0]);
            Assert.Equal(first[0].ParameterName, second[0].ParameterName);
        }

        [Fact]
        public void ConcurrencyCheckStampsAndRefusesStaleRows()
        {
            using (ProductDAL dal = new ProductDAL())
            {
                // The entity needs an ID, a table name and a primary-key name. The ID is drawn at
                // random from 1 to int.MaxValue - 1.
                Stock stock = new Stock { ID = new Random().Next(1, int.MaxValue), TableName = "Stock", PrimaryKeyName = "StockID" };
                stock.LastUpdate = DateTime.Now;
                // saved again and again, unchanged, with text commands between on the same DAL
                for (int i = 0; i < 10; i++)
                {
                    dal.Run("SELECT 1");
                    // The loop asserts nothing itself: each check must pass, which it can only do
                    // if the check restamps LastUpdate after each save. The text command between
                    // checks shares the same DAL.
                    dal.Check(stock);
                }
                DateTime stamped = stock.LastUpdate;
                Assert.True(stamped > DateTime.Now.AddMinutes(-1));

                // A copy whose LastUpdate is 10 ms older than the stamp is refused with
                // ConcurrencyException.
                Stock stale = new Stock { ID = stock.ID, TableName = "Stock", PrimaryKeyName = "StockID", LastUpdate = stamped.AddMilliseconds(-10) };
                ConcurrencyException e = Assert.Throws<ConcurrencyException>(() => dal.Check(stale));
                Assert.Equal(ErrorMessages.ConcurrencyConflict, e.Message);

                // An ID left at 0 gives ArgumentOutOfRangeException. A missing table name or
                // primary-key name gives ArgumentNullException.
                Assert.Throws<ArgumentOutOfRangeException>(() => dal.Check(new Stock { TableName = "Stock", PrimaryKeyName = "StockID" }));
                Assert.Throws<ArgumentNullException>(() => dal.Check(new Stock { LastUpdate = DateTime.Now, PrimaryKeyName = "StockID" }));
                Assert.Throws<ArgumentNullException>(() => dal.Check(new Stock { LastUpdate = DateTime.Now, TableName = "Stock" }));
            }
        }

        [Fact]
        public void OracleParametersAreBuilt()
        {
            using (OracleDAL dal = new OracleDAL())
            {
                IDataParameterCollection parameters = dal.Build();
                System.Data.OracleClient.OracleParameter[] built = new System.Data.OracleClient.OracleParameter[parameters.Count];
                parameters.CopyTo(built, 0);
                // The parameters keep the order they were added in. The return parameter is named
                // "ReturnParam".
                Assert.Equal(new[] { "id", "since", "name", "total", "rows", "ReturnParam" }, Array.ConvertAll(built, p => p.ParameterName));
                Assert.Equal(System.Data.OracleClient.OracleType.Int32, built[0].OracleType);
                Assert.Equal(5, built[0].Value);
                // The DateTime.MinValue passed for "since" became DBNull.Value.
                Assert.Equal(DBNull.Value, built[1].Value);
                Assert.Equal("name", built[2].SourceColumn);
                Assert.Equal(ParameterDirection.Output, built[3].Direction);
                Assert.Equal(8, built[3].Size);
                Assert.Equal(System.Data.OracleClient.OracleType.Cursor, built[4].OracleType);
                Assert.Equal(ParameterDirection.ReturnValue, built[5].Direction);
            }
        }

        [Fact]
        public void OracleCommandsRunOverTheStandIn()
        {
            using (OracleDAL dal = new OracleDAL())
            {
                dal.Run("DROP TABLE IF EXISTS item CASCADE");
                // The item table and its three functions are created here, in the Oracle test
                // database, and not in the static constructor.
                dal.Run("CREATE TABLE item (name varchar(20) PRIMARY KEY, count integer, small smallint, ratio double precision, weight real, made timestamp, data bytea)");
                dal.Run("CREATE FUNCTION item_total(minimum integer, OUT total double precision) LANGUAGE sql AS $$ SELECT sum(ratio) FROM item WHERE count >= minimum $$");
                dal.Run("CREATE FUNCTION item_count(minimum integer) RETURNS integer LANGUAGE sql AS $$ SELECT count(*)::integer FROM item WHERE count >= minimum $$");
                dal.Run("CREATE FUNCTION item_names(minimum integer) RETURNS TABLE (name varchar) LANGUAGE sql AS $$ SELECT i.name FROM item i WHERE i.count >= minimum ORDER BY i.name $$");
                // The DateTime carries 600 ms, and the bytes include 0 and 255, so the round trip
                // has to keep both.
                object[] bolt = { "Bolt", 3, (short)7, 1.5, 0.25f, new DateTime(2020, 1, 2, 3, 4, 5, 600), new byte[] { 1, 2, 0, 255 } };
                dal.AddItem(bolt);
                dal.AddItem(new object[] { "Nut", 1, (short)-2, 2.25, 1.5f, DateTime.Today, new byte[0] });

                // Assert.Equal compares the arrays element by element, including the contents of
                // the byte array.
                Assert.Equal(bolt, dal.ReadItem("Bolt"));
                Assert.Equal(bolt, dal.Items().Tables[0].Rows[0].ItemArray);
                // The total is 1.5 + 2.25 for the two items whose count is at least 1.
                Assert.Equal(3.75, dal.Total(1));
                // Only Bolt has a count of at least 2.
                Assert.Equal(1, dal.Count(2));
                Assert.Equal(2, dal.CountByPosition(1));
                Assert.Equal(new[] { "Bolt", "Nut" }, dal.Names(0));
                // the parameter cache drops the function's return value unless it is asked for
                Assert.Equal(new[] { "minimum:Input" }, dal.Discover(false));
                Assert.Equal(new[] { "RETURN_VALUE:ReturnValue", "minimum:Input" }, dal.Discover(true));
                // A missing function fails as a DbException from the database.
                Assert.ThrowsAny<System.Data.Common.DbException>(() => dal.Call("no_such_procedure"));
            }
        }

        [Fact]
        public void ErrorsAndHelpers()
        {
            using (ProductDAL dal = new ProductDAL())
            {
                Assert.Throws<SqlException>(() => dal.Run("SELECT * FROM no_such_table"));
                // Pascal lowercases each word, capitalises its first letter and joins the words
                // with single spaces, so the double space becomes one.
                Assert.Equal("Hello World", dal.Pascal("hELLO  wORLD"));
                Assert.Equal(0, dal.NullScalar());
                Assert.Equal("", dal.Pascal(""));
                // Conversions makes its own assertions and returns FieldToInt(7).
                Assert.Equal(7, dal.Conversions());
                // CharAndFloat's NULL real comes back as 0.
                Assert.Equal("B 0 2.5", dal.CharAndFloat());
                // a date-time keeps its fraction of a second through a write and a read
                Assert.Equal(new DateTime(2020, 1, 2, 6, 0, 0, 250), dal.DateTimeRoundTrip(new DateTime(2020, 1, 2, 6, 0, 0, 250)));
            }
            // With an empty connection string, running a command throws MissingMemberException.
            using (ProductDAL unset = new ProductDAL { ConnectionString = "" })
                Assert.Throws<MissingMemberException>(() => unset.Run("SELECT 1"));
        }

        [Fact]
        public void SecurityBPCReadsTheDomainsOfTheActiveDirectorySection()
        {
            // SecurityBPC is reached by reflection because the test uses its non-public
            // constructor and its non-public GetAllDomains.
            Type bpcType = typeof(DataAccessLogicBase).Assembly.GetType("BRIMEBEX.Security.BusinessProcessControllers.SecurityBPC");
            // Passing true lets Activator use a non-public parameterless constructor.
            object bpc = Activator.CreateInstance(bpcType, true);
            System.Collections.IDictionary domains = (System.Collections.IDictionary)bpcType
                .GetMethod("GetAllDomains", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(bpc, null);
            // TEST is the row that Deployment.EnsureDomains wrote from this class's static
            // constructor.
            Assert.True(domains.Contains("TEST"));
            Assert.Equal(BRIMEBEX.Security.Cryptography.CryptographyHelper.Encrypt("LDAP://127.0.0.1"),
                ((BRIMEBEX.Security.BusinessEntities.IADLookup)domains["TEST"]).EncryptedLDAPPath);
        }
    }
}
