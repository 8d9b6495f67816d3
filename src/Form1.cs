/*
 * Bridges a web portal and a serial-attached device from a form that hosts the portal in a
 * WebView. On load the form configures the serial port and starts aTimer, which every 30 seconds
 * fetches a schedule from the portal API and then runs DoWork on a thread-pool thread. DoWork
 * loops while the portal answers: it sends queued rows from the cmds table to the port and deletes
 * them, or, when none are queued, polls the device and writes its parsed reply into real_status. A
 * schedule with a start time also starts bTimer, which writes a command built from the end value
 * once the clock reaches that minute. The port, the reply text in Info and the working flag are
 * static and shared by these timer threads.
 */
using System;
using System.Drawing;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Toolkit.Forms.UI.Controls;
using MySql.Data.MySqlClient;
using System.Timers;
using System.IO;
using System.Text.Json;
using System.IO.Ports;


namespace IxvaLin_Desktop
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// System.Timers.Timer raises Elapsed on thread-pool threads, so these handlers run off the
        /// UI thread and may overlap one another.
        /// </summary>
        static System.Timers.Timer aTimer;
        static System.Timers.Timer bTimer;
        static System.Timers.Timer tmTicker;

        private string nbid = "";



        public Form1()
        {
            InitializeComponent();
        }



        async private void Form1_Load(object sender, EventArgs e)
        {
            // Only the settings are fixed here, as COM3 at 2400 baud, 8N1, with no handshake; the
            // port is opened lazily by whichever handler first needs it.
            sPort.PortName = "COM3";
            sPort.BaudRate = 2400;
            sPort.DataBits = 8;
            sPort.StopBits = StopBits.One;
            sPort.Parity = Parity.None;
            sPort.Handshake = Handshake.None;

            tmTicker = new System.Timers.Timer();
            tmTicker.Interval = 300;
            tmTicker.Elapsed += new System.Timers.ElapsedEventHandler(TimerEventProcessor);
            tmTicker.Enabled = false;
            


            // Starts the 30-second aTimer; its first tick comes one interval after load, not at
            // once.
            SetTimer();
            this.Size = new System.Drawing.Size(1224, 768);
            CenterToScreen();
            Uri uri = new Uri(Application.StartupPath + "/pages/msgs.html");

            webView1.Width = 1224;
            webView1.Height = 768;

            Directory.GetCurrentDirectory();
            webView1.Navigate(Properties.Settings.Default.PortalUrl);

            webView1.NavigationCompleted += WebView1_NavigationCompleted;

        }

        /// <summary>
        /// Acts only when the finished URL equals PortalUrl + "/home" as an exact string, so a
        /// trailing slash or a query string on that page does not match.
        /// </summary>
        private void WebView1_NavigationCompleted(object sender, Microsoft.Toolkit.Win32.UI.Controls.Interop.WinRT.WebViewControlNavigationCompletedEventArgs e)
        {
            string completedUrl = e.Uri.ToString();
            string homeUrl = Properties.Settings.Default.PortalUrl + "/home";


            if (completedUrl == homeUrl)
            {
                string directory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + @"\TSShara";
                if (!System.IO.Directory.Exists(directory))
                {
                    System.IO.Directory.CreateDirectory(directory);
                }
                string configFile = directory + @"\config.txt";
                if (!System.IO.File.Exists(configFile))
                {
                    // Creates an empty file and disposes the handle right away so WriteAllText
                    // below can open it.
                    using (System.IO.File.Create(configFile)) { }
                }




                // Calls the page's getInfo script function and overwrites config.txt with its
                // result on every visit to the home page.
                string pageInfo = this.webView1.InvokeScript("getInfo");
                System.Console.WriteLine(pageInfo);
                System.IO.File.WriteAllText(configFile, pageInfo);
            }

        }

        private void TimerEventProcessor(Object sender, EventArgs myEventArgs)
        {
            // Disables itself first, so each enable of tmTicker yields one read of the port.
            tmTicker.Enabled = false;
            Info = "";
            Info = sPort.ReadExisting();
        }



        /// <summary>
        /// Hold the last schedule received; dstart stays empty until one arrives, and OnTimedEventB
        /// does nothing until then.
        /// </summary>
        private static string dstart = "";
        private static string dend = "";

        private static void SetTimer()
        {

            aTimer = new System.Timers.Timer(30000);

            aTimer.Elapsed += OnTimedEvent;
            aTimer.AutoReset = true;
            aTimer.Enabled = true;
        }

        /// <summary>
        /// Set to 1 after bTimer is created, so later schedules only refresh dstart and dend
        /// instead of adding another timer.
        /// </summary>
        private static int jafoi = 0;

        private static void SetTimerB()
        {
            if (jafoi == 0)
            {
                bTimer = new System.Timers.Timer(15000);
                bTimer.Elapsed += OnTimedEventB;
                bTimer.AutoReset = true;
                bTimer.Enabled = true;
                jafoi = 1;
            }
        }

        /// <summary>
        /// Last text read from the port, overwritten by each read and shared across timer threads.
        /// </summary>
        private static string Info = "";
        /// <summary>
        /// Identifier used both in the API URL and in the SQL filters on cmds and real_status.
        /// </summary>
        private static string IDNB = "5";
        private static SerialPort sPort = new SerialPort();

        /// <summary>
        /// Target of the API JSON; System.Text.Json matches property names case-sensitively by
        /// default, so the JSON keys must be "start" and "end".
        /// </summary>
        public class desligamento
        {
            public string start { get; set; }
            public string end { get; set; }
        }

        private static void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // With IDNB "5" the request goes to PortalUrl + "/api/desliga/5".
            var urlr = Properties.Settings.Default.PortalUrl + "/api/desliga/" + IDNB ;
            var client = new WebClient();
            var content = client.DownloadString(urlr);
            var result = JsonSerializer.Deserialize<desligamento>(content);




            // A null start means no schedule; both branches then read the port and run DoWork, and
            // only this one also stores the times and starts bTimer.
            if (result.start != null)
            {
                dstart = result.start;
                dend = result.end;

                SetTimerB();
                // While a DoWork loop runs, the port and Info are its own.
                if (working == 1)
                {
                    return;
                }

                if (!sPort.IsOpen)
                {
                    sPort.Open();
                }


                Info = "";
                // Clears any bytes already waiting on the port before DoWork starts talking to the
                // device.
                Info = sPort.BytesToRead > 0 ? sPort.ReadExisting() : "";

                DoWork();

            }
            else
            {
                if (working == 1)
                {
                    return;
                }
                if (!sPort.IsOpen)
                {
                    sPort.Open();
                }


                Info = "";
                Info = sPort.BytesToRead > 0 ? sPort.ReadExisting() : "";

                DoWork();

            }

        }

        private static void OnTimedEventB(Object source, ElapsedEventArgs e)
        {

            if (dstart != "")
            {
                string atualtime = DateTime.Now.ToString("HH:mm");

                System.Console.WriteLine(atualtime);

                // Exact string match against "HH:mm", the 24-hour clock. With bTimer ticking every 15
                // s, the command is written on every tick within the matching minute, up to four
                // times.
                if (atualtime == dstart)
                {
                    System.Console.WriteLine("Bateu a Hora");


                    // Example: with dend "10" the written command is "S.1R10\r".
                    string desl = "S.1R" + dend + '\r';

                    System.Console.WriteLine(desl);

                    if (!sPort.IsOpen)
                    {
                        sPort.Open();
                    }


                    // Discarding both buffers drops stale input, so any reply read later comes
                    // from this command.
                    sPort.DiscardInBuffer();
                    sPort.DiscardOutBuffer();
                    sPort.Write(desl);
                }
            }

        }



        /// <summary>
        /// Also called by DoWork; because it discards the input buffer, a reply must be read only
        /// after this write.
        /// </summary>
        public static void COMUSB(string cmd)
        {
            if (!sPort.IsOpen)
            {
                sPort.Open();
            }


            sPort.DiscardInBuffer();
            sPort.DiscardOutBuffer();
            sPort.Write(cmd);
        }


        /// <summary>
        /// Probes the portal with a GET; any exception, whatever its cause, returns false, and the
        /// response stream is disposed before returning true.
        /// </summary>
        public static bool CheckInternetCnn()
        {
            try
            {
                using (var client = new WebClient())
                using (client.OpenRead(Properties.Settings.Default.PortalUrl))
                    return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 0 when idle, 1 while a DoWork loop runs; set atomically in DoWork and cleared in its
        /// finally block.
        /// </summary>
        private static int working = 0;

        private static void DoWork()
        {



            string conString = Properties.Settings.Default.ConnectionString;
            var sql = "UPDATE real_status SET ip_voltage=@a, ip_fault=@b, op_voltage=@c, op_current=@d, ip_frequency=@e, battery=@f, temperature=@g, final=@h, updated_at=@k WHERE idNobreak=@j";



            // One loop at a time: a tick while it runs starts no other.
            if (Interlocked.Exchange(ref working, 1) == 1)
            {
                return;
            }
            try
            {

                // Any failure of the probe request counts as offline and ends the loop.
                while (CheckInternetCnn())
                {
                    MySqlConnection conn = new MySqlConnection(conString);
                    MySqlCommand cmd = conn.CreateCommand();
                    string myQ = "SELECT * FROM cmds WHERE id_nb = @id";





                    conn.Open();

                    cmd.CommandText = myQ;
                    // The @id parameter stays on cmd, so the DELETE below reuses it without adding
                    // it again.
                    cmd.Parameters.AddWithValue("@id", IDNB);


                    MySqlDataReader Reader = cmd.ExecuteReader();


                    string CMD = "";

                    while (Reader.Read())
                    {

                        // Rows whose cmd is "SR" are skipped. Every other row is added to CMD, so all
                        // are sent in the order read before the DELETE below removes them.
                        if (Reader["cmd"].ToString() != "SR")
                        {
                            if (Reader["time"].ToString() != "")
                            {
                                // Example: a row with cmd "X" and time "5" adds "X5\r"; all such
                                // lines go to the port in a single write.
                                CMD += Reader["cmd"] + Reader["time"].ToString() + '\r';
                            }
                            else
                            {
                                CMD += Reader["cmd"].ToString() + '\r';


                            }
                        }



                    }
                    conn.Close();



                    if (CMD != "")
                    {
                        COMUSB(CMD);



                        conn.Open();

                        cmd.CommandText = "DELETE FROM cmds WHERE cmd <> 'SR' AND id_nb = @id";
                        cmd.ExecuteNonQuery();
                        conn.Close();

                        // After sending queued commands the loop waits 10 s and ends; the finally
                        // block clears working, and the next aTimer tick starts DoWork again.
                        Thread.Sleep(10000);
                        return;
                    }
                    else
                    {



                        COMUSB("Q1\r");
                        // The reply is taken from whatever has arrived after 400 ms; a slower
                        // reply stays in the buffer until COMUSB discards it.
                        Thread.Sleep(400);
                        READUSB();
                        Thread.Sleep(100);
                        Console.WriteLine(Info);
                        // Example: reply "(1 2 3 4" becomes "1 2 3 4" and splits into four fields,
                        // so @a to @d come from the reply and @e to @h take the fixed fallback
                        // values.
                        string Req1 = Info.Replace("(", "");
                        string[] res = Req1.Split(new string[] { " " }, StringSplitOptions.None);




                        // Replies with three or fewer space-separated fields update nothing; as a
                        // result, @a to @d here always take reply values.
                        if (res.Length > 3)
                        {



                            conn.Open();

                            cmd.CommandText = sql;

                            if (res.Length >= 1) { cmd.Parameters.AddWithValue("@a", res[0].Replace("(", "")); }
                            else { cmd.Parameters.AddWithValue("@a", "115"); }
                            if (res.Length >= 2) { cmd.Parameters.AddWithValue("@b", res[1]); }
                            else { cmd.Parameters.AddWithValue("@b", "115"); }
                            if (res.Length >= 3) { cmd.Parameters.AddWithValue("@c", res[2]); }
                            else { cmd.Parameters.AddWithValue("@c", "115"); }
                            if (res.Length >= 4) { cmd.Parameters.AddWithValue("@d", res[3]); }
                            else { cmd.Parameters.AddWithValue("@d", "115"); }
                            if (res.Length >= 5) { cmd.Parameters.AddWithValue("@e", res[4]); }
                            else { cmd.Parameters.AddWithValue("@e", "60"); }
                            if (res.Length >= 6) { cmd.Parameters.AddWithValue("@f", res[5]); }
                            else { cmd.Parameters.AddWithValue("@f", "12"); }
                            if (res.Length >= 7) { cmd.Parameters.AddWithValue("@g", res[6]); }
                            else { cmd.Parameters.AddWithValue("@g", "10"); }
                            if (res.Length >= 8) { cmd.Parameters.AddWithValue("@h", res[7]); }
                            else { cmd.Parameters.AddWithValue("@h", "000000"); }
                            cmd.Parameters.AddWithValue("@j", IDNB);
                            // updated_at takes the local machine time, not a database clock.
                            cmd.Parameters.AddWithValue("@k", DateTime.Now);




                            cmd.ExecuteNonQuery();

                            conn.Close();
                        }

                    }

                    // DoWork polls again after each status poll, so it loops until a command is
                    // sent or the connectivity check fails; the next aTimer tick starts it again.
                    Thread.Sleep(1600);




                }

            }
            finally
            {
                working = 0;
            }


        }

        /// <summary>
        /// Reads only what is already buffered and never waits, so Info is empty when nothing has
        /// arrived.
        /// </summary>
        private static void READUSB()
        {
            if (!sPort.IsOpen)

            {
                sPort.Open();

            }
            Info = "";
            Info = sPort.BytesToRead > 0 ? sPort.ReadExisting() : "";


        }
    }
}
