/*
 * A login dialog that reads the taxpayer's name and password from config\Taxpayer.config when it
 * is constructed. It closes with DialogResult.OK only when the typed password matches the
 * configured one exactly. 退出 closes it with Cancel, and a wrong password keeps it open with the
 * text selected for retyping.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace ETaxStarTaxGold3Client
{
    /// <summary>
    /// Shows the taxpayer from config\Taxpayer.config and asks for its password.
    /// </summary>
    public class frmLogin : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label labTaxpayer;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtpwd;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        private string password;

        public frmLogin()
        {
            InitializeComponent();
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine("config", "Taxpayer.config"));
            labTaxpayer.Text = doc.DocumentElement["taxpayerName"].InnerText;
            // If the taxpayerName or password element is missing, the indexer returns null and
            // construction throws.
            password = doc.DocumentElement["password"].InnerText;
        }

        private void InitializeComponent()
        {
            this.labTaxpayer = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.txtpwd = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.labTaxpayer.Location = new System.Drawing.Point(20, 20);
            this.labTaxpayer.Name = "labTaxpayer";
            this.labTaxpayer.Size = new System.Drawing.Size(260, 18);
            this.label1.Location = new System.Drawing.Point(20, 53);
            this.label1.Size = new System.Drawing.Size(60, 18);
            this.label1.Text = "密    码";
            this.txtpwd.Location = new System.Drawing.Point(90, 50);
            this.txtpwd.Name = "txtpwd";
            this.txtpwd.PasswordChar = '*';
            this.txtpwd.Size = new System.Drawing.Size(160, 21);
            this.btnOK.Location = new System.Drawing.Point(90, 90);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 27);
            this.btnOK.Text = "登录";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(175, 90);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 27);
            this.btnCancel.Text = "退出";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(300, 130);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.labTaxpayer, this.label1, this.txtpwd, this.btnOK, this.btnCancel });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "frmLogin";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "登录";
            this.ResumeLayout(false);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Empty input is rejected before the comparison, with its own message.
            if (txtpwd.Text == "")
            {
                MessageBox.Show("请输入密码！", "错误");
            }
            else if (txtpwd.Text != password)
            {
                MessageBox.Show("密码错误！", "错误");
                txtpwd.SelectAll();
            }
            else
            {
                this.DialogResult = DialogResult.OK;
            }
        }
    }
}
