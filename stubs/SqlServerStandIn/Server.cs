// Stand-in for SQL Server (which these machines cannot run): listens on 127.0.0.1, speaks enough
// TDS for Microsoft.Data.SqlClient, and hands the SQL to SQLite. Its tables and stored procedures
// are the plain SQL files in sql/ (procedures in sql/procedures, one file each, parameters listed
// in "-- @name TYPE" lines at the top). Like the dynamic SQL of the real procedures, a procedure
// body may splice a parameter's text in where it says /*@name*/ (or /*AND @name*/: "AND (text)",
// nothing when the text is empty).
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class Server : IDisposable
    {
        private readonly TcpListener listener;
        private readonly SqliteConnection database;
        private readonly Dictionary<string, Procedure> procedures = new(StringComparer.OrdinalIgnoreCase);
        private readonly string login;
        private readonly string password;
        private readonly object gate = new();

        /// <summary>Writes each statement and error to the console (setting --Trace true).</summary>
        public bool Trace { get; set; }

        private record Procedure(string Name, List<(string Name, string Type)> Parameters, string Body);

        private enum Kind { NVarChar, Int, SmallInt, Decimal, DateTime }

        private record Column(string Name, Kind Kind);

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public Server(int port, string sqlFolder, string login, string password, string databaseFile = null)
        {
            this.login = login;
            this.password = password;
            // Without a Database setting, the tables and rows live in memory, are rebuilt from the
            // sql files at each start and are lost at exit, unlike SQL Server.
            database = new SqliteConnection("Data Source=" + (databaseFile ?? ":memory:"));
            database.Open();
            foreach (var file in Directory.GetFiles(sqlFolder, "*.sql").OrderBy(f => f, StringComparer.Ordinal))
            {
                using var command = new SqliteCommand(File.ReadAllText(file), database);
                command.ExecuteNonQuery();
            }
            foreach (var file in Directory.GetFiles(Path.Combine(sqlFolder, "procedures"), "*.sql"))
            {
                var text = File.ReadAllText(file);
                var parameters = Regex.Matches(text, @"^--\s*(@\w+)\s+(\w+)", RegexOptions.Multiline)
                    .Select(m => (m.Groups[1].Value, m.Groups[2].Value.ToUpperInvariant())).ToList();
                var name = Path.GetFileNameWithoutExtension(file);
                procedures[name] = new Procedure(name, parameters, text);
            }

            // Listens on the loopback address only, so only local clients can connect, unlike SQL
            // Server.
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(AcceptLoop);
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                try
                {
                    while (TdsPackets.ReadMessage(stream) is { } message)
                    {
                        var response = message.Type switch
                        {
                            TdsPackets.PreLogin => PreLoginResponse(),
                            TdsPackets.Login7 => LoginResponse(message.Data),
                            TdsPackets.SqlBatch => Batch(message.Data),
                            TdsPackets.Rpc => Rpc(message.Data),
                            TdsPackets.Attention => Attention(),
                            _ => null,
                        };
                        // Any other message type, such as the transaction requests SqlClient sends
                        // for BeginTransaction, closes the connection without a reply, whereas SQL
                        // Server answers it.
                        if (response == null)
                        {
                            return;
                        }
                        TdsPackets.WriteMessage(stream, TdsPackets.TabularResult, response);
                    }
                }
                catch (IOException)
                {
                }
                catch (Exception e) when (Trace)
                {
                    Console.WriteLine("connection ended: " + e);
                }
            }
        }

        private static byte[] PreLoginResponse()
        {
            // VERSION, ENCRYPTION (not supported: the whole session stays in clear), INSTOPT, MARS.
            var options = new (byte Token, byte[] Data)[]
            {
                (0x00, new byte[] { 16, 0, 0, 1, 0, 0 }),
                (0x01, new byte[] { 0x02 }),
                (0x02, new byte[] { 0x00 }),
                (0x04, new byte[] { 0x00 }),
            };
            var result = new List<byte>();
            var offset = options.Length * 5 + 1;
            foreach (var option in options)
            {
                result.Add(option.Token);
                result.Add((byte)(offset >> 8));
                result.Add((byte)offset);
                result.Add(0);
                result.Add((byte)option.Data.Length);
                offset += option.Data.Length;
            }
            result.Add(0xFF);
            foreach (var option in options)
            {
                result.AddRange(option.Data);
            }
            return result.ToArray();
        }

        private byte[] LoginResponse(byte[] data)
        {
            var r = new TdsReader(data);
            string Field(int at)
            {
                r.Position = at;
                var offset = r.UShort();
                var length = r.UShort();
                r.Position = offset;
                return r.Unicode(length);
            }

            var user = Field(40);
            r.Position = 44;
            var passwordOffset = r.UShort();
            var passwordLength = r.UShort();
            var passwordBytes = data.AsSpan(passwordOffset, passwordLength * 2).ToArray()
                .Select(b => (byte)((((b ^ 0xA5) & 0x0F) << 4) | ((b ^ 0xA5) >> 4))).ToArray();
            var givenPassword = Encoding.Unicode.GetString(passwordBytes);
            // The database name is checked against nothing, so any name logs in; SQL Server
            // refuses a database that does not exist.
            var databaseName = Field(68);

            var w = new TdsWriter();
            if (user != login || givenPassword != password)
            {
                w.Error(18456, 14, $"Login failed for user '{user}'.", null);
                w.Done(0xFD, 0x02, 0);
                return w.ToArray();
            }

            w.Token(0xE3, t => { t.Byte(1); t.BVarChar(databaseName); t.BVarChar("master"); });
            w.Token(0xE3, t => { t.Byte(7); t.Byte(5); t.Bytes(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }); t.Byte(0); });
            w.Token(0xE3, t => { t.Byte(4); t.BVarChar("4096"); t.BVarChar("4096"); });
            w.Token(0xAD, t =>
            {
                t.Byte(1);
                t.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                t.BVarChar("SqlServerStandIn");
                t.Bytes(new byte[] { 16, 0, 0, 1 });
            });
            w.Done(0xFD, 0, 0);
            return w.ToArray();
        }

        /// <summary>
        /// Stops nothing, because each request is answered in full before the next is read, while
        /// SQL Server cancels the running batch.
        /// </summary>
        private static byte[] Attention()
        {
            var w = new TdsWriter();
            w.Done(0xFD, 0x20, 0);
            return w.ToArray();
        }

        private byte[] Batch(byte[] data)
        {
            var r = new TdsReader(data);
            r.SkipAllHeaders();
            var sql = Encoding.Unicode.GetString(data, r.Position, data.Length - r.Position);
            var w = new TdsWriter();
            Execute(w, sql, new Dictionary<string, object>(), null, inProcedure: false);
            return w.ToArray();
        }

        private byte[] Rpc(byte[] data)
        {
            var r = new TdsReader(data);
            r.SkipAllHeaders();
            var nameLength = r.UShort();
            // Calls sent by number, which is how SqlClient sends parameterized text commands
            // through sp_executesql, get a '#' name that no procedure file has and fail as not
            // found; SQL Server runs them.
            var name = nameLength == 0xFFFF ? "#" + r.UShort() : r.Unicode(nameLength);
            r.UShort();
            var arguments = new List<(string Name, object Value)>();
            while (!r.End && r.Byte() is var length and not 0x80 and not 0xFF)
            {
                var parameterName = r.Unicode(length);
                r.Byte();
                arguments.Add((parameterName, r.Value()));
            }

            var w = new TdsWriter();
            name = name.Split('.').Last().Trim('[', ']');
            if (name.StartsWith("sp_procedure_params", StringComparison.OrdinalIgnoreCase))
            {
                DescribeParameters(w, (string)arguments.First(a => a.Name == "@procedure_name").Value);
            }
            else if (procedures.TryGetValue(name, out var procedure))
            {
                // An omitted parameter becomes null and an argument the file does not list is
                // dropped, whereas SQL Server rejects an unknown argument and a missing one that
                // has no default.
                var values = procedure.Parameters.ToDictionary(p => p.Name,
                    p => arguments.FirstOrDefault(a => string.Equals(a.Name, p.Name, StringComparison.OrdinalIgnoreCase)).Value, StringComparer.OrdinalIgnoreCase);
                var body = Regex.Replace(procedure.Body, @"/\*(AND )?(@\w+)\*/", m =>
                {
                    var text = values.TryGetValue(m.Groups[2].Value, out var value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : "";
                    return m.Groups[1].Success ? (string.IsNullOrWhiteSpace(text) ? "" : " AND (" + text + ")") : text;
                });
                Execute(w, body, values, procedure.Name, inProcedure: true);
            }
            else
            {
                w.Error(2812, 16, $"Could not find stored procedure '{name}'.", null);
                w.Done(0xFE, 0x02, 0);
                return w.ToArray();
            }
            w.Byte(0x79);
            w.Int(0);
            w.Done(0xFE, 0, 0);
            return w.ToArray();
        }

        /// <summary>
        /// The answer to SqlCommandBuilder.DeriveParameters: one row per parameter of the procedure.
        /// </summary>
        private void DescribeParameters(TdsWriter w, string procedureName)
        {
            var columns = new List<Column>
            {
                new("PARAMETER_NAME", Kind.NVarChar), new("PARAMETER_TYPE", Kind.SmallInt), new("DATA_TYPE", Kind.SmallInt),
                new("MANAGED_DATA_TYPE", Kind.SmallInt), new("CHARACTER_MAXIMUM_LENGTH", Kind.Int), new("NUMERIC_PRECISION", Kind.SmallInt),
                new("NUMERIC_SCALE", Kind.SmallInt), new("TYPE_CATALOG_NAME", Kind.NVarChar), new("TYPE_SCHEMA_NAME", Kind.NVarChar),
                new("TYPE_NAME", Kind.NVarChar), new("XML_CATALOGNAME", Kind.NVarChar), new("XML_SCHEMANAME", Kind.NVarChar),
                new("XML_SCHEMACOLLECTIONNAME", Kind.NVarChar), new("SS_DATETIME_PRECISION", Kind.SmallInt),
            };
            var rows = new List<object[]>();
            if (procedures.TryGetValue(procedureName.Split('.').Last().Trim('[', ']'), out var procedure))
            {
                rows.Add(new object[] { "@RETURN_VALUE", 4L, 3L, 8L, null, 10L, 0L, null, null, "int", null, null, null, null });
                foreach (var (name, type) in procedure.Parameters)
                {
                    // Only INT parameters are described as int and all others as nvarchar, whereas
                    // SQL Server describes each parameter's declared type.
                    var (managed, typeName, length, precision, scale) = type == "INT"
                        ? (8L, "int", (object)null, 10L, 0L)
                        : (12L, "nvarchar", (object)-1L, 0L, 0L);
                    rows.Add(new object[] { name, 1L, 0L, managed, length, precision, scale, null, null, typeName, null, null, null, 0L });
                }
            }
            WriteResult(w, columns, rows);
            w.Done(0xFF, 0x11, rows.Count);
        }

        private void Execute(TdsWriter w, string sql, Dictionary<string, object> parameters, string procedure, bool inProcedure)
        {
            // Every client shares one SQLite connection and runs one statement at a time, so a
            // transaction begun in one batch takes in all clients' statements; SQL Server keeps
            // sessions apart.
            lock (gate)
            {
                if (Trace)
                {
                    Console.WriteLine($"[{procedure ?? "batch"}] {sql}");
                }
                try
                {
                    // T-SQL's ISNULL(value, replacement) is SQLite's IFNULL.
                    using var command = new SqliteCommand(Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL("), database);
                    foreach (var (name, value) in parameters)
                    {
                        command.Parameters.AddWithValue(name, value ?? DBNull.Value);
                    }
                    using var reader = command.ExecuteReader();
                    do
                    {
                        if (reader.FieldCount == 0)
                        {
                            continue;
                        }
                        var rows = new List<object[]>();
                        while (reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                        }
                        var columns = Enumerable.Range(0, reader.FieldCount).Select(i => new Column(reader.GetName(i), KindOf(reader, i, rows))).ToList();
                        WriteResult(w, columns, rows);
                        w.Done(inProcedure ? (byte)0xFF : (byte)0xFD, 0x11, rows.Count);
                    }
                    while (reader.NextResult());
                    if (!inProcedure)
                    {
                        w.Done(0xFD, 0x10, Math.Max(0, reader.RecordsAffected));
                    }
                }
                catch (Exception e) when (e is SqliteException || e is InvalidOperationException || e is FormatException || e is InvalidCastException || e is OverflowException)
                {
                    if (Trace)
                    {
                        Console.WriteLine($"[{procedure ?? "batch"}] error: {e.Message}");
                    }
                    // Every failure gets the same error number and severity with SQLite's message,
                    // not SQL Server's own numbers and texts.
                    w.Error(50000, 16, e.Message, procedure);
                    w.Done(inProcedure ? (byte)0xFF : (byte)0xFD, 0x02, 0);
                }
            }
        }

        /// <summary>
        /// Guesses the type from SQLite's declared type text, then from the first non-null value,
        /// so an untyped column of longs becomes Int and an all-null one NVarChar; SQL Server takes
        /// its types from the schema.
        /// </summary>
        private static Kind KindOf(SqliteDataReader reader, int ordinal, List<object[]> rows)
        {
            string declared;
            try
            {
                declared = reader.GetDataTypeName(ordinal).ToUpperInvariant();
            }
            catch (Exception)
            {
                declared = "";
            }
            var sample = rows.Select(r => r[ordinal]).FirstOrDefault(v => v != null);
            if (declared.Contains("DATE") || declared.Contains("TIME")) return Kind.DateTime;
            if (declared.Contains("DEC") || declared.Contains("NUM") || declared.Contains("MONEY") || sample is double) return Kind.Decimal;
            if (declared.Contains("INT") || sample is long) return Kind.Int;
            return Kind.NVarChar;
        }

        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private static void WriteResult(TdsWriter w, List<Column> columns, List<object[]> rows)
        {
            w.Byte(0x81);
            w.UShort((ushort)columns.Count);
            foreach (var column in columns)
            {
                w.Int(0);
                w.UShort(0x0001);
                switch (column.Kind)
                {
                    case Kind.Int: w.Byte(0x26); w.Byte(4); break;
                    case Kind.SmallInt: w.Byte(0x26); w.Byte(2); break;
                    case Kind.Decimal: w.Byte(0x6A); w.Byte(9); w.Byte(19); w.Byte(2); break;
                    case Kind.DateTime: w.Byte(0x6F); w.Byte(8); break;
                    default: w.Byte(0xE7); w.UShort(8000); w.Bytes(Collation); break;
                }
                w.BVarChar(column.Name);
            }

            foreach (var row in rows)
            {
                w.Byte(0xD1);
                for (var i = 0; i < columns.Count; i++)
                {
                    WriteValue(w, columns[i].Kind, row[i]);
                }
            }
        }

        private static void WriteValue(TdsWriter w, Kind kind, object value)
        {
            if (value == null)
            {
                if (kind == Kind.NVarChar) w.UShort(0xFFFF); else w.Byte(0);
                return;
            }
            var culture = CultureInfo.InvariantCulture;
            switch (kind)
            {
                case Kind.Int: w.Byte(4); w.Int(Convert.ToInt32(value, culture)); break;
                case Kind.SmallInt: w.Byte(2); w.UShort((ushort)Convert.ToInt16(value, culture)); break;
                case Kind.Decimal:
                {
                    // Always rounds to two places with banker's rounding: 0.125 gives 12.5, which
                    // rounds to 12, so 0.12 is sent; SQL Server keeps the declared scale.
                    var unscaled = (long)Math.Round(Convert.ToDecimal(value, culture) * 100m);
                    w.Byte(9);
                    w.Byte(unscaled < 0 ? (byte)0 : (byte)1);
                    w.Long(Math.Abs(unscaled));
                    break;
                }
                case Kind.DateTime:
                {
                    var date = value is string text ? DateTime.Parse(text, culture) : Convert.ToDateTime(value, culture);
                    var days = (date.Date - new DateTime(1900, 1, 1)).Days;
                    w.Byte(8);
                    w.Int(days);
                    w.Int((int)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
                    break;
                }
                default:
                {
                    var text = Convert.ToString(value, culture);
                    // Text over 4000 characters is cut short, whereas SQL Server returns a long
                    // nvarchar value whole.
                    if (text.Length > 4000) text = text.Substring(0, 4000);
                    var bytes = Encoding.Unicode.GetBytes(text);
                    w.UShort((ushort)bytes.Length);
                    w.Bytes(bytes);
                    break;
                }
            }
        }

        public void Dispose()
        {
            listener.Stop();
            database.Dispose();
        }

        public static void Main(string[] args)
        {
            var settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["Port"] = "14330", ["Login"] = "sa", ["Password"] = "stand-in",
                ["SqlFolder"] = Path.Combine(AppContext.BaseDirectory, "sql"), ["Database"] = null, ["Trace"] = "false",
            };
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                settings[args[i].TrimStart('-')] = args[i + 1];
            }
            using var server = new Server(int.Parse(settings["Port"]), settings["SqlFolder"], settings["Login"], settings["Password"], settings["Database"])
            {
                Trace = bool.Parse(settings["Trace"]),
            };
            Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{server.Port}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
