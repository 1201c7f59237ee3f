/*
 * Supplies the data access the services share. Open makes a new connection, Command binds values
 * to @p0, @p1 and onward, Fill reads rows into a collection through a mapping callback, and Scalar
 * returns the first column of the first row. The helpers that open a connection also dispose it,
 * except Open, whose caller owns it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using Npgsql;

namespace MelraDex.Core.Services
{
    /// <summary>
    /// Opens a connection per call from the "MelraDex" connection string; the values of a query are
    /// passed as the parameters @p0, @p1, ... in the order given.
    /// </summary>
    public abstract class ServiceBase
    {
        /// <summary>
        /// Read once when the type initializes; without a MelraDex entry the lookup gives null, and
        /// the first use fails with a TypeInitializationException.
        /// </summary>
        static readonly string ConnectionString = ConfigurationManager.ConnectionStrings["MelraDex"].ConnectionString;

        protected static NpgsqlConnection Open()
        {
            var connection = new NpgsqlConnection(ConnectionString);
            connection.Open();
            return connection;
        }

        protected static NpgsqlCommand Command(NpgsqlConnection connection, string sql, params object[] values)
        {
            var command = new NpgsqlCommand(sql, connection);
            for (var i = 0; i < values.Length; i++)
            {
                // Enums become Int32 to match the integer columns, and null becomes DBNull, which
                // ADO.NET needs for SQL NULL.
                var value = values[i] is Enum ? Convert.ToInt32(values[i]) : values[i];
                command.Parameters.AddWithValue("p" + i, value ?? DBNull.Value);
            }
            return command;
        }

        protected static TList Fill<TList, T>(TList rows, string sql, Func<IDataRecord, T> read, params object[] values)
            where TList : ICollection<T>
        {
            using (var connection = Open())
            {
                Fill(connection, rows, sql, read, values);
            }
            return rows;
        }

        protected static TList Fill<TList, T>(NpgsqlConnection connection, TList rows, string sql, Func<IDataRecord, T> read, params object[] values)
            where TList : ICollection<T>
        {
            using (var command = Command(connection, sql, values))
            using (var reader = command.ExecuteReader())
            {
                // Rows are appended to the passed collection, so a collection that is not empty
                // keeps its items.
                while (reader.Read())
                {
                    rows.Add(read(reader));
                }
            }
            return rows;
        }

        protected static object Scalar(string sql, params object[] values)
        {
            using (var connection = Open())
            using (var command = Command(connection, sql, values))
            {
                return command.ExecuteScalar();
            }
        }
    }
}
