using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;

namespace Oblatix.CyveTor.Shared.Database
{
    /// <summary>
    /// Runs SQL on an open connection with named parameters. An array value stands in for an IN
    /// list: "IN (@Ids)" with three ids runs as "IN (@Ids0, @Ids1, @Ids2)", and an empty array as
    /// "IN (NULL)", which matches no row.
    /// </summary>
    public static class DbConnectionExtensions
    {
        /// <summary>
        /// Lazy: the query runs when enumeration starts, and the reader stays open until it ends.
        /// </summary>
        public static IEnumerable<T> Query<T>(this DbConnection connection, string sql, Func<IDataRecord, T> map, params KeyValuePair<string, object>[] parameters)
        {
            using (var command = CreateCommand(connection, sql, parameters))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    yield return map(reader);
                }
            }
        }

        /// <summary>
        /// Gives default(T) when there is no row or the value is null.
        /// </summary>
        public static T ExecuteScalar<T>(this DbConnection connection, string sql, params KeyValuePair<string, object>[] parameters)
        {
            using (var command = CreateCommand(connection, sql, parameters))
            {
                var value = command.ExecuteScalar();
                if (value == null || value is DBNull)
                    return default(T);
                return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
            }
        }

        /// <summary>
        /// Each row as its column values, DBNull where a column is null.
        /// </summary>
        public static IEnumerable<object[]> EnumerateValues(this DbConnection connection, string sql, params KeyValuePair<string, object>[] parameters)
        {
            return connection.Query(sql, r =>
            {
                var values = new object[r.FieldCount];
                r.GetValues(values);
                return values;
            }, parameters);
        }

        private static DbCommand CreateCommand(DbConnection connection, string sql, KeyValuePair<string, object>[] parameters)
        {
            var command = connection.CreateCommand();
            foreach (var parameter in parameters)
            {
                var list = parameter.Value as IEnumerable;
                if (list == null || parameter.Value is string || parameter.Value is byte[])
                {
                    AddParameter(command, parameter.Key, parameter.Value);
                    continue;
                }
                var names = new List<string>();
                foreach (var item in list)
                {
                    var name = parameter.Key + names.Count;
                    AddParameter(command, name, item);
                    names.Add("@" + name);
                }
                sql = Regex.Replace(sql, "@" + Regex.Escape(parameter.Key) + @"\b", names.Any() ? string.Join(", ", names) : "NULL", RegexOptions.IgnoreCase);
            }
            command.CommandText = sql;
            return command;
        }

        private static void AddParameter(DbCommand command, string name, object value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = "@" + name;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }
    }
}
