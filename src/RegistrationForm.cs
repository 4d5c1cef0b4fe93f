/*
 * Free registration window: once both fields are non-empty, it refuses a taken account. Otherwise
 * it inserts the account with the encrypted password, VIP set to no and a trial end seven days
 * ahead. The text boxes are public so other code can pre-fill them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using AutoPass;
using tbkey.Properties;
namespace tbkey
{
    public class RegistrationForm : Form
    {
        private Label lB_user;
        private Label lB_pass;
        public TextBox tB_user;
        public TextBox tB_pass;
        private Button bT_reg;

        public RegistrationForm()
        {
            InitializeComponent();
        }

        private void bT_reg_Click(object sender, EventArgs e)
        {
            string sid = this.tB_user.Text;
            string pass = this.tB_pass.Text;
            // These checks run before any connection is made; a space-only entry passes them.
            if (sid == "")
            {
                MessageBox.Show("请输入您的用户名", "提示");
                return;
            }
            if (pass == "")
            {
                MessageBox.Show("请输入密码！", "提示");
                return;
            }
            // The finally block also closes the connection after the early return for a taken
            // account.
            SqlConnection sqlConnection = new SqlConnection("server=" + Settings.Default.SqlServer + ";database=garbedex;uid=garbedex;pwd=<DB_PASSWORD>");
            try
            {
                sqlConnection.Open();
                SqlCommand sqlCommand = new SqlCommand("select SID from STUDENT where SID=@sid", sqlConnection);
                sqlCommand.Parameters.Add("@sid", SqlDbType.VarChar).Value = sid;
                if (sqlCommand.ExecuteScalar() != null)
                {
                    MessageBox.Show("帐号已存在！", "提示");
                    return;
                }
                // The lookup's @sid parameter carries over, so only @pwd and @date are added.
                sqlCommand.CommandText = "insert into STUDENT (SID,PWD,VIP,LastDate) values (@sid,@pwd,'no',@date)";
                // The password is trimmed before encrypting, which the change window's
                // old-password check relies on; the account name is stored as typed.
                sqlCommand.Parameters.Add("@pwd", SqlDbType.VarChar).Value = MyEncrypt.Encrypt(pass.Trim());
                // The current time of day is kept, so the trial ends exactly seven days after
                // registering.
                sqlCommand.Parameters.Add("@date", SqlDbType.DateTime).Value = DateTime.Now.AddDays(7);
                sqlCommand.ExecuteNonQuery();
                MessageBox.Show("注册成功！可免费试用七天", "提示");
                this.Close();
            }
            catch (Exception ex)
            {
                // Errors are shown and the window stays open.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                sqlConnection.Close();
            }
        }

        #region Windows 窗体设计器生成的代码
        private void InitializeComponent()
        {
            this.lB_user = new Label();
            this.lB_pass = new Label();
            this.tB_user = new TextBox();
            this.tB_pass = new TextBox();
            this.bT_reg = new Button();
            this.SuspendLayout();
            // 
            // lB_user
            // 
            this.lB_user.AutoSize = true;
            this.lB_user.Location = new Point(20, 23);
            this.lB_user.Name = "lB_user";
            this.lB_user.Text = "帐 号：";
            // 
            // lB_pass
            // 
            this.lB_pass.AutoSize = true;
            this.lB_pass.Location = new Point(20, 53);
            this.lB_pass.Name = "lB_pass";
            this.lB_pass.Text = "密 码：";
            // 
            // tB_user
            // 
            this.tB_user.Location = new Point(70, 20);
            this.tB_user.Name = "tB_user";
            // 
            // tB_pass
            // 
            this.tB_pass.Location = new Point(70, 50);
            this.tB_pass.Name = "tB_pass";
            this.tB_pass.PasswordChar = '*';
            // 
            // bT_reg
            // 
            this.bT_reg.Location = new Point(170, 85);
            this.bT_reg.Name = "bT_reg";
            this.bT_reg.Text = "注册";
            this.bT_reg.Click += new EventHandler(this.bT_reg_Click);
            // 
            // RegistrationForm
            // 
            this.AcceptButton = this.bT_reg;
            this.ClientSize = new Size(270, 120);
            this.Controls.Add(this.lB_user);
            this.Controls.Add(this.lB_pass);
            this.Controls.Add(this.tB_user);
            this.Controls.Add(this.tB_pass);
            this.Controls.Add(this.bT_reg);
            this.Name = "RegistrationForm";
            this.Text = "免费注册";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
