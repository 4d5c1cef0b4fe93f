/*
 * Main window with no handlers of its own; its label, number box, button, check box and vip flag
 * are public so code outside the form can set them.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
namespace tbkey
{
    public class FrmMain : Form
    {
        public Label label9;
        public NumericUpDown numericUpDown1;
        public Button button1;
        public CheckBox checkBox1;
        public bool vip = false;

        public FrmMain()
        {
            InitializeComponent();
        }

        #region Windows 窗体设计器生成的代码
        private void InitializeComponent()
        {
            this.label9 = new Label();
            this.numericUpDown1 = new NumericUpDown();
            this.button1 = new Button();
            this.checkBox1 = new CheckBox();
            ((ISupportInitialize)(this.numericUpDown1)).BeginInit();
            this.SuspendLayout();
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new Point(12, 15);
            this.label9.Name = "label9";
            this.label9.Text = "label9";
            // 
            // numericUpDown1
            // 
            this.numericUpDown1.Location = new Point(12, 45);
            this.numericUpDown1.Name = "numericUpDown1";
            // 
            // button1
            // 
            this.button1.Location = new Point(140, 43);
            this.button1.Name = "button1";
            this.button1.Text = "button1";
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new Point(12, 80);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Text = "checkBox1";
            // 
            // FrmMain
            // 
            this.ClientSize = new Size(400, 120);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.numericUpDown1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.checkBox1);
            this.Name = "FrmMain";
            ((ISupportInitialize)(this.numericUpDown1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
