using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using MySql.Data.MySqlClient;

namespace MELSAVEL.Util
{
    public class Data
    {
        private static string connectionString = ConfigurationManager.ConnectionStrings["MELSAVEL"].ConnectionString;

        /// <summary>Gets the first row of a query as a model.</summary>
        /// <param name="command">The command to run.</param>
        /// <returns>The model, or a new model when there is no row.</returns>
        public static T GetModel<T>(MySqlCommand command) where T : new()
        {
            List<T> rows = GetModels<T>(command);
            return rows.Count > 0 ? rows[0] : (T)create(typeof(T));
        }

        /// <summary>Fills one model from a command of several SELECTs.</summary>
        /// <param name="command">The command to run.</param>
        /// <param name="names">For each result set, the property it fills; "" for the model itself.</param>
        /// <returns>The model.</returns>
        public static T GetModel<T>(MySqlCommand command, string[] names) where T : new()
        {
            T model = (T)create(typeof(T));

            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                command.Connection = connection;
                connection.Open();

                using (MySqlDataReader reader = command.ExecuteReader())
                {
                    foreach (string name in names)
                    {
                        PropertyInfo property = name == "" ? null : typeof(T).GetProperty(name);
                        Type type = property == null ? typeof(T) : property.PropertyType;
                        bool list = typeof(IList).IsAssignableFrom(type);
                        IList rows = read(reader, list ? type.GetGenericArguments()[0] : type, property == null ? (object)model : null);

                        if (property != null) property.SetValue(model, list ? rows : rows.Count > 0 ? rows[0] : create(type));
                        reader.NextResult();
                    }
                }
            }
            return model;
        }

        /// <summary>Gets the rows of a query as models.</summary>
        /// <param name="command">The command to run.</param>
        /// <returns>A list of models.</returns>
        public static List<T> GetModels<T>(MySqlCommand command) where T : new()
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                command.Connection = connection;
                connection.Open();

                using (MySqlDataReader reader = command.ExecuteReader())
                    return (List<T>)read(reader, typeof(T), null);
            }
        }

        /// <summary>Gets the first column of the first row as a number.</summary>
        /// <param name="command">The command to run.</param>
        /// <returns>The number, or 0 when there is none.</returns>
        public static int GetInt(MySqlCommand command)
        {
            object value = getScalar(command);
            return value == null || value == DBNull.Value ? 0 : Convert.ToInt32(value);
        }

        /// <summary>Gets the first column of the first row as a string.</summary>
        /// <param name="command">The command to run.</param>
        /// <returns>The string, or null when there is none.</returns>
        public static string GetString(MySqlCommand command)
        {
            object value = getScalar(command);
            return value == null || value == DBNull.Value ? null : Convert.ToString(value);
        }

        /// <summary>Runs a command.</summary>
        /// <param name="command">The command to run.</param>
        /// <returns>Whether or not the command ran.</returns>
        public static bool ExecuteCommand(MySqlCommand command)
        {
            try
            {
                using (MySqlConnection connection = new MySqlConnection(connectionString))
                {
                    command.Connection = connection;
                    connection.Open();
                    command.ExecuteNonQuery();
                    return true;
                }
            }
            catch (MySqlException)
            {
                return false;
            }
        }

        /// <summary>Runs a command in a transaction, all or nothing.</summary>
        /// <param name="command">The command to run.</param>
        /// <returns>Whether or not the command ran.</returns>
        public static bool ExecuteTransaction(MySqlCommand command)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                connection.Open();
                MySqlTransaction transaction = connection.BeginTransaction();
                command.Connection = connection;
                command.Transaction = transaction;
                try
                {
                    command.ExecuteNonQuery();
                    transaction.Commit();
                    return true;
                }
                catch (MySqlException)
                {
                    transaction.Rollback();
                    return false;
                }
            }
        }

        private static object getScalar(MySqlCommand command)
        {
            try
            {
                using (MySqlConnection connection = new MySqlConnection(connectionString))
                {
                    command.Connection = connection;
                    connection.Open();
                    return command.ExecuteScalar();
                }
            }
            catch (MySqlException)
            {
                return null;
            }
        }

        /// <summary>Reads the rows of the current result set; the first row fills <paramref name="first"/> when given.</summary>
        private static IList read(MySqlDataReader reader, Type type, object first)
        {
            IList rows = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));

            while (reader.Read())
            {
                object model = rows.Count == 0 && first != null ? first : create(type);
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    PropertyInfo property = type.GetProperty(reader.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (property == null || !property.CanWrite || reader.IsDBNull(i)) continue;

                    Type target = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    object value = reader.GetValue(i);
                    property.SetValue(model, target.IsInstanceOfType(value) ? value : Convert.ChangeType(value, target));
                }
                rows.Add(model);
            }
            return rows;
        }

        /// <summary>Creates a model whose lists are empty rather than null.</summary>
        private static object create(Type type)
        {
            object model = Activator.CreateInstance(type);
            foreach (PropertyInfo property in type.GetProperties().Where(p => p.CanWrite && typeof(IList).IsAssignableFrom(p.PropertyType) && p.PropertyType.IsGenericType))
                property.SetValue(model, Activator.CreateInstance(property.PropertyType));
            return model;
        }
    }
}
