/*
 * Copies rows from one worksheet of a spreadsheet file into a SQL Server table. WriteToExcelServer
 * opens the file through an OLE DB provider and picks the worksheet by its position in the
 * provider's table list. It puts the worksheet's bracketed name into the caller's query and
 * streams the reader into SqlBulkCopy. That copy uses the destination connection string and any
 * column mappings set beforehand. Any failure is reported only as a false return value.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data;

namespace BRIMEBEX.SQLBulkCopy
{
    /// <summary>
    /// Simple wrapper class for the SqlBulkCopy Operator
    /// </summary>
    public class SQLBulkCopy
    {
        private string _destinationConnectionString = String.Empty;

        /// <summary>
        /// Keys are source column names and values are destination column names; an empty
        /// dictionary leaves SqlBulkCopy to match columns by position.
        /// </summary>
        Dictionary<string, string> _columnMappings = new Dictionary<string, string>();

        /// <summary>
        /// Connection string to the destination SQL Server
        /// </summary>
        public string DestinationConnectionString
        {
            get
            {
                return _destinationConnectionString;
            }
            set
            {
                _destinationConnectionString = value;
            }
        }

        /// <summary>
        /// A Dictionary of source column and destination column references
        /// </summary>
        public Dictionary<string, string> ColumnMappings
        {
            get
            {
                return _columnMappings;
            }
            set
            {
                _columnMappings = value;
            }
        }
        
        /// <summary>
        /// Write all contents of an Excel File to a designated SQL Server
        /// </summary>
        public bool WriteToExcelServer(string excelFile, int workSheetNumber, string excelCommandText, string destinationTableName)
        { 
            bool writeSuccess = true;
            OleDbConnection connection = null;
            try
            {
                //Open a connection String for an Excel Sheet
                connection = new OleDbConnection(@"Provider=Microsoft.Jet.OLEDB.4.0;" + "Data Source=" + excelFile + ";" + "Extended Properties=Excel 8.0;");

                //Create an Excel Command object type
                OleDbCommand command = new OleDbCommand();

                //Set the Command Object to the OleDbConnection
                command.Connection = connection;

                //Create an Adapter to help iterate through the selected results any extra options could be added here
                OleDbDataAdapter adapter = new OleDbDataAdapter(command);

                //variable to hold the column mappings
                string columnMapping = string.Empty;

                //Open the connection
                connection.Open();

                //Returns the schema table for the worksheet to be used
                System.Data.DataTable Tables = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });

                //return the worksheet contained in the collection of worksheet names
                string workSheet = "[" + Tables.Rows[workSheetNumber]["TABLE_NAME"].ToString() + "]";

                //To light up functionality to include new commands like different records counts return and joins if necessary.  Please review the design.
                excelCommandText = excelCommandText.Replace("[0]", workSheet);

                //Add new on the fly commandtext
                command.CommandText = excelCommandText;

                //Setup the excel Command in a DataReader object
                using (OleDbDataReader dataReader = command.ExecuteReader())
                {
                    //Create a new SqlBulkCopy object with the current SQLServer connection
                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(this._destinationConnectionString))
                    {
                        bulkCopy.DestinationTableName = destinationTableName;

                        //Iterate through any column mappings and apply them to the SQLBulkCopy object
                        foreach (string mapping in _columnMappings.Keys)
                        {
                            columnMapping = this._columnMappings[mapping];
                            // Each pair becomes a name-based mapping; once any mapping exists,
                            // source columns without a mapping are not copied.
                            bulkCopy.ColumnMappings.Add(mapping, columnMapping);
                        }
                        //Inject the dataReader into the Destination SQL Server table
                        bulkCopy.WriteToServer(dataReader);
                        bulkCopy.Close();
                    }
                }

                //Close the connection.
                connection.Close();
            }
            catch (Exception ex)
            {
                //Set the success boolean to fail
                writeSuccess = false;
            }
            finally
            {
                // closes the workbook after a failure too
                if (connection != null)
                    connection.Dispose();
            }
            // Returns true only when every step finished; any exception gives false, and its
            // details are not kept.
            return writeSuccess;
        }
    }
}
