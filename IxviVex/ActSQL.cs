using System;
using System.Data;
using System.Data.SqlClient;

namespace IxviVex
{
    /// <summary>
    /// Direct access to the Act! SQL Server database, used by the archiver's SQL backend.
    /// </summary>
    internal class ActSQL
    {
        private readonly string connectionString;

        public ActSQL(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public DataTable RetrieveData(string sqlSelect)
        {
            var table = new DataTable();
            using (var connection = new SqlConnection(connectionString))
            using (var adapter = new SqlDataAdapter(sqlSelect, connection))
            {
                adapter.Fill(table);
            }
            return table;
        }

        public int ExecuteCommand(string sqlCommand)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand(sqlCommand, connection))
            {
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        public static string ReadData_String(DataRow row, string column) => Read(row, column)?.ToString();

        public static int? ReadData_Int(DataRow row, string column) => Read(row, column) is object value ? Convert.ToInt32(value) : null;

        public static DateTime? ReadData_Date(DataRow row, string column) => Read(row, column) is object value ? Convert.ToDateTime(value) : null;

        public static Guid? ReadData_Guid(DataRow row, string column) => Read(row, column) is object value ? (value is Guid guid ? guid : new Guid(value.ToString())) : null;

        /// <summary>
        /// Escapes a value put between single quotes in a SQL statement.
        /// </summary>
        public static string escapeValue(string value) => value?.Replace("'", "''");

        private static object Read(DataRow row, string column)
        {
            if (!row.Table.Columns.Contains(column) || row.IsNull(column))
                return null;
            return row[column];
        }
    }
}
