/*
 * The main window loads the taxpayer fields from config\Taxpayer.config into a ReportConfiguration
 * and gives it, with a ReportTypeConfiguration, to the report screen. The 数据同步 menu opens
 * frmRequest modally. A missing element in the taxpayer file throws while the window is being
 * constructed.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using ETaxStarTaxGold3Client.Config;
using HATL.TaxStar.SBZS.Report;

namespace ETaxStarTaxGold3Client
{
    /// <summary>
    /// The main window: the report screen for the taxpayer in config\Taxpayer.config, and 数据同步.
    /// </summary>
    public class frmMain : System.Windows.Forms.Form
    {
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem mnuRequest;
        private FinancialReport financialReport1;

        public frmMain()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.mnuRequest = new System.Windows.Forms.ToolStripMenuItem();
            this.financialReport1 = new FinancialReport();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            this.mnuRequest.Name = "mnuRequest";
            this.mnuRequest.Text = "数据同步";
            this.mnuRequest.Click += new System.EventHandler(this.mnuRequest_Click);
            this.menuStrip1.Items.Add(this.mnuRequest);
            this.menuStrip1.Name = "menuStrip1";
            // The report screen binds on Load, so both configurations are set before it is added.
            this.financialReport1.ReportConfiguration = LoadReportConfiguration();
            this.financialReport1.ReportCodeConfiguration = new ReportTypeConfiguration();
            this.financialReport1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.financialReport1.Name = "financialReport1";
            this.ClientSize = new System.Drawing.Size(760, 616);
            this.Controls.Add(this.financialReport1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "财务报表";
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// All five elements must exist: for a missing one the indexer returns null and reading
        /// InnerText throws.
        /// </summary>
        private static ReportConfiguration LoadReportConfiguration()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine("config", "Taxpayer.config"));
            ReportConfiguration configuration = new ReportConfiguration();
            configuration.computerCode = doc.DocumentElement["computerCode"].InnerText;
            configuration.taxpayerName = doc.DocumentElement["taxpayerName"].InnerText;
            configuration.organizationProperty = doc.DocumentElement["organizationProperty"].InnerText;
            configuration.taxIdentifyCode = doc.DocumentElement["taxIdentifyCode"].InnerText;
            configuration.taxPaymentFoundationMode = doc.DocumentElement["taxPaymentFoundationMode"].InnerText;
            return configuration;
        }

        private void mnuRequest_Click(object sender, EventArgs e)
        {
            // Passing this as the owner makes ShowDialog block until frmRequest closes.
            new frmRequest().ShowDialog(this);
            // frmRequest's 关闭 disposes it, and then Mono leaves its owner disabled.
            Enabled = true;
        }
    }
}
