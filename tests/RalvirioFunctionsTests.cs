/*
 * Tests RalvirioFunctions against the host's registry settings and against files in a temporary
 * folder made for each test. QueryFor writes the flags, a query template and a start time before
 * building a query, and Rows reads a saved workbook back. The SQL test starts a Python stub server
 * on a free loopback port, points the registry settings at it, and then dumps the SQLite file the
 * stub writes to.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using ClosedXML.Excel;
using Microsoft.Win32;
using Xunit;

namespace CaldeRia.Tests
{
    //One class: the tests share the application's registry key, so they run one after another
    public class RalvirioFunctionsTests : IDisposable
    {
        /// <summary>
        /// Holds three '@'-prefixed records with pipe-separated date, time and two readings; the
        /// tests expect one workbook or table row from each.
        /// </summary>
        const string Sysanix = "@ABCDEF2026.12.10|10:20|23.45|45.67|OK@ABCDEF2026.12.10|10:25|23.50|46.10|OK@ABCDEF2026.12.10|10:30|24.05|47.20|OK";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own empty folder,
        /// created in the constructor and deleted with its contents in Dispose.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "calderia-" + Guid.NewGuid().ToString("N"));
        readonly RalvirioFunctions functions = new RalvirioFunctions();

        public RalvirioFunctionsTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        static void SetSetting(string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Internet Explorer\\PageSetup"))
                key.SetValue(name, value);
        }

        /// <summary>
        /// Each call rewrites both flags, the template and the start time, so a case does not
        /// inherit these from an earlier one.
        /// </summary>
        string QueryFor(string queryDate, string queryTime, string startTime)
        {
            SetSetting("Query_Date", queryDate);
            SetSetting("Query_Time", queryTime);
            // The flags are expected to replace the template's [date] and [time] placeholders; a
            // flag set to "no" leaves its placeholder in the query.
            File.WriteAllLines(Path.Combine(folder, "Query.txt"), new[] { "select * from tbllogs", "where date = '[date]'", "and [time]", "order by", "code" });
            File.WriteAllText(Path.Combine(folder, "QueryState.txt"), startTime);
            Assert.True(functions.Query_Builder(folder, "1405/09/19", 0, ""));
            return functions.mySQL;
        }

        /// <summary>
        /// Returns the first five cells of every used row on the first sheet as strings, header row
        /// included.
        /// </summary>
        static string[][] Rows(string workbook)
        {
            using (var wb = new XLWorkbook(workbook))
                return wb.Worksheet(1).RowsUsed().Select(row => row.Cells(1, 5).Select(cell => cell.GetString()).ToArray()).ToArray();
        }

        [Fact]
        public void QueryBuilderHandsTheQueryInMySQL()
        {
            string query = QueryFor("yes", "yes", "08:00");
            Assert.Contains("date = '1405/09/19'", query);
            Assert.Contains("time >='08:00'", query);

            File.Delete(Path.Combine(folder, "Query.txt"));
            // Without Query.txt in the folder, Query_Builder is expected to return false.
            Assert.False(new RalvirioFunctions().Query_Builder(folder, "1405/09/19", 0, ""));
        }

        /// <summary>
        /// A start time of 00:00 is expected to give time &lt; '00:00', and any other start time
        /// gives &gt;= with that time; Query_Date "no" keeps '[date]' as written.
        /// </summary>
        [Theory]
        [InlineData("no", "yes", "00:00", "'[date]' and time < '00:00' ")]
        [InlineData("yes", "yes", "23:59", "'1405/09/19' and time >= '23:59' ")]
        [InlineData("yes", "no", "08:00", "'1405/09/19' and [time] ")]
        public void QueryBuilderFollowsTheFlagsAndTheStartTime(string queryDate, string queryTime, string startTime, string expected)
        {
            Assert.Contains(expected, QueryFor(queryDate, queryTime, startTime));
        }

        [Fact]
        public void ConvertAllSavesSysanixRecordsInAWorkbook()
        {
            string log = Path.Combine(folder, "sysanix.log");
            // The workbook takes the log's name and folder with an .xlsx extension, and the
            // message counts the saved records.
            Assert.Equal("Saved 3 Records in " + Path.Combine(folder, "sysanix.xlsx"), functions.ConvertAll("L01", Sysanix, 0, 0, false, false, false, false, log, false));
            Assert.Equal(new[]
            {
                new[] { "DataLogger", "Date", "Time", "Temperature", "Humidity" },
                new[] { "L01", "1405/09/19", "10:20", "23.45", "45.67" },
                new[] { "L01", "1405/09/19", "10:25", "23.50", "46.10" },
                new[] { "L01", "1405/09/19", "10:30", "24.05", "47.20" },
            }, Rows(Path.Combine(folder, "sysanix.xlsx")));

            //a taken name gets a 1 before its extension
            Assert.EndsWith("sysanix1.xlsx", new RalvirioFunctions().ConvertAll("L01", Sysanix, 0, 0, false, false, false, false, log, false));
        }

        [Fact]
        public void ConvertAllCancelsWirelessTextWithoutRecords()
        {
            Assert.Equal("CancelConvert *#0", functions.ConvertAll("A01", "no records here", 0, 0, false, false, true, false, Path.Combine(folder, "empty.log"), false));
            // A cancelled conversion must leave the folder without any file.
            Assert.Empty(Directory.GetFiles(folder));
        }

        [Fact]
        public void ConvertAllMergesWirelessTemperatureAndHumidityPairs()
        {
            // Holds eight 23-character records, two for each time; when merged, the first of each
            // pair fills the temperature column and the second the humidity column.
            string wireless = "#A011261210102000+23.45#A012261210102000+45.60#A011261210103000+23.55#A012261210103000+46.10"
                + "#A011261210104000+23.65#A012261210104000+46.70#A011261210105000+23.75#A012261210105000+47.20";
            Assert.StartsWith("Saved 4 Records in ", functions.ConvertAll("A01", wireless, 0, 0, false, false, true, true, Path.Combine(folder, "wireless.log"), false));
            Assert.Equal(new[]
            {
                new[] { "A01", "1405/09/19", "10:20:00", "+23.45", "+45.6" },
                new[] { "A01", "1405/09/19", "10:30:00", "+23.55", "+46.1" },
                new[] { "A01", "1405/09/19", "10:40:00", "+23.65", "+46.7" },
                new[] { "A01", "1405/09/19", "10:50:00", "+23.75", "+47.2" },
            }, Rows(Path.Combine(folder, "wireless.xlsx")).Skip(1));

            //a silo record before the pairs leaves them as they are
            Assert.StartsWith("Saved 2 Records in ", functions.ConvertAll("A01", "*SIL001+23.4556.7" + wireless.Substring(0, 92), 0, 0, false, false, true, true, Path.Combine(folder, "silo.log"), false));
            // The silo case passed the first 92 characters, which is 4 records of 23, so two
            // pairs: a header plus two rows, matching the first three rows of wireless.xlsx.
            Assert.Equal(Rows(Path.Combine(folder, "wireless.xlsx")).Take(3), Rows(Path.Combine(folder, "silo.xlsx")));

            //without merge, records after a normal wireless record keep their own length
            Assert.StartsWith("Saved 2 Records in ", functions.ConvertAll("A01", "#A011261210102000+23.45#A01261210103000+23.55#A01261210104000+23.65", 0, 0, false, false, true, false, Path.Combine(folder, "normal.log"), false));
        }

        [Fact]
        public void ConvertAllInsertsRowsIntoTbllogs()
        {
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
            string database = Path.Combine(folder, "Melnora.db");
            // Binding to port 0 lets the system pick a free port; the listener is then stopped so
            // the stub server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            using (Process server = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(root, "stubs", "sqlserver.py") + "\" " + port + " \"" + database + "\"") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                try
                {
                    // Waiting for the stub's "listening" line keeps ConvertAll from connecting
                    // before the server is ready.
                    Assert.StartsWith("listening", server.StandardOutput.ReadLine());
                    // The server setting is written as address, comma, port, the form SQL Server
                    // connection strings use.
                    SetSetting("Server_IP", "127.0.0.1," + port);
                    SetSetting("Database", "Melnora");
                    SetSetting("DB_Username", "calderia");
                    SetSetting("DB_Password", "secret");
                    Assert.Equal("Saved 3Records in SQL Database ", functions.ConvertAll("L01", Sysanix, 0, 0, false, false, false, false, Path.Combine(folder, "sysanix.log"), true));
                }
                finally
                {
                    // Killing the server in finally stops the stub even when an assertion fails.
                    server.Kill();
                }
            }
            //with the server gone, the record is not counted as saved
            Assert.Equal("Saved 0Records in SQL Database ", functions.ConvertAll("L01", Sysanix.Substring(0, 38), 0, 0, false, false, false, false, Path.Combine(folder, "sysanix.log"), true));

            // Prints every tbllogs row joined by '|'; only the three rows from the live-server
            // call are expected, since the later call found no server.
            var reader = new ProcessStartInfo("python3", "-c \"import sqlite3, sys; [print('|'.join(row)) for row in sqlite3.connect(sys.argv[1]).execute('select * from tbllogs')]\" \"" + database + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process dump = Process.Start(reader))
                Assert.Equal(new[]
                {
                    "2026/12/10|1405/09/19|10:20|L01|23.45|45.67",
                    "2026/12/10|1405/09/19|10:25|L01|23.50|46.10",
                    "2026/12/10|1405/09/19|10:30|L01|24.05|47.20",
                }, dump.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
