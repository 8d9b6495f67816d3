using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using IxvaLin_Desktop.Properties;
using MySql.Data.MySqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxvaLin_Desktop.Tests
{
    // Runs against the stand-ins that stubs/run.sh starts, in its folder run/.
    public class Form1Tests
    {
        const string Portal = "http://127.0.0.1:8085";
        /// <summary>
        /// CONCAT_WS flattens unit 5's status columns into one space-separated string, so a single
        /// comparison checks them all.
        /// </summary>
        const string Fields = "SELECT CONCAT_WS(' ', ip_voltage, ip_fault, op_voltage, op_current, ip_frequency, battery, temperature, final, updated_at) FROM real_status WHERE idNobreak = 5";
        static readonly string Config = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/TSShara/config.txt";
        static readonly string Info = Start();

        // Opens Form1 as Program.Main does, with the settings pointed at the stand-ins, until it has saved
        // the home page's info; aTimer is stopped so that only the tests tick.
        static string Start()
        {
            // Changes the working folder to the run folder four levels above the build output, so
            // portal/, status.txt and ups.log resolve there.
            Directory.SetCurrentDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../run"));
            Settings.Default["PortalUrl"] = Portal;
            Settings.Default["ConnectionString"] = "Server=127.0.0.1;Database=ebdb;Uid=ixvalin;Pwd=ixvalin";
            string info = "info " + Guid.NewGuid();
            // The GUID makes getInfo's answer unique to this run, so a config.txt left over from
            // an earlier run cannot end the wait below.
            File.WriteAllText("portal/home.html", "<script>function getInfo() { return '" + info + "'; }</script>");
            new Form1().Show();
            // DoEvents pumps the message loop so that the NavigationCompleted callback posted by
            // the form's WebView can run on this thread.
            Wait(() => { Application.DoEvents(); return File.Exists(Config) && File.ReadAllText(Config) == info; });
            Timer("aTimer").Stop();
            return info;
        }

        static void Wait(Func<bool> done)
        {
            // Polls every 100 ms for up to 150 checks, about 15 s. On timeout it returns without
            // failing, and the caller's own asserts decide the result.
            for (int i = 0; i < 150 && !done(); i++)
            {
                Thread.Sleep(100);
            }
        }

        static System.Timers.Timer Timer(string name)
        {
            return (System.Timers.Timer)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        static void Call(string name, params object[] args)
        {
            typeof(Form1).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        static void Tick()
        {
            Call("OnTimedEvent", null, null);
        }

        static object Sql(string sql, params object[] values)
        {
            using (var conn = new MySqlConnection(Settings.Default.ConnectionString))
            {
                conn.Open();
                var cmd = new MySqlCommand(sql, conn);
                for (int i = 0; i < values.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@" + i, values[i]);
                }
                return cmd.ExecuteScalar();
            }
        }

        static string[] Log()
        {
            return File.ReadAllLines("ups.log");
        }

        [Fact]
        public void OpensThePortalAndSavesItsInfo()
        {
            Assert.Equal(Info, File.ReadAllText(Config));
        }

        [Fact]
        public void PollsTheStatusIntoTheDatabase()
        {
            Sql("DELETE FROM cmds");
            Sql("UPDATE real_status SET ip_voltage = NULL, updated_at = NULL WHERE idNobreak = 5");
            File.WriteAllText("status.txt", "(231.5 190.0 219.5 034 59.9 2.21 38.5 00001010");
            var loop = new Thread(Tick) { IsBackground = true };
            loop.Start();
            // The trailing space after the last status field stands for the freshly written
            // updated_at.
            Wait(() => Sql(Fields).ToString().StartsWith("231.5 190.0 219.5 034 59.9 2.21 38.5 00001010 "));
            Assert.True((DateTime)Sql("SELECT updated_at FROM real_status WHERE idNobreak = 5") > DateTime.Now.AddSeconds(-5));
            var second = new Thread(Tick) { IsBackground = true };
            second.Start();
            // The first tick is still looping, so a second tick must return within 5 s.
            Assert.True(second.Join(5000));

            // A short, malformed reply. Over the next 7 s the row must stay unchanged and the loop
            // must stay alive.
            File.WriteAllText("status.txt", "(1 2 3");
            Thread.Sleep(3000);
            object row = Sql(Fields);
            Thread.Sleep(4000);
            Assert.True(loop.IsAlive);
            Assert.Equal(row, Sql(Fields));
            Assert.StartsWith("231.5 ", row.ToString());

            // A queued T for unit 5 is what the test relies on to end the polling loop so that
            // Join returns.
            Sql("INSERT INTO cmds (id_nb, cmd, time) VALUES (5, @0, @1)", "T", "");
            loop.Join();
        }

        [Fact]
        public void SendsTheQueuedCommands()
        {
            Sql("DELETE FROM cmds");
            Sql("INSERT INTO cmds (id_nb, cmd, time) VALUES (5, @0, @1), (5, @2, @3), (5, @4, @5), (7, @6, @7)", "SR", "", "S.2R", "0030", "T", "02", "D", "");
            Tick();
            // Only unit 5's commands with a time are sent, as cmd + time, and removed. SR with an
            // empty time and unit 7's D stay queued.
            Assert.Equal(new[] { "S.2R0030", "T02" }, Log().Skip(Log().Length - 2));
            Assert.Equal("5SR,7D", Sql("SELECT GROUP_CONCAT(id_nb, cmd ORDER BY id_nb) FROM cmds"));
        }

        [Fact]
        public void ShutsDownAtTheScheduledMinuteWhilePolling()
        {
            Sql("DELETE FROM cmds");
            int sent = Log().Length;
            // Keeps the HH:mm written below valid long enough for the loop to see the scheduled
            // minute.
            if (DateTime.Now.Second > 50)
            {
                Thread.Sleep(10000);
            }
            File.WriteAllText("portal/desliga/5.json", "{\"start\":\"" + DateTime.Now.ToString("HH:mm") + "\",\"end\":\"0003\"}");
            var loop = new Thread(Tick) { IsBackground = true };
            loop.Start();
            Wait(() => Log().Skip(sent).Contains("Q1"));
            File.Delete("portal/desliga/5.json");
            // With the schedule file gone, OnTimedEventB must still send S.1R followed by the
            // schedule's end, 0003.
            Call("OnTimedEventB", null, null);
            Timer("bTimer").Stop();
            Wait(() => Log().Skip(sent).Contains("S.1R0003"));
            Assert.Contains("S.1R0003", Log().Skip(sent));

            Sql("INSERT INTO cmds (id_nb, cmd, time) VALUES (5, @0, @1)", "T", "");
            loop.Join();
        }

        [Fact]
        public void DoesNothingOffline()
        {
            Sql("DELETE FROM cmds");
            Sql("INSERT INTO cmds (id_nb, cmd, time) VALUES (5, @0, @1)", "T", "");
            int sent = Log().Length;
            object row = Sql(Fields);
            // Nothing listens on port 1, so the portal check fails. DoWork must then log nothing,
            // change no row and leave the queued T in place.
            Settings.Default["PortalUrl"] = "http://127.0.0.1:1";
            try
            {
                Assert.False(Form1.CheckInternetCnn());
                Call("DoWork");
            }
            finally
            {
                Settings.Default["PortalUrl"] = Portal;
            }
            Assert.Equal(sent, Log().Length);
            Assert.Equal(row, Sql(Fields));
            Assert.Equal(1L, Sql("SELECT COUNT(*) FROM cmds"));
        }
    }
}
