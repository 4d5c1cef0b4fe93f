/*
 * Tests the login, registration, password change and update paths through the real forms against a
 * SQLite-backed TDS server, checking what each window that opened said. Every body runs inside
 * Run, whose timer keeps message boxes from stalling the test. The database and Config.dat are
 * shared, so each test uses its own account names and deletes Config.dat where a remembered
 * account would interfere.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using tbkey.Properties;
using Xunit;

namespace tbkey.Tests
{
    // Drives the real forms on a UI thread of their own, against the SQL Server stand-in.
    public class JobTests
    {
        static JobTests()
        {
            // ':memory:' gives a fresh SQLite database that the server fills from its schema
            // script and keeps open for the whole run.
            new SqlServer.TdsServer(":memory:").Start(7533);
        }

        // Runs act; each modal window that opens meanwhile is listed and handed to onDialog, or closed.
        static List<Form> Run(Action act, Action<Form> onDialog = null)
        {
            List<Form> seen = new List<Form>();
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                // This timer ticks through the message loop, so it also fires while act sits
                // inside a modal dialog's own loop, which is what lets blocked dialogs be found.
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += delegate
                {
                    // Modal leaves out windows opened with Show, seen stops a dialog being handled
                    // twice, and ToArray copies the matches before seen changes.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && !seen.Contains(f)).ToArray())
                    {
                        seen.Add(form);
                        // BeginInvoke runs the handler after this tick returns, so a handler that
                        // pumps messages or opens dialogs does not run nested inside the tick.
                        form.BeginInvoke(onDialog ?? (f => f.Close()), form);
                    }
                };
                timer.Start();
                // An exception from act is kept and rethrown on the test thread after Join, so a
                // failed assertion inside act fails the test.
                try { act(); } catch (Exception e) { error = e; }
                timer.Dispose();
            });
            thread.Start();
            thread.Join();
            if (error != null) throw error;
            return seen;
        }

        // What the windows said: a message box's text, else the title.
        static string Says(List<Form> forms)
        {
            // A window with no msgbox_text field, or with it null, gives its title; entries are
            // joined with '|' in the order they were found.
            return string.Join("|", forms.Select(f => f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f) ?? f.Text));
        }

        // The login window as Program.Main opens it, once its update check has hidden label2.
        static Login Open()
        {
            Login login = new Login();
            login.Show();
            // If label2 never hides, this loop never ends.
            while (login.label2.Visible)
                Application.DoEvents();
            return login;
        }

        static List<Form> LogIn(string user, string pass, bool remember = false, bool auto = false, bool untick = false)
        {
            return Run(() =>
            {
                Login login = Open();
                login.tB_user.Text = user;
                login.tB_pass.Text = pass;
                ((CheckBox)login.Controls["cB_remember"]).Checked = remember;
                ((CheckBox)login.Controls["cB_auto"]).Checked = auto || untick;
                ((CheckBox)login.Controls["cB_auto"]).Checked = auto;
                // The two cB_auto assignments above leave untick turning the box on and then off,
                // so its change fires both ways before bT_start is clicked.
                login.bT_start.PerformClick();
                login.Close();
            });
        }

        // Clicks a link on the login window and fills the text boxes of the form it opens.
        static List<Form> Link(string link, params string[] texts)
        {
            return Run(() =>
            {
                Login login = Open();
                // The handler is private, so it is found by name and called with a null sender and
                // null event arguments.
                typeof(Login).GetMethod(link, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(login, new object[] { null, null });
                login.Close();
            }, form =>
            {
                if (form is RegistrationForm || form is Change)
                {
                    // Text boxes come in the order they were added to Controls, so texts fill
                    // account then password for registration, and account, old and new password
                    // for the change window.
                    TextBox[] boxes = form.Controls.OfType<TextBox>().ToArray();
                    for (int i = 0; i < texts.Length; i++)
                        boxes[i].Text = texts[i];
                    // The submit's own message box is handled on a later tick; the form is then
                    // closed whether or not the submit succeeded.
                    form.AcceptButton.PerformClick();
                }
                form.Close();
            });
        }

        static List<Form> Register(string user, string pass)
        {
            return Link("linkLabel1_LinkClicked", user, pass);
        }

        static void Sql(string text, string sid)
        {
            // Connects directly to set columns the forms can't, such as VIP or an earlier
            // LastDate, for the account passed as @sid.
            using (SqlConnection connection = new SqlConnection("server=127.0.0.1,7533;database=garbedex;uid=garbedex;pwd=test"))
            {
                connection.Open();
                SqlCommand command = new SqlCommand(text, connection);
                command.Parameters.Add("@sid", SqlDbType.VarChar).Value = sid;
                command.ExecuteNonQuery();
            }
        }

        [Fact]
        public void StartShowsHintThatClickClearsAndExitCloses()
        {
            File.Delete("Config.dat");
            Run(() =>
            {
                Login login = Open();
                Assert.Equal("登陆窗口自动更新", login.Text);
                Assert.Equal("<请输入您的用户名>", login.tB_user.Text);
                // OnMouseClick is protected, so reflection calls it to raise MouseClick as a real
                // click would.
                typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(login.tB_user, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
                Assert.Equal("", login.tB_user.Text);
                ((Button)login.Controls["bT_stop"]).PerformClick();
                Assert.True(login.IsDisposed);
            });
        }

        [Fact]
        public void RegisteredAccountLogsInAsFreeUserForSevenDays()
        {
            Assert.Equal("免费注册|注册成功！可免费试用七天", Says(Register("免费用户", "pw")));
            FrmMain main = LogIn("免费用户", "pw").OfType<FrmMain>().Single();
            Assert.StartsWith("淘宝长关键字采集 免费用户：免费用户有效期至：", main.Text);
            // Splitting the title on the full-width colon puts the trial end at index 2, which
            // must lie between 6.9 and 7 days ahead.
            Assert.InRange(DateTime.Parse(main.Text.Split('：')[2]), DateTime.Now.AddDays(6.9), DateTime.Now.AddDays(7));
            Assert.Equal("点点科技欢迎你", main.label9.Text);
            Assert.False(main.numericUpDown1.Enabled || main.button1.Enabled || main.checkBox1.Enabled || main.vip);
        }

        [Fact]
        public void VipLogsInWithEverythingEnabled()
        {
            Register("vip", "pw");
            Sql("update STUDENT set VIP='yes' where SID=@sid", "vip");
            FrmMain main = LogIn("vip", "pw").OfType<FrmMain>().Single();
            Assert.Equal("淘宝长关键字采集 VIP会员：vip", main.Text);
            Assert.True(main.numericUpDown1.Enabled && main.button1.Enabled && main.checkBox1.Enabled && main.vip);
        }

        [Fact]
        public void LoginRefusals()
        {
            Register("old", "pw");
            // The backdated trial end lets the password check pass but not the expiry check.
            Sql("update STUDENT set LastDate='2000-01-01' where SID=@sid", "old");
            Assert.Equal("请输入您的用户名", Says(LogIn("", "pw")));
            Assert.Equal("请输入您的用户名", Says(LogIn("<请输入您的用户名>", "pw")));
            Assert.Equal("请输入密码！", Says(LogIn("old", "")));
            Assert.Equal("密码错误！", Says(LogIn("old", "bad")));
            Assert.Equal("你的试用期已过，请联系客服", Says(LogIn("old", "pw")));
            List<Form> seen = LogIn("nobody", "pw");
            Assert.Equal("帐号不存在！请注册|帐号不存在！请注册", Says(seen));
            // The second window is expected to be the registration form, pre-filled with the
            // account and password typed at login.
            RegistrationForm registration = (RegistrationForm)seen[1];
            Assert.Equal("nobody|pw", registration.tB_user.Text + "|" + registration.tB_pass.Text);
        }

        [Fact]
        public void RememberedAccountIsFilledInAndAutoLoginLogsInAtNextStart()
        {
            File.Delete("Config.dat");
            Register("auto", "pw");
            // Remembering is expected to write Config.dat, so the next plain start opens no dialog
            // and shows the saved account.
            Assert.Single(LogIn("auto", "pw", remember: true).OfType<FrmMain>());
            Login next = null;
            Assert.Empty(Run(() => { next = Open(); next.Close(); }));
            Assert.Equal("auto|pw", next.tB_user.Text + "|" + next.tB_pass.Text);
            Assert.Single(LogIn("auto", "pw", untick: true).OfType<FrmMain>());
            Assert.Empty(Run(() => Open().Close()));
            Assert.Single(LogIn("auto", "pw", auto: true).OfType<FrmMain>());
            // With auto-login saved, a plain start is expected to open FrmMain by itself; the
            // handler waits for label2 to hide before closing it.
            List<Form> seen = Run(() => { next = new Login(); next.Show(); }, f =>
            {
                while (next.label2.Visible)
                    Application.DoEvents();
                f.Close();
            });
            // Config.dat goes before the assertion so a failure can't leave auto-login on for
            // later tests.
            File.Delete("Config.dat");
            Assert.StartsWith("淘宝长关键字采集 免费用户：auto有效期至", Says(seen));
        }

        [Fact]
        public void RegistrationRefusesEmptyFieldsAndTakenAccount()
        {
            Register("taken", "pw");
            Assert.Equal("免费注册|请输入您的用户名", Says(Register("", "pw")));
            Assert.Equal("免费注册|请输入密码！", Says(Register("new", "")));
            Assert.Equal("免费注册|帐号已存在！", Says(Register("taken", "other")));
            // The original password still logs in, so the refused registration changed nothing.
            Assert.Single(LogIn("taken", "pw").OfType<FrmMain>());
        }

        [Fact]
        public void ChangedPasswordLogsInAndOldOneIsRefused()
        {
            Register("change", "old");
            Assert.Equal("修改密码|密码修改成功！", Says(Link("linkLabel2_LinkClicked", "change", "old", "new")));
            Assert.Single(LogIn("change", "new").OfType<FrmMain>());
            Assert.Equal("密码错误！", Says(LogIn("change", "old")));
        }

        [Fact]
        public void ChangeRefusesUnknownAccountAndWrongPassword()
        {
            Register("keep", "pw");
            Assert.Equal("修改密码|帐号不存在！请注册", Says(Link("linkLabel2_LinkClicked", "nobody", "pw", "new")));
            Assert.Equal("修改密码|密码错误！", Says(Link("linkLabel2_LinkClicked", "keep", "bad", "new")));
        }

        [Fact]
        public void UpdateUnpacksOnlyANewerVersion()
        {
            // A one-entry password-protected zip that the update should unpack as update.txt in
            // the program directory.
            MemoryStream zip = new MemoryStream();
            using (ZipOutputStream stream = new ZipOutputStream(zip) { Password = "<UPDATE_KEY>" })
            {
                stream.PutNextEntry(new ZipEntry("update.txt"));
                stream.WriteByte(1);
            }
            string version = "1.0.0.0", unpacked = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "update.txt");
            // The server answers any path ending in .zip with the zip and all others with version,
            // which is read per request, so changing version later changes the reply.
            HttpListener http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:8071/");
            http.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = http.GetContext();
                    byte[] body = context.Request.Url.AbsolutePath.EndsWith(".zip") ? zip.ToArray() : Encoding.ASCII.GetBytes(version);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            // Points the update check at this server; Reload below drops this in-memory value.
            Settings.Default["UpdateSite"] = "127.0.0.1:8071/soft";
            File.Delete(unpacked);
            // The first served version must not count as newer, so no window opens and nothing is
            // unpacked.
            Assert.Empty(Run(() => Open().Close()));
            Assert.False(File.Exists(unpacked));
            version = "1.0.0.1";
            Login login = null;
            List<Form> seen = Run(() =>
            {
                login = new Login();
                login.Show();
                // A newer version makes Login close itself after its message box, so the loop
                // waits for disposal rather than for label2.
                while (!login.IsDisposed)
                    Application.DoEvents();
            });
            Settings.Default.Reload();
            Assert.Equal("程序已更新到 1.0.0.1 版，请重新启动", Says(seen));
            Assert.True(File.Exists(unpacked));
            File.Delete(unpacked);
        }
    }
}
