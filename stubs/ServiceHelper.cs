// Stand-in for the host platform's server calls (Kingdee.BOS.ServiceHelper): SQL with parameters
// and the bill loader, run on PostgreSQL through Npgsql. The connection string is read from the
// environment variable EXCELPRINT_DB.
using Kingdee.BOS.Orm.DataEntity;
using Npgsql;
using System;

namespace Kingdee.BOS.ServiceHelper
{
    public class SqlParam
    {
        public SqlParam(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }
    }

    public static class DBServiceHelper
    {
        /// <summary>Runs a query and returns its rows, a column's NULL read as null.</summary>
        public static DynamicObjectCollection ExecuteDynamicObject(Context ctx, string sql, params SqlParam[] paramList)
        {
            using (var conn = Open())
            using (var cmd = CreateCommand(conn, sql, paramList))
            using (var reader = cmd.ExecuteReader())
            {
                var rows = new DynamicObjectCollection();
                while (reader.Read())
                {
                    var row = new DynamicObject();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    }
                    rows.Add(row);
                }
                return rows;
            }
        }

        /// <summary>Runs a statement and returns the number of rows it touched.</summary>
        public static int Execute(Context ctx, string sql, params SqlParam[] paramList)
        {
            using (var conn = Open())
            using (var cmd = CreateCommand(conn, sql, paramList))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        private static NpgsqlConnection Open()
        {
            var conn = new NpgsqlConnection(Environment.GetEnvironmentVariable("EXCELPRINT_DB"));
            conn.Open();
            return conn;
        }

        private static NpgsqlCommand CreateCommand(NpgsqlConnection conn, string sql, SqlParam[] paramList)
        {
            var cmd = new NpgsqlCommand(sql, conn);
            foreach (var p in paramList)
            {
                cmd.Parameters.AddWithValue(p.Name, p.Value ?? DBNull.Value);
            }
            return cmd;
        }
    }

    public static class BusinessDataServiceHelper
    {
        /// <summary>
        /// The bills of a form: the rows of the table named as the form id (folded to lower case,
        /// as PostgreSQL folds unquoted names) whose key column FID is one of pkValues, in their
        /// order.
        /// </summary>
        public static DynamicObjectCollection Load(Context ctx, string formId, string[] pkValues)
        {
            string table = "\"" + formId.ToLowerInvariant().Replace("\"", "\"\"") + "\"";
            string sql = "SELECT * FROM " + table + " WHERE FID::text = ANY(@pks) ORDER BY array_position(@pks, FID::text)";
            return DBServiceHelper.ExecuteDynamicObject(ctx, sql, new SqlParam("@pks", pkValues));
        }
    }
}
