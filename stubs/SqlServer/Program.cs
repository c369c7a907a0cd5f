// Stand-in for SQL Server: speaks the part of TDS (SQL Server's protocol) that System.Data.SqlClient
// uses and hands every statement to PostgreSQL through Npgsql, translating only what T-SQL says
// differently: the procedure call, EXECUTE AS USER (SET ROLE) and REVERT (RESET ROLE).
// Settings: PQI_SQL_LISTEN (127.0.0.1:1433) and PQI_POSTGRES (Npgsql connection string).
namespace SqlServer
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Threading;
	using Npgsql;

	public static class Program
	{
		public static void Main()
		{
			var endPoint = IPEndPoint.Parse(Environment.GetEnvironmentVariable("PQI_SQL_LISTEN") ?? "127.0.0.1:1433");
			var postgres = Environment.GetEnvironmentVariable("PQI_POSTGRES") ?? "Host=127.0.0.1;Username=pqi;Password=pqi;Database=pqi";
			var listener = new TcpListener(endPoint);
			listener.Start();
			Console.WriteLine($"Listening on {endPoint}");
			while (true)
			{
				var client = listener.AcceptTcpClient();
				new Thread(() => new Session(client, postgres).Run()) { IsBackground = true }.Start();
			}
		}
	}

	class Session
	{
		const int PacketSize = 4096;
		const ushort ExecuteSqlProcedure = 10;
		static readonly Regex ExecuteAsUser = new Regex(@"^\s*EXECUTE\s+AS\s+USER\s*=\s*CONVERT\s*\(\s*SYSNAME\s*,\s*(@\w+)\s*\)\s*$", RegexOptions.IgnoreCase);
		static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
		static readonly Dictionary<Type, byte[]> FixedTypes = new Dictionary<Type, byte[]>
		{
			[typeof(int)] = new byte[] { 0x26, 4 },
			[typeof(long)] = new byte[] { 0x26, 8 },
			[typeof(double)] = new byte[] { 0x6D, 8 },
			[typeof(bool)] = new byte[] { 0x68, 1 },
			[typeof(DateTime)] = new byte[] { 0x6F, 8 },
			[typeof(DateOnly)] = new byte[] { 0x6F, 8 },
		};

		readonly TcpClient client;
		readonly Stream stream;
		readonly NpgsqlConnection database;

		public Session(TcpClient client, string postgres)
		{
			this.client = client;
			stream = client.GetStream();
			database = new NpgsqlConnection(postgres);
		}

		public void Run()
		{
			using (client)
			using (database)
			{
				try
				{
					while (true)
					{
						var (type, message) = Receive();
						// Packet types other than prelogin, login, SQL batch and RPC get no reply
						// in this stub, so an attention signal is not acknowledged as SQL Server
						// would acknowledge it.
						switch (type)
						{
							case 0x12:
								// PRELOGIN: version 15.0, encryption not supported.
								Send(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 2 });
								break;
							// The login packet's user name and password are never read here, so
							// every login succeeds, whereas SQL Server checks the credentials
							// before acknowledging.
							case 0x10:
								database.Open();
								Send(LoginAcknowledgement());
								break;
							case 0x01:
							case 0x03:
								Send(Respond(message, type == 0x03));
								break;
						}
					}
				}
				catch (IOException)
				{
				}
			}
		}

		(byte Type, byte[] Message) Receive()
		{
			var message = new MemoryStream();
			byte[] header = new byte[8];
			do
			{
				stream.ReadExactly(header);
				var payload = new byte[(header[2] << 8 | header[3]) - header.Length];
				stream.ReadExactly(payload);
				message.Write(payload);
			} while ((header[1] & 1) == 0);
			return (header[0], message.ToArray());
		}

		void Send(byte[] message)
		{
			for (int offset = 0, packet = 1; ; packet++)
			{
				var length = Math.Min(PacketSize - 8, message.Length - offset);
				var last = offset + length == message.Length;
				stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, (byte)packet, 0 });
				stream.Write(message, offset, length);
				offset += length;
				if (last)
				{
					return;
				}
			}
		}

		static byte[] LoginAcknowledgement()
		{
			var response = new BinaryWriter(new MemoryStream());
			Token(response, 0xAD, body =>
			{
				body.Write((byte)1);
				body.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
				WriteName(body, "PQI");
				body.Write(new byte[] { 15, 0, 0, 0 });
			});
			// ENVCHANGE: the collation that SqlClient writes with every string parameter.
			Token(response, 0xE3, body =>
			{
				body.Write(new byte[] { 7, (byte)Collation.Length });
				body.Write(Collation);
				body.Write((byte)0);
			});
			WriteDone(response, 0xFD, 0, 0);
			return ((MemoryStream)response.BaseStream).ToArray();
		}

		byte[] Respond(byte[] message, bool rpc)
		{
			var response = new BinaryWriter(new MemoryStream());
			byte done = rpc ? (byte)0xFF : (byte)0xFD;
			byte final = rpc ? (byte)0xFE : (byte)0xFD;
			try
			{
				var request = new BinaryReader(new MemoryStream(message));
				request.ReadBytes(request.ReadInt32() - 4);
				var (sql, parameters) = rpc ? ReadCall(request) : (Encoding.Unicode.GetString(request.ReadBytes(message.Length)), new List<(string, object)>());
				using (var command = new NpgsqlCommand(Translate(sql, parameters), database))
				{
					foreach (var (name, value) in parameters)
					{
						command.Parameters.AddWithValue(name, value);
					}
					using (var reader = command.ExecuteReader())
					{
						do
						{
							if (reader.FieldCount == 0)
							{
								continue;
							}
							WriteColumns(response, reader);
							long rows = 0;
							for (; reader.Read(); rows++)
							{
								WriteRow(response, reader);
							}
							WriteDone(response, done, 0x11, rows);
						} while (reader.NextResult());
						WriteDone(response, final, 0, Math.Max(reader.RecordsAffected, 0));
					}
				}
			}
			catch (Exception exception)
			{
				// Every failure is reported as error 50000, state 1, severity 16 with the
				// PostgreSQL message, whereas SQL Server sends the number, state and severity of
				// the actual error.
				Token(response, 0xAA, body =>
				{
					body.Write(50000);
					body.Write((byte)1);
					body.Write((byte)16);
					body.Write((ushort)exception.Message.Length);
					body.Write(Encoding.Unicode.GetBytes(exception.Message));
					WriteName(body, "PQI");
					WriteName(body, "");
					body.Write(0);
				});
				WriteDone(response, final, 2, 0);
			}
			return ((MemoryStream)response.BaseStream).ToArray();
		}

		static (string Sql, List<(string Name, object Value)> Parameters) ReadCall(BinaryReader request)
		{
			var nameLength = request.ReadUInt16();
			var procedureID = nameLength == 0xFFFF ? request.ReadUInt16() : (ushort)0;
			var procedure = nameLength == 0xFFFF ? null : Encoding.Unicode.GetString(request.ReadBytes(nameLength * 2));
			request.ReadUInt16();
			var parameters = new List<(string Name, object Value)>();
			while (request.BaseStream.Position < request.BaseStream.Length)
			{
				var name = Encoding.Unicode.GetString(request.ReadBytes(request.ReadByte() * 2));
				request.ReadByte();
				parameters.Add((name, ReadValue(request)));
			}
			if (procedure != null)
			{
				return ($"SELECT * FROM {procedure.Replace("[", "").Replace("]", "")}({string.Join(", ", parameters.Select(p => p.Name))})", parameters);
			}
			// Of the procedures called by ID, only sp_executesql runs in this stub; SQL Server
			// also accepts the others, such as sp_prepare, which raise an error here.
			if (procedureID != ExecuteSqlProcedure)
			{
				throw new NotSupportedException($"Procedure {procedureID} is not supported.");
			}
			return ((string)parameters[0].Value, parameters.Skip(2).ToList());
		}

		static object ReadValue(BinaryReader request)
		{
			var type = request.ReadByte();
			if (type == 0xE7)
			{
				request.ReadUInt16();
				request.ReadBytes(Collation.Length);
				var size = request.ReadUInt16();
				return size == 0xFFFF ? DBNull.Value : (object)Encoding.Unicode.GetString(request.ReadBytes(size));
			}
			if (!FixedTypes.Values.Any(info => info[0] == type))
			{
				throw new NotSupportedException($"TDS type 0x{type:X2} is not supported.");
			}
			request.ReadByte();
			var value = request.ReadBytes(request.ReadByte());
			switch (value.Length)
			{
				case 0:
					return DBNull.Value;
				case 1:
					return type == 0x68 ? (object)(value[0] != 0) : value[0];
				case 2:
					return BitConverter.ToInt16(value);
				case 4:
					return type == 0x6D ? (object)BitConverter.ToSingle(value) : BitConverter.ToInt32(value);
				default:
					return type == 0x6D ? (object)BitConverter.ToDouble(value) : BitConverter.ToInt64(value);
			}
		}

		static string Translate(string sql, List<(string Name, object Value)> parameters)
		{
			var executeAs = ExecuteAsUser.Match(sql);
			if (executeAs.Success)
			{
				var user = Convert.ToString(parameters.Single(p => p.Name == executeAs.Groups[1].Value).Value);
				return "SET ROLE \"" + user.Replace("\"", "\"\"") + "\"";
			}
			return sql.Trim().Equals("REVERT", StringComparison.OrdinalIgnoreCase) ? "RESET ROLE" : sql;
		}

		static void WriteColumns(BinaryWriter response, NpgsqlDataReader reader)
		{
			response.Write((byte)0x81);
			response.Write((ushort)reader.FieldCount);
			for (int i = 0; i < reader.FieldCount; i++)
			{
				response.Write(0);
				response.Write((ushort)1);
				if (FixedTypes.TryGetValue(reader.GetFieldType(i), out var info))
				{
					response.Write(info);
				}
				else
				{
					response.Write((byte)0xE7);
					// Every column without a fixed-size type is declared as NVARCHAR with an
					// 8000-byte maximum whatever its PostgreSQL type, where SQL Server reports
					// each column's real type.
					response.Write((ushort)8000);
					response.Write(Collation);
				}
				WriteName(response, reader.GetName(i));
			}
		}

		static void WriteRow(BinaryWriter response, NpgsqlDataReader reader)
		{
			response.Write((byte)0xD1);
			for (int i = 0; i < reader.FieldCount; i++)
			{
				var value = reader.GetValue(i);
				var isFixed = FixedTypes.TryGetValue(reader.GetFieldType(i), out var info);
				if (value is DBNull)
				{
					if (isFixed)
					{
						response.Write((byte)0);
					}
					else
					{
						response.Write((ushort)0xFFFF);
					}
					continue;
				}
				if (!isFixed)
				{
					var text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
					response.Write((ushort)text.Length);
					response.Write(text);
					continue;
				}
				response.Write(info[1]);
				switch (value)
				{
					case DateOnly day:
						WriteDate(response, day.ToDateTime(TimeOnly.MinValue));
						break;
					case DateTime date:
						WriteDate(response, date);
						break;
					case int number:
						response.Write(number);
						break;
					case long number:
						response.Write(number);
						break;
					case double number:
						response.Write(number);
						break;
					case bool flag:
						response.Write(flag);
						break;
				}
			}
		}

		static void WriteDate(BinaryWriter response, DateTime date)
		{
			response.Write((date.Date - new DateTime(1900, 1, 1)).Days);
			response.Write((uint)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
		}

		static void WriteDone(BinaryWriter response, byte token, ushort status, long rows)
		{
			response.Write(token);
			response.Write(status);
			response.Write((ushort)0);
			response.Write(rows);
		}

		static void WriteName(BinaryWriter writer, string name)
		{
			writer.Write((byte)name.Length);
			writer.Write(Encoding.Unicode.GetBytes(name));
		}

		static void Token(BinaryWriter response, byte token, Action<BinaryWriter> write)
		{
			var body = new MemoryStream();
			write(new BinaryWriter(body));
			response.Write(token);
			response.Write((ushort)body.Length);
			response.Write(body.ToArray());
		}
	}
}
