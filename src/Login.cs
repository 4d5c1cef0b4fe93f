/*
 * Implements a login dialog that checks a user ID and password against a STUDENT table in SQL
 * Server, then opens the main form with either full or limited features. On load it queues an
 * upgrade check on a thread-pool thread. If Config.dat exists, it fills the fields from the stored
 * values and logs in at once when the stored auto-login value is "1". Both the load path and the
 * login button set the sid, pass and pwd fields before calling sqlEnter, which reads pass again
 * when saving settings or pre-filling registration.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using AutoPass;
using ICSharpCode.SharpZipLib.Zip;
using SkinSharp;
using tbkey.Properties;
namespace tbkey
{
    public class Login : Form
    {
        /// <summary>
        /// sid holds the entered user ID, pass the raw password text, pwd the MyEncrypt.Encrypt
        /// result of the trimmed password that is compared with the PWD column, and autonum is "1"
        /// or "0" from the auto-login box.
        /// </summary>
        private string sid;
        private string pwd;
        private string pass;
        private string autonum;
        public SkinH_Net skinh;
        private Label lB_user;
        private Label lB_pass;
        private LinkLabel linkLabel2;
        private LinkLabel linkLabel1;
        private Button bT_stop;
        private PictureBox pictureBox1;
        private CheckBox cB_remember;
        private CheckBox cB_auto;
        private Panel panel3;
        public TextBox tB_user;
        public TextBox tB_pass;
        public ProgressBar progressBar1;
        public Label label2;
        public WebBrowser webBrowser1;
        public Label label1;
        public Button bT_start;
        /// <summary>
        ///  vip标志
        /// </summary>
        private bool boolvip=false;
        
        private System.ComponentModel.IContainer components = null;

        public Login()
        {
            InitializeComponent();
            // Runs after InitializeComponent, replacing the empty relative Url the designer code
            // assigns.
            this.webBrowser1.Url = new Uri("http://www.garbedex.example/soft/logo.html", UriKind.Absolute);
            this.webBrowser1.IsWebBrowserContextMenuEnabled = false;//不允许右键菜单
            this.webBrowser1.WebBrowserShortcutsEnabled = false;//不启用快捷菜单
        }

        private void Login_Load(object sender, EventArgs e)
        {
            // The upgrade check runs off the UI thread, so the login form loads without waiting
            // for it.
            ThreadPool.QueueUserWorkItem((object o) => { new Helper().CheckUpgrade(Settings.Default.UpdateSite,"<UPDATE_KEY>",this); });

            if (File.Exists(@"Config.dat"))
            {
                Config.Load();

                tB_user.Text = MyEncrypt.unEncrypt(Config.UserName);
                tB_pass.Text = MyEncrypt.unEncrypt(Config.UserPwd);
                // Without Config.dat autonum stays null until the auto-login box is toggled.
                this.autonum = MyEncrypt.unEncrypt(Config.autonum);
                this.sid = this.tB_user.Text;
                this.pass = this.tB_pass.Text;
                // Auto-login happens inside Load, before the form is first shown, so a successful
                // sqlEnter hides and closes this form from within Load.
                if (this.autonum == "1")
                {
                    // Same derivation as bT_start_Click, so a stored login compares against PWD
                    // exactly as a typed one does.
                    this.pwd = MyEncrypt.Encrypt(this.pass.Trim());
                    this.sqlEnter(Settings.Default.SqlServer, "garbedex", "garbedex", "<DB_PASSWORD>", this.sid, this.pwd);
                }
            }
            else
            {
                // Placeholder text; bT_start_Click rejects it and tB_user_MouseClick clears it, so
                // all three strings must stay identical.
                this.tB_user.Text = "<请输入您的用户名>";
            }
        }
        ///开始验证
        private void sqlEnter(string sqlIP, string sqldata, string sqluser, string sqlpwd, string sid, string pwd)
        {
            string connectionString = "server="+sqlIP+";database="+sqldata+";uid="+sqluser+";pwd="+sqlpwd;
            SqlConnection sqlConnection = new SqlConnection(connectionString);
            try
            {
                sqlConnection.Open();
                // The first query only tests whether the ID exists; a null sid is sent as DBNull.
                string selectCommandText = "select * from STUDENT where SID=@sid";
                SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(selectCommandText, sqlConnection);
                sqlDataAdapter.SelectCommand.Parameters.Add("@sid", SqlDbType.VarChar).Value = (object)sid ?? DBNull.Value;
                DataSet dataSet = new DataSet();
                sqlDataAdapter.Fill(dataSet);
                if (dataSet.Tables[0].Rows.Count != 0)
                {
                    selectCommandText = "select PWD,VIP,LastDate from STUDENT where SID=@sid";
                    SqlDataAdapter sqlDataAdapter2 = new SqlDataAdapter(selectCommandText, sqlConnection);
                    sqlDataAdapter2.SelectCommand.Parameters.Add("@sid", SqlDbType.VarChar).Value = sid;
                    DataSet dataSet2 = new DataSet();
                    sqlDataAdapter2.Fill(dataSet2);
                    // The encrypted input must equal the PWD column text exactly; "pwd" still
                    // finds the PWD column because DataRow lookups fall back to a case-insensitive
                    // match.
                    if (pwd == dataSet2.Tables[0].Rows[0]["pwd"].ToString())
                    {
                        // LastDate is parsed from its string form with the current culture; if it
                        // is earlier than now, for example yesterday, the login stops here and no
                        // settings are saved.
                        if (DateTime.Parse(dataSet2.Tables[0].Rows[0]["LastDate"].ToString()) < DateTime.Now)
                        {
                            MessageBox.Show("你的试用期已过，请联系客服", "提示");
                            return;
                        }
                        else
                        {

                            // Settings are written only after the password and date checks pass,
                            // and only when remember is ticked, which cB_auto_CheckedChanged
                            // forces on.
                            if (cB_remember.Checked)
                            {
                                Config.UserName = MyEncrypt.Encrypt(sid);
                                Config.UserPwd = MyEncrypt.Encrypt(pass);
                                Config.autonum = MyEncrypt.Encrypt(autonum);
                                Config.Save();
                            }
                            // Only the exact, case-sensitive string "yes" in VIP counts as a VIP
                            // account.
                            if ("yes" == dataSet2.Tables[0].Rows[0]["VIP"].ToString())
                            {
                                boolvip = true;
                            }
                            FrmMain frmMain = new FrmMain();
                            // VIP enables numericUpDown1, button1 and checkBox1 on the main form
                            // and sets its vip flag; the other branch disables them and shows
                            // LastDate in the title.
                            if (boolvip)
                            {
                                frmMain.Text = "淘宝长关键字采集 VIP会员：" + sid;
                                frmMain.label9.Text = "欢迎你：点点科技VIP会员";
                                //解除功能限制 
                                frmMain.numericUpDown1.Enabled = true;
                                frmMain.button1.Enabled = true;
                                frmMain.checkBox1.Enabled = true;
                                frmMain.vip = true;

                            }
                            else
                            {
                                frmMain.label9.Text = "点点科技欢迎你";
                                frmMain.Text = "淘宝长关键字采集 免费用户：" + sid + "有效期至：" + dataSet2.Tables[0].Rows[0]["LastDate"].ToString();
                                //限制功能
                                frmMain.numericUpDown1.Enabled = false;
                                frmMain.button1.Enabled = false;
                                frmMain.checkBox1.Enabled = false;
                                frmMain.vip = false;
                            }
                            // ShowDialog blocks until the main form closes, then this form closes;
                            // the finally block runs only after that, so the connection stays open
                            // while the main form is shown.
                            this.Hide();
                            frmMain.ShowDialog();
                            this.Close();
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show("密码错误！");
                        return;
                    }
                }
                else
                {
                    // An unknown ID opens registration with the typed ID and raw password already
                    // filled in; the initializer sets Text on that form's existing public text
                    // boxes.
                    MessageBox.Show("帐号不存在！请注册");
                    new RegistrationForm
                    {
                        Text = "帐号不存在！请注册",
                        tB_user = 
					{
						Text = sid
					},
                        tB_pass = 
					{
						Text = this.pass
					}
                    }.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a connection error or an unparsable LastDate, is shown as a
                // message and leaves the login form open.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                sqlConnection.Close();
                sqlConnection.Dispose();
            }
        }

        private void bT_start_Click(object sender, EventArgs e)
        {
            this.sid = this.tB_user.Text;
            this.pass = this.tB_pass.Text;
            // Both an empty field and the placeholder text count as no user name.
            if (this.tB_user.Text == "" || this.tB_user.Text == "<请输入您的用户名>")
            {
                MessageBox.Show("请输入您的用户名", "提示");
            }
            else
            {
                // The untrimmed text is tested, so a password of only spaces passes here and is
                // trimmed to empty before encryption.
                if (pass == "")
                {
                    MessageBox.Show("请输入密码！", "提示");
                 
                }
                else
                {
                    this.pwd = MyEncrypt.Encrypt(this.pass.Trim());
                    this.sqlEnter(Settings.Default.SqlServer, "garbedex", "garbedex", "<DB_PASSWORD>", this.sid, this.pwd);
                }
            }
        }

        private void bT_stop_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            RegistrationForm reg = new RegistrationForm();
            reg.ShowDialog();
        }

        private void linkLabel2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Change change = new Change();
            change.ShowDialog();
        }

        private void tB_user_MouseClick(object sender, MouseEventArgs e)
        {
            if (this.tB_user.Text == "<请输入您的用户名>")
            {
                this.tB_user.Text = "";
            }
        }

        private void cB_auto_CheckedChanged(object sender, EventArgs e)
        {
            // This value is what sqlEnter encrypts into Config.autonum and what Login_Load later
            // compares with "1".
            this.autonum = this.cB_auto.Checked ? "1" : "0";
            // Both ticking and unticking auto-login tick remember, so auto-login always has saved
            // credentials to use.
            this.cB_remember.Checked = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码
        /// <summary> 
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Login));
            this.bT_stop = new Button();
            this.bT_start = new Button();
            this.lB_user = new Label();
            this.lB_pass = new Label();
            this.tB_user = new TextBox();
            this.tB_pass = new TextBox();
            this.pictureBox1 = new PictureBox();
            this.linkLabel2 = new LinkLabel();
            this.linkLabel1 = new LinkLabel();
            this.cB_remember = new CheckBox();
            this.cB_auto = new CheckBox();
            this.panel3 = new Panel();
            this.label1 = new Label();
            this.progressBar1 = new ProgressBar();
            this.webBrowser1 = new WebBrowser();
            this.label2 = new Label();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // bT_stop
            // 
            this.bT_stop.BackgroundImageLayout = ImageLayout.Stretch;
            this.bT_stop.DialogResult = DialogResult.Cancel;
            this.bT_stop.Image = ((Image)(resources.GetObject("bT_stop.Image")));
            this.bT_stop.ImageAlign = ContentAlignment.MiddleLeft;
            this.bT_stop.Location = new Point(2, 143);
            this.bT_stop.Name = "bT_stop";
            this.bT_stop.Size = new Size(93, 35);
            this.bT_stop.TabIndex = 10;
            this.bT_stop.Text = "退出软件";
            this.bT_stop.TextAlign = ContentAlignment.MiddleRight;
            this.bT_stop.UseVisualStyleBackColor = true;
            this.bT_stop.Click += new EventHandler(this.bT_stop_Click);
            // 
            // bT_start
            // 
            this.bT_start.DialogResult = DialogResult.OK;
            this.bT_start.Image = ((Image)(resources.GetObject("bT_start.Image")));
            this.bT_start.ImageAlign = ContentAlignment.MiddleLeft;
            this.bT_start.Location = new Point(266, 143);
            this.bT_start.Name = "bT_start";
            this.bT_start.Size = new Size(93, 35);
            this.bT_start.TabIndex = 7;
            this.bT_start.Text = "登陆软件";
            this.bT_start.TextAlign = ContentAlignment.MiddleRight;
            this.bT_start.UseVisualStyleBackColor = true;
            this.bT_start.Click += new EventHandler(this.bT_start_Click);
            // 
            // lB_user
            // 
            this.lB_user.AutoSize = true;
            this.lB_user.Location = new Point(61, 87);
            this.lB_user.Name = "lB_user";
            this.lB_user.Size = new Size(47, 12);
            this.lB_user.TabIndex = 1;
            this.lB_user.Text = "帐 号：";
            // 
            // lB_pass
            // 
            this.lB_pass.AutoSize = true;
            this.lB_pass.Location = new Point(61, 112);
            this.lB_pass.Name = "lB_pass";
            this.lB_pass.Size = new Size(47, 12);
            this.lB_pass.TabIndex = 2;
            this.lB_pass.Text = "密 码：";
            // 
            // tB_user
            // 
            this.tB_user.Location = new Point(106, 84);
            this.tB_user.Name = "tB_user";
            this.tB_user.Size = new Size(175, 21);
            this.tB_user.TabIndex = 3;
            this.tB_user.MouseClick += new MouseEventHandler(this.tB_user_MouseClick);
            // 
            // tB_pass
            // 
            this.tB_pass.Location = new Point(106, 109);
            this.tB_pass.Name = "tB_pass";
            this.tB_pass.PasswordChar = '*';
            this.tB_pass.Size = new Size(175, 21);
            this.tB_pass.TabIndex = 4;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new Point(4, 82);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(51, 50);
            this.pictureBox1.TabIndex = 6;
            this.pictureBox1.TabStop = false;
            // 
            // linkLabel2
            // 
            this.linkLabel2.AutoSize = true;
            this.linkLabel2.Location = new Point(296, 112);
            this.linkLabel2.Name = "linkLabel2";
            this.linkLabel2.Size = new Size(53, 12);
            this.linkLabel2.TabIndex = 9;
            this.linkLabel2.TabStop = true;
            this.linkLabel2.Text = "修改密码";
            this.linkLabel2.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel2_LinkClicked);
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new Point(296, 87);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new Size(53, 12);
            this.linkLabel1.TabIndex = 8;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "免费注册";
            this.linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // cB_remember
            // 
            this.cB_remember.AutoSize = true;
            this.cB_remember.Location = new Point(106, 153);
            this.cB_remember.Name = "cB_remember";
            this.cB_remember.Size = new Size(72, 16);
            this.cB_remember.TabIndex = 5;
            this.cB_remember.Text = "记住密码";
            this.cB_remember.UseVisualStyleBackColor = true;
            // 
            // cB_auto
            // 
            this.cB_auto.AutoSize = true;
            this.cB_auto.Location = new Point(183, 153);
            this.cB_auto.Name = "cB_auto";
            this.cB_auto.Size = new Size(72, 16);
            this.cB_auto.TabIndex = 6;
            this.cB_auto.Text = "自动登陆";
            this.cB_auto.UseVisualStyleBackColor = true;
            this.cB_auto.CheckedChanged += new EventHandler(this.cB_auto_CheckedChanged);
            // 
            // panel3
            // 
            this.panel3.BackColor = Color.LemonChiffon;
            this.panel3.Controls.Add(this.label1);
            this.panel3.Controls.Add(this.progressBar1);
            this.panel3.Dock = DockStyle.Bottom;
            this.panel3.Location = new Point(0, 183);
            this.panel3.Name = "panel3";
            this.panel3.Size = new Size(361, 23);
            this.panel3.TabIndex = 7;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(23, 5);
            this.label1.Name = "label1";
            this.label1.Size = new Size(287, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "VIP用户输入帐号密码登陆，注册帐号可免费试用七天";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new Point(0, 0);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(360, 22);
            this.progressBar1.TabIndex = 1;
            // 
            // webBrowser1
            // 
            this.webBrowser1.AllowWebBrowserDrop = false;
            this.webBrowser1.Location = new Point(2, -2);
            this.webBrowser1.MinimumSize = new Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.ScrollBarsEnabled = false;
            this.webBrowser1.Size = new Size(357, 80);
            this.webBrowser1.TabIndex = 5;
            this.webBrowser1.Url = new Uri("", UriKind.Relative);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("宋体", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.label2.ForeColor = Color.MediumVioletRed;
            this.label2.Location = new Point(78, 9);
            this.label2.Name = "label2";
            this.label2.Size = new Size(216, 16);
            this.label2.TabIndex = 11;
            this.label2.Text = "正在更新程序，请稍等。。。";
            // 
            // Login
            // 
            this.AcceptButton = this.bT_start;
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Control;
            this.ClientSize = new Size(361, 206);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.linkLabel2);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.tB_pass);
            this.Controls.Add(this.tB_user);
            this.Controls.Add(this.lB_user);
            this.Controls.Add(this.lB_pass);
            this.Controls.Add(this.webBrowser1);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.cB_auto);
            this.Controls.Add(this.cB_remember);
            this.Controls.Add(this.bT_start);
            this.Controls.Add(this.bT_stop);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Location = new Point(100, 100);
            this.MaximizeBox = false;
            this.Name = "Login";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "登陆窗口自动更新";
            this.Load += new EventHandler(this.Login_Load);
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
