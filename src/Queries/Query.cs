/*
 * Wraps one SQL script file together with its ordered parameter names. The text is read once at
 * construction from the Queries folder under the application root. Both execute methods create a
 * command on the wrapper's connection. Configure fills format placeholders such as {0} with
 * formatParameters, for example a schema name, and binds values by position. One path returns a
 * single converted scalar, and the other loads every row into a DataTable.
 */
namespace PQIWS_API.Queries
{
	using System.Data.SqlClient;
	using System.IO;
	using System;
	using System.Collections.Concurrent;
	using System.Web.Hosting;
	using System.Data;

	public class Query
	{
		string SQLText { get; }
		string[] Parameters { get; }

		public Query(string path, params string[] parameters)
		{
			if (path == null)
			{
				throw new ArgumentNullException(nameof(path));
			}
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}
			// Reads the file synchronously from disk, so a missing file throws here when the query
			// is constructed.
			SQLText = File.ReadAllText(Path.Combine(HostingEnvironment.ApplicationPhysicalPath, "Queries", path));
			Parameters = parameters;
		}

		/// <summary>
		/// Wraps the schema as the only format argument, which fills {0} in the SQL text.
		/// </summary>
		public T ExecuteScalar<T>(IConnectionWrapper wrapper, string schema, params object[] parameters) => ExecuteScalar<T>(wrapper, new object[] { schema }, parameters);
		public T ExecuteScalar<T>(IConnectionWrapper wrapper, object[] formatParameters, params object[] parameters)
		{
			using (var command = wrapper.Connection.CreateCommand())
			{
				this.Configure(command, formatParameters, parameters);
				var value = command.ExecuteScalar();
				// Empty results become default(T), for example 0 for int and null for int?.
				if (value == null || value == DBNull.Value)
				{
					return default(T);
				}
				else if (value is T result)
				{
					return result;
				}else
				{
					var type = typeof(T);
					// Nullable targets convert to their underlying type. For example, a long 5
					// with T as int? is converted to int 5 and then cast to int?.
					var convertType = Nullable.GetUnderlyingType(type) ?? type;
					if (value is IConvertible)
					{
						return (T)Convert.ChangeType(value, convertType);
					}
					else
					{
						// Values that are not IConvertible are cast directly and throw
						// InvalidCastException if the types do not match.
						return (T)value;
					}

				}
			}
		}
		public DataTable RetrieveData(IConnectionWrapper wrapper, string schema, params object[] parameters) => RetrieveData(wrapper, new object[] { schema }, parameters);
		public DataTable RetrieveData(IConnectionWrapper wrapper, object[] formatParameters, params object[] parameters)
		{
			using (var command = wrapper.Connection.CreateCommand())
			{
				this.Configure(command, formatParameters, parameters);
				using (var reader = command.ExecuteReader())
				{
					var data = new DataTable();
					// Load reads the whole result set before the reader and command are disposed.
					data.Load(reader);
					return data;
				}
			}
		}

		void Configure(SqlCommand command, object[] formatParameters, params object[] values)
		{
			// Checked before the command text is set, so a wrong count fails without touching the
			// database.
			if (Parameters.Length != values.Length)
			{
				throw new ArgumentException($"Invalid number of parameters: {values.Length}. Expected: {Parameters.Length}", nameof(values));
			}
			// Literal braces in the SQL file must be doubled as {{ and }}, or string.Format throws
			// a FormatException.
			command.CommandText = string.Format(SQLText, formatParameters);
			command.Parameters.Clear();
			for (int i = 0; i < Parameters.Length; i++)
			{
				// A C# null is sent as DBNull so that it reaches SQL as NULL.
				command.Parameters.AddWithValue(Parameters[i], values[i] ?? DBNull.Value);
			}
		}
	} 


}
