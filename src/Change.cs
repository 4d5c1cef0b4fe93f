/*
 * Password change window: the click looks up the stored password for the typed account and
 * compares it with the encrypted old entry. On a match it stores the encrypted new entry and
 * closes.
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
    public class Change : Form
    {
        private Label lB_user;
        private Label lB_old;
        private Label lB_new;
        private TextBox tB_user;
        private TextBox tB_old;
        private TextBox tB_new;
        private Button bT_change;

        public Change()
        {
            InitializeComponent();
        }

        private void bT_change_Click(object sender, EventArgs e)
        {
            // Each click opens its own connection; the finally block closes it on every path,
            // early returns included.
            SqlConnection sqlConnection = new SqlConnection("server=" + Settings.Default.SqlServer + ";database=garbedex;uid=garbedex;pwd=<DB_PASSWORD>");
            try
            {
                sqlConnection.Open();
                SqlCommand sqlCommand = new SqlCommand("select PWD from STUDENT where SID=@sid", sqlConnection);
                sqlCommand.Parameters.Add("@sid", SqlDbType.VarChar).Value = this.tB_user.Text;
                // A missing account gives null here.
                object pwd = sqlCommand.ExecuteScalar();
                if (pwd == null)
                {
                    MessageBox.Show("帐号不存在！请注册");
                    return;
                }
                // The old entry is trimmed before encrypting, as registration trimmed the password
                // it stored; the account text is used untrimmed.
                if (pwd.ToString() != MyEncrypt.Encrypt(this.tB_old.Text.Trim()))
                {
                    MessageBox.Show("密码错误！");
                    return;
                }
                // The command is reused, so @sid keeps its value and only @pwd is added.
                sqlCommand.CommandText = "update STUDENT set PWD=@pwd where SID=@sid";
                sqlCommand.Parameters.Add("@pwd", SqlDbType.VarChar).Value = MyEncrypt.Encrypt(this.tB_new.Text.Trim());
                sqlCommand.ExecuteNonQuery();
                MessageBox.Show("密码修改成功！", "提示");
                this.Close();
            }
            catch (Exception ex)
            {
                // On any error the message is shown and the window stays open.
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
            this.lB_old = new Label();
            this.lB_new = new Label();
            this.tB_user = new TextBox();
            this.tB_old = new TextBox();
            this.tB_new = new TextBox();
            this.bT_change = new Button();
            this.SuspendLayout();
            // 
            // lB_user
            // 
            this.lB_user.AutoSize = true;
            this.lB_user.Location = new Point(20, 23);
            this.lB_user.Name = "lB_user";
            this.lB_user.Text = "帐    号：";
            // 
            // lB_old
            // 
            this.lB_old.AutoSize = true;
            this.lB_old.Location = new Point(20, 53);
            this.lB_old.Name = "lB_old";
            this.lB_old.Text = "原密码：";
            // 
            // lB_new
            // 
            this.lB_new.AutoSize = true;
            this.lB_new.Location = new Point(20, 83);
            this.lB_new.Name = "lB_new";
            this.lB_new.Text = "新密码：";
            // 
            // tB_user
            // 
            this.tB_user.Location = new Point(80, 20);
            this.tB_user.Name = "tB_user";
            // 
            // tB_old
            // 
            this.tB_old.Location = new Point(80, 50);
            this.tB_old.Name = "tB_old";
            this.tB_old.PasswordChar = '*';
            // 
            // tB_new
            // 
            this.tB_new.Location = new Point(80, 80);
            this.tB_new.Name = "tB_new";
            this.tB_new.PasswordChar = '*';
            // 
            // bT_change
            // 
            this.bT_change.Location = new Point(180, 115);
            this.bT_change.Name = "bT_change";
            this.bT_change.Text = "修改";
            this.bT_change.Click += new EventHandler(this.bT_change_Click);
            // 
            // Change
            // 
            this.AcceptButton = this.bT_change;
            this.ClientSize = new Size(280, 150);
            this.Controls.Add(this.lB_user);
            this.Controls.Add(this.lB_old);
            this.Controls.Add(this.lB_new);
            this.Controls.Add(this.tB_user);
            this.Controls.Add(this.tB_old);
            this.Controls.Add(this.tB_new);
            this.Controls.Add(this.bT_change);
            this.Name = "Change";
            this.Text = "修改密码";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
