/*
 * Collects a user name and password, builds an UpLoader from the EI.config address and
 * sendGroupData, and shows the text that Upload returns. The caller must set sendGroupData before
 * OK is pressed. upLoader keeps the last instance built. Any exception, from the config or from
 * the upload, is shown and leaves the dialog open.
 */
using System;
using System.Windows.Forms;
using HATL.OfflineClient.EIWebServiceHelper;
using HATL.TaxStar.Control.Common;
using ETaxStarTaxGold3Client.Config;

namespace ETaxStarTaxGold3Client
{
    /// <summary>
    /// Logs in to the tax service and uploads the reports handed over in sendGroupData.
    /// </summary>
    public class frmLoginToEI : System.Windows.Forms.Form
    {
        public SendGroupData[] sendGroupData;
        public UpLoader upLoader;

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtusername;
        private System.Windows.Forms.TextBox txtpwd;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        public frmLoginToEI()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtusername = new System.Windows.Forms.TextBox();
            this.txtpwd = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.label1.Location = new System.Drawing.Point(20, 23);
            this.label1.Size = new System.Drawing.Size(60, 18);
            this.label1.Text = "用 户 名";
            this.label2.Location = new System.Drawing.Point(20, 53);
            this.label2.Size = new System.Drawing.Size(60, 18);
            this.label2.Text = "密    码";
            this.txtusername.Location = new System.Drawing.Point(90, 20);
            this.txtusername.Name = "txtusername";
            this.txtusername.Size = new System.Drawing.Size(160, 21);
            this.txtpwd.Location = new System.Drawing.Point(90, 50);
            this.txtpwd.Name = "txtpwd";
            this.txtpwd.PasswordChar = '*';
            this.txtpwd.Size = new System.Drawing.Size(160, 21);
            this.btnOK.Location = new System.Drawing.Point(90, 90);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 27);
            this.btnOK.Text = "确定";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(175, 90);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 27);
            this.btnCancel.Text = "取消";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(280, 130);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.label1, this.label2, this.txtusername, this.txtpwd, this.btnOK, this.btnCancel });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "frmLoginToEI";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "登录";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Uploads every report with the user name and password, then shows each report's result.
        /// A refused login shows the service's reason and the dialog stays open.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            // Both fields are trimmed here and again when passed on, so leading and trailing
            // spaces never reach the service.
            if (txtusername.Text.Trim() == "")
            {
                MessageBox.Show("请输入用户名！", "错误");
                txtusername.Focus();
                return;
            }
            if (txtpwd.Text.Trim() == "")
            {
                MessageBox.Show("请输入密码！", "错误");
                return;
            }
            try
            {
                upLoader = new UpLoader(EIConfig.GetUrl(), txtusername.Text.Trim(), txtpwd.Text.Trim(), sendGroupData);
                new DefaultShowMessage().Show(upLoader.Upload());
                // Reached only when Upload returns without throwing; setting OK closes the dialog.
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                new DefaultShowMessage().Show(ex.Message);
            }
        }
    }
}
