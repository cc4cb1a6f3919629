/*
 * A WinForms user control that lists the report codes a taxpayer may still add and the reports
 * already saved, and lets the user open, export or upload them. Bind drives the state:
 * BindModifyReport loads dtExistReport, then the add filter in _rowFilter is built from the
 * configured codes minus those ReportIsExist finds, and BindAddReport applies that filter to the
 * code table. This order matters because ReportIsExist reads dtExistReport. Add and modify open a
 * report through UserControlHelper and then call Bind again to refresh both lists. Export and
 * upload work on the checked list items, whose Tag holds a saved file name; each file is
 * decompressed into a DataSet and checked before one merged file is written or the groups are
 * handed to the login dialog.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using HATL.TaxStar.Control.UIControls;
using HATL.OfflineClient.EIWebServiceHelper;
using System.Collections.Generic;
using ETaxStarTaxGold3Client.DataHelper;
using ETaxStarTaxGold3Client.Util;
using ETaxStarTaxGold3Client.Config;
using HATL.TaxStar.SBZS.Report;

namespace ETaxStarTaxGold3Client
{
	public class FinancialReport : System.Windows.Forms.UserControl
	{
        /// <summary>
        /// Designer container; Dispose releases it when it is not null.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Passed as the second argument to GetExistReportCodeTable in BindModifyReport, so set it
        /// before the control loads.
        /// </summary>
        internal string minTime
        {
            get { return _minTime; }
            set { _minTime = value; }
        }
        private string _minTime;

        /// <summary>
        /// DataView filter text rebuilt on each Bind. It starts as "1=2 OR" so the expression stays
        /// valid when no code is appended, because 1=2 matches no row. BindAddReport wraps it in
        /// parentheses.
        /// </summary>
        private string _rowFilter;

        /// <summary>
        /// Saved reports for the configured codes, with the 23Z codes filtered out of its
        /// DefaultView. That view feeds cobModify, listView1 and ReportIsExist. The field is null
        /// until BindModifyReport runs.
        /// </summary>
        private System.Data.DataTable dtExistReport = null;

        /// <summary>
        /// Supplies the ZD_ZLZJZL code table that BindAddReport filters.
        /// </summary>
        private CodeTableHelper codeTableHelper = new CodeTableHelper();

        //新版
        private static readonly string[] Quarter_Report_CodesNew = { "2781", "2782", "2783", "2784", "2785", "2786", "2787", "2788", "2789", "2790" };
        /// <summary>
        /// HaveYearStartTableNew matches this list; button1_Click rejects these codes when ND is
        /// below 2013. Quarter_Report_CodesNew, used by IsQuarterReportNew, is rejected below 2014.
        /// </summary>
        private static readonly string[] Have_YearStart_Report_CodesNew = { "2761", "2762", "2763", "2764", "2765", "2766", "2767", "2768", "2769", "2770", "2771", "2772", "2773", "2774", "2775", "2776", "2777", "2778", "2779", "2780" };

        //旧版
        //允许填报的旧版财务报表
        private static readonly string[] FinaReportOldCodes = { "2740", "2741", "2744", "2745", "2746", "2747", "2748", "2749", "2713", "2714", "2715", "2717", "2718", "2719", "2720" };
        //旧版季度报表
        private static readonly string[] Quarter_Report_Codes = { "2740", "2741", "2744", "2745", "2746", "2747", "2748", "2749" };
        //小企业会计准则-查帐征收是否具有年初数
        private static readonly string[] Have_YearStart_Report_Codes = {"2711","2712","2713","2714","2715","2717","2718","2719","2720","2721","2722","2723","2724"};

        private System.Windows.Forms.Label label1;
        private HATL.TaxStar.Control.UIControls.Label labRegistType;
        private HATL.TaxStar.Control.UIControls.ComboBoxNotInput cobAdd;
        private HATL.TaxStar.Control.UIControls.Button btnAdd;
        private HATL.TaxStar.Control.UIControls.Button btnModify;
        private HATL.TaxStar.Control.UIControls.Label label3;
        private HATL.TaxStar.Control.UIControls.ComboBoxNotInput cobModify;
        private HATL.TaxStar.Control.UIControls.Button button1;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.PictureBox pictureBox1;
        private HATL.TaxStar.Control.UIControls.Button btnPrint;
        private HATL.TaxStar.Control.UIControls.Button btnSend;
        private HATL.TaxStar.Control.UIControls.Button button2;

        /// <summary>
        /// A single dialog instance is reused for every upload. Because of this, btnSend_Click
        /// replaces its sendGroupData only when no uploader exists or the last upload has finished.
        /// </summary>
        frmLoginToEI loginToEI = new frmLoginToEI();

        /// <summary>
        /// Supplies the computer code, taxpayer name, organization property, tax identify code and
        /// payment mode to the report helper and to ShowReport.
        /// </summary>
        private ReportConfiguration reportConfiguration = null;

        public FinancialReport()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        public ReportConfiguration ReportConfiguration
        {
            get { return reportConfiguration; }
            set { reportConfiguration = value; }
        }
        /// <summary>
        /// Gives the codes for this view through GetZldm, the report helper used to read and list
        /// reports, and AllowExist, which decides whether a saved code can be added again.
        /// </summary>
        private IReportCodeConfiguration reportCodeConfiguration = null;

        public IReportCodeConfiguration ReportCodeConfiguration
        {
            get { return reportCodeConfiguration; }
            set { reportCodeConfiguration = value; }
        }

        /// <summary>
        /// Example: GetZldm returns {"2761","2762"} and 2762 is already saved. The filter becomes
        /// "1=2 OR ZLZJZL_DM ='2761' OR", and trimming the last two characters leaves "1=2 OR
        /// ZLZJZL_DM ='2761' ". Any exception is shown as a message, and the lists may then be only
        /// partly rebound.
        /// </summary>
        public void Bind()
        {
            try
            {
                // This must run first: it reloads dtExistReport, which ReportIsExist reads in the
                // loop below.
                BindModifyReport();
                // Reset on every call so that repeated Binds after an add or modify don't pile up
                // clauses.
                _rowFilter = "1=2 OR";
                // With no configured codes the excel export button is hidden; otherwise its label
                // is set.
                if (reportCodeConfiguration.GetZldm(reportConfiguration).Length < 1)
                {
                    this.btnPrint.Visible = false;
                }
                else if (reportCodeConfiguration.GetZldm(reportConfiguration)[0].StartsWith("3"))
                {
                    this.btnPrint.Text = "导出excel(&P)";
                }
                else
                {
                    this.btnPrint.Text = "导出excel(&P)";
                }

                // Each configured code that ReportIsExist doesn't find adds one OR clause.
                for (int i = 0; i < reportCodeConfiguration.GetZldm(reportConfiguration).Length; i++)
                {
                    if (!ReportIsExist(reportCodeConfiguration.GetZldm(reportConfiguration)[i]))
                        _rowFilter += " ZLZJZL_DM ='" + reportCodeConfiguration.GetZldm(reportConfiguration)[i] + "' OR";
                }
                // Drops the trailing "OR". With no clauses this leaves "1=2 ", which matches
                // nothing, so BindAddReport disables btnAdd.
                _rowFilter = _rowFilter.Substring(0, _rowFilter.Length - 2);
                BindAddReport();
            }
            catch (Exception ex)
            {
                new HATL.TaxStar.Control.Common.DefaultShowMessage().Show(ex.Message);
            }
        }

        /// <summary>
        /// 判断报表是否存在，存在则不允许添加
        /// </summary>
        /// <param name="zldm"></param>
        /// <returns></returns>
        private bool ReportIsExist(string zldm)
        {
            // When AllowExist is true, every code stays addable. Otherwise it does a linear scan
            // of the filtered view. Rows hidden by the 23Z filter never block a code.
            if (reportCodeConfiguration.AllowExist())
                return false;
            else
            {
                for (int i = 0; i < dtExistReport.DefaultView.Count; i++)
                {
                    if (zldm == dtExistReport.DefaultView[i]["ZLZJZL_DM"].ToString())
                    {
                        return true;
                    }
                }
                return false;

            }
        }

        /// <summary>
        /// Binds both lists on load. The upload button shows only when EIConfig.HaveEI returns
        /// true.
        /// </summary>
        private void FinancialReport_Load(object sender, System.EventArgs e)
        {
            Bind();
            btnSend.Visible = EIConfig.HaveEI();
        }

        private void BindAddReport()
        {
            // Filters the ZD_ZLZJZL code table by the OR chain from Bind. The parentheses make the
            // AND with the 23Z exclusion apply to the whole chain rather than only its last
            // clause.
            System.Data.DataTable dt = codeTableHelper.GetCodeTable("ZD_ZLZJZL");
            _rowFilter = "(" + _rowFilter + ")";
            dt.DefaultView.RowFilter = _rowFilter + @" AND ZLZJZL_DM  NOT IN ('23Z1','23Z2','23Z3','23Z4','23Z5','23Z6')";
            // btnAdd is enabled only when at least one code remains after filtering.
            if (dt.DefaultView.Count < 1)
            {
                this.btnAdd.Enabled = false;
            }
            else
            {
                this.btnAdd.Enabled = true;
            }
            
            // The combo binds to the filtered view, so SelectedValue is a ZLZJZL_DM code and the
            // text is its ZLZJZL_MC name.
            cobAdd.DataSource = dt.DefaultView;
            
            cobAdd.ValueMember = "ZLZJZL_DM";
            cobAdd.DisplayMember = "ZLZJZL_MC";
        }

        private void BindModifyReport()
        {
            // Loads saved reports for the configured codes and minTime. The modify and FR export
            // buttons are enabled only when the filtered view has rows.
            dtExistReport = reportCodeConfiguration.GetReportHelper().GetExistReportCodeTable(reportCodeConfiguration.GetZldm(reportConfiguration), _minTime);
            dtExistReport.DefaultView.RowFilter = @"ZLZJZL_DM  NOT IN ('23Z1','23Z2','23Z3','23Z4','23Z5','23Z6')";
            if (dtExistReport.DefaultView.Count < 1)
            {
                this.btnModify.Enabled = false;
                this.button1.Enabled = false;
            }
            else
            {
                this.btnModify.Enabled = true;
                this.button1.Enabled = true;
            }

            // The value is the saved FILENAME. The modify, excel export and selection-change
            // handlers pass it to GetExistData to load the report.
            cobModify.DataSource = dtExistReport.DefaultView;
            cobModify.ValueMember = "FILENAME";
            cobModify.DisplayMember = "ZLZJZL_MC";

            // The list is rebuilt from the same filtered view, so item i matches view row i. Its
            // Tag holds the FILENAME that export and upload decompress.
            listView1.Items.Clear();
            for (int i = 0; i < dtExistReport.DefaultView.Count; i++)
            {
                listView1.Items.Add(dtExistReport.DefaultView[i]["ZLZJZL_MC"].ToString());
                listView1.Items[i].Tag = dtExistReport.DefaultView[i]["FILENAME"].ToString();
            }
        }

        #region Windows 窗体设计器生成的代码
        /// <summary> 
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FinancialReport));
            this.label1 = new System.Windows.Forms.Label();
            this.labRegistType = new HATL.TaxStar.Control.UIControls.Label();
            this.cobAdd = new HATL.TaxStar.Control.UIControls.ComboBoxNotInput();
            this.btnAdd = new HATL.TaxStar.Control.UIControls.Button();
            this.btnModify = new HATL.TaxStar.Control.UIControls.Button();
            this.label3 = new HATL.TaxStar.Control.UIControls.Label();
            this.cobModify = new HATL.TaxStar.Control.UIControls.ComboBoxNotInput();
            this.button1 = new HATL.TaxStar.Control.UIControls.Button();
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.label4 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.btnPrint = new HATL.TaxStar.Control.UIControls.Button();
            this.btnSend = new HATL.TaxStar.Control.UIControls.Button();
            this.button2 = new HATL.TaxStar.Control.UIControls.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Image = ((System.Drawing.Image)(resources.GetObject("label1.Image")));
            this.label1.Location = new System.Drawing.Point(16, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(528, 23);
            this.label1.TabIndex = 2;
            this.label1.Text = "新增";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labRegistType
            // 
            this.labRegistType.Location = new System.Drawing.Point(24, 56);
            this.labRegistType.Name = "labRegistType";
            this.labRegistType.Size = new System.Drawing.Size(144, 22);
            this.labRegistType.StarMark = false;
            this.labRegistType.TabIndex = 35;
            this.labRegistType.Text = "请选择要添加的报表：";
            this.labRegistType.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labRegistType.Value = "请选择要添加的报表：";
            // 
            // cobAdd
            // 
            this.cobAdd.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.cobAdd.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cobAdd.Location = new System.Drawing.Point(176, 56);
            this.cobAdd.Name = "cobAdd";
            this.cobAdd.SelectedValue = "";
            this.cobAdd.Size = new System.Drawing.Size(240, 22);
            this.cobAdd.TabIndex = 34;
            this.cobAdd.Value = "";
            // 
            // btnAdd
            // 
            this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAdd.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnAdd.Location = new System.Drawing.Point(456, 56);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(80, 22);
            this.btnAdd.TabIndex = 82;
            this.btnAdd.Text = "添加(&A)";
            this.btnAdd.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnAdd.Value = "添加(&A)";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnModify
            // 
            this.btnModify.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnModify.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnModify.Location = new System.Drawing.Point(456, 146);
            this.btnModify.Name = "btnModify";
            this.btnModify.Size = new System.Drawing.Size(87, 22);
            this.btnModify.TabIndex = 87;
            this.btnModify.Text = "修改(&M)";
            this.btnModify.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnModify.Value = "修改(&M)";
            this.btnModify.Click += new System.EventHandler(this.btnModify_Click);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(24, 146);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(144, 22);
            this.label3.StarMark = false;
            this.label3.TabIndex = 86;
            this.label3.Text = "请选择要修改的报表：";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label3.Value = "请选择要修改的报表：";
            // 
            // cobModify
            // 
            this.cobModify.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.cobModify.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cobModify.Location = new System.Drawing.Point(176, 146);
            this.cobModify.Name = "cobModify";
            this.cobModify.SelectedValue = "";
            this.cobModify.Size = new System.Drawing.Size(240, 22);
            this.cobModify.TabIndex = 85;
            this.cobModify.Value = "";
            this.cobModify.SelectedIndexChanged += new System.EventHandler(this.cobModify_SelectedIndexChanged);
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button1.Location = new System.Drawing.Point(456, 256);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(80, 22);
            this.button1.TabIndex = 92;
            this.button1.Text = "导出FR(&E)";
            this.button1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.button1.Value = "导出FR(&E)";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // listView1
            // 
            this.listView1.BackColor = System.Drawing.Color.White;
            this.listView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listView1.CheckBoxes = true;
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listView1.Location = new System.Drawing.Point(24, 226);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(392, 200);
            this.listView1.TabIndex = 93;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Width = 350;
            // 
            // label4
            // 
            this.label4.Image = ((System.Drawing.Image)(resources.GetObject("label4.Image")));
            this.label4.Location = new System.Drawing.Point(16, 106);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(528, 23);
            this.label4.TabIndex = 94;
            this.label4.Text = "修改";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label2
            // 
            this.label2.Image = ((System.Drawing.Image)(resources.GetObject("label2.Image")));
            this.label2.Location = new System.Drawing.Point(16, 196);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(528, 23);
            this.label2.TabIndex = 95;
            this.label2.Text = "导出";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox1.BackgroundImage")));
            this.pictureBox1.Location = new System.Drawing.Point(436, 342);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(299, 222);
            this.pictureBox1.TabIndex = 96;
            this.pictureBox1.TabStop = false;
            // 
            // btnPrint
            // 
            this.btnPrint.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnPrint.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnPrint.Location = new System.Drawing.Point(456, 173);
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.Size = new System.Drawing.Size(87, 22);
            this.btnPrint.TabIndex = 97;
            this.btnPrint.Text = "导出excel(&P)";
            this.btnPrint.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnPrint.Value = "导出excel(&P)";
            this.btnPrint.Visible = false;
            this.btnPrint.Click += new System.EventHandler(this.btnPrint_Click);
            // 
            // btnSend
            // 
            this.btnSend.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSend.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSend.Location = new System.Drawing.Point(456, 284);
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new System.Drawing.Size(80, 22);
            this.btnSend.TabIndex = 98;
            this.btnSend.Text = "上传(&U)";
            this.btnSend.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnSend.Value = "上传(&U)";
            this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
            // 
            // button2
            // 
            this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button2.Location = new System.Drawing.Point(456, 228);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(80, 22);
            this.button2.TabIndex = 99;
            this.button2.Text = "导出(E)";
            this.button2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.button2.Value = "导出(E)";
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // FinancialReport
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.button2);
            this.Controls.Add(this.btnSend);
            this.Controls.Add(this.btnPrint);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.btnModify);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cobModify);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.labRegistType);
            this.Controls.Add(this.cobAdd);
            this.Controls.Add(this.label1);
            this.Name = "FinancialReport";
            this.Size = new System.Drawing.Size(760, 592);
            this.Load += new System.EventHandler(this.FinancialReport_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Does nothing when no code is selected. It builds fresh report data through GetData with
        /// the taxpayer fields and opens it under a new GUID with the last flag false. Bind then
        /// refreshes both lists, so the code leaves the add list unless AllowExist is true.
        /// </summary>
        private void btnAdd_Click(object sender, System.EventArgs e)
        {
            if (cobAdd.SelectedValue == null || cobAdd.SelectedValue == "")
                return;
            try
            {
                string zlzjzldm = cobAdd.SelectedValue;
                new UserControlHelper().ShowReport(zlzjzldm, reportCodeConfiguration.GetReportHelper().GetData(zlzjzldm, cobAdd.SelectedText, reportConfiguration.computerCode, reportConfiguration.taxpayerName, reportConfiguration.organizationProperty, ReportConfiguration.taxIdentifyCode), cobAdd.SelectedText, FileHelper.GetNewGuidString(), reportConfiguration.taxPaymentFoundationMode, false);
                Bind();
            }
            catch (Exception ex)
            {
                new HATL.TaxStar.Control.Common.DefaultShowMessage().Show(ex.Message);
            }
        }

        /// <summary>
        /// Loads the saved report by its file name and takes the code from the first COMMON row. It
        /// reopens the report under the GUID parsed from that file name with the last flag true. An
        /// empty COMMON table throws and the error is shown as a message.
        /// </summary>
        private void btnModify_Click(object sender, System.EventArgs e)
        {
            if (cobModify.SelectedValue == null || cobModify.SelectedValue == "")
                return;
            try
            {
                System.Data.DataSet dsReport = reportCodeConfiguration.GetReportHelper().GetExistData(cobModify.SelectedValue, reportConfiguration.computerCode, reportConfiguration.taxpayerName);
                var ZLZJZL_DM = dsReport.Tables["COMMON"].Rows[0]["ZLZJZL_DM"].ToString();
                new UserControlHelper().ShowReport(ZLZJZL_DM, dsReport, cobModify.SelectedText, FileHelper.ParseFileNameToGuid(cobModify.SelectedValue), reportConfiguration.taxPaymentFoundationMode, true);
                Bind();
            }
            catch (Exception ex)
            {
                new HATL.TaxStar.Control.Common.DefaultShowMessage().Show(ex.Message);
            }

        }

        /// <summary>
        /// FR export runs in two passes. First, every checked file is read and checked against the
        /// year rules. Then, after the save dialog, the files are read again, tagged and merged
        /// into one compressed file.
        /// </summary>
        private void button1_Click(object sender, System.EventArgs e)
        {
            if (listView1.CheckedItems.Count < 1)
            {
                new HATL.TaxStar.Control.Common.DefaultShowMessage().Show("请先选择要导出的报表");
                return;
            }

            // All checked reports must pass the filing-year rules before the save dialog opens.
            // The first failure shows a message and nothing is exported; a report that cannot be
            // read, or an ND that is not a number, shows 导出失败 with the reason. Tables["common"]
            // finds the "COMMON" table because DataSet table lookup falls back to a
            // case-insensitive match.
            try
            {
                for (int i = 0; i < listView1.CheckedItems.Count; i++)
                {
                    var ds = HATL.Common.DataTransformer.Compresser.DecompressFileToDataSet(listView1.CheckedItems[i].Tag.ToString());
                    string zlzjzldm = ds.Tables["COMMON"].Rows[0]["ZLZJZL_DM"].ToString();

                    // isFinaReportOldYearCodes matches Have_YearStart_Report_Codes, not
                    // FinaReportOldCodes. Example: code 2713 with ND 2013 fails this check,
                    // because 2013 is not below 2013.
                    if (isFinaReportOldYearCodes(zlzjzldm))
                    {
                        if (!(Convert.ToInt16(ds.Tables["common"].Rows[0]["ND"].ToString()) < 2013))
                        {
                            new HATL.TaxStar.Control.Common.DefaultShowMessage().Show("旧版年度财务报表只能申报2012及以前年度，填写2013年度及以后的请使用新版的财务报表");
                            return;
                        }
                    }

                    // For old quarterly codes, ND must be below 2014. For example, ND 2013 passes
                    // and ND 2014 is stopped.
                    if (isFinaReportOldJdCodes(zlzjzldm))
                    {
                        if (!(Convert.ToInt16(ds.Tables["common"].Rows[0]["ND"].ToString()) < 2014))
                        {
                            new HATL.TaxStar.Control.Common.DefaultShowMessage().Show("旧版季度财务报表只能申报2013及以前年度，填写2014年度及以后的请使用新版的财务报表");
                            return;
                        }
                    }


                    // The new annual codes need ND of 2013 or later.
                    if (HaveYearStartTableNew(zlzjzldm))
                    {
                        if (Convert.ToInt16(ds.Tables["common"].Rows[0]["ND"].ToString()) < 2013)
                        {
                            new HATL.TaxStar.Control.Common.DefaultShowMessage().Show("新版财务报表只能申报大于等于2013年度，填写以前年度财务报表的请使用旧版的财务报表");
                            return;
                        }
                    }

                    // The new quarterly codes need ND of 2014 or later.
                    if (IsQuarterReportNew(zlzjzldm))
                    {
                        if (Convert.ToInt16(ds.Tables["common"].Rows[0]["ND"].ToString()) < 2014)
                        {
                            new HATL.TaxStar.Control.Common.DefaultShowMessage().Show("新版财务报表季报只能申报大于等于2014年度，填写以前季度财务报表的请使用旧版的财务报表");
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                new HATL.TaxStar.Control.Common.DefaultShowMessage().Show("导出失败" + ex.Message);
                return;
            }

            // Restored after the dialog because the save dialog can change the process working
            // directory, which would break relative paths used elsewhere.
            string startupPath = Environment.CurrentDirectory;

            try
            {
                SaveFileDialog fd = new SaveFileDialog();
                fd.AddExtension = true;
                fd.DefaultExt = "fr";
                fd.Filter = "导出报表文件(*.fr)|*.fr|所有文件(*.*)|*.*";
                if (fd.ShowDialog() == DialogResult.OK)
                {
                    System.Data.DataSet dstotal = new System.Data.DataSet();
                    System.Collections.Hashtable ht = new System.Collections.Hashtable();
                    for (int i = 0; i < listView1.CheckedItems.Count; i++)
                    {
                        var ds = HATL.Common.DataTransformer.Compresser.DecompressFileToDataSet(listView1.CheckedItems[i].Tag.ToString());
                        string zlzjzldm = ds.Tables["COMMON"].Rows[0]["ZLZJZL_DM"].ToString();

                        // Codes starting with "3", and 2356 and 2357, may appear only once per
                        // export. A second copy throws before anything is written, and the catch
                        // reports it as an export failure.
                        if (zlzjzldm.Substring(0, 1) == "3" || zlzjzldm == "2356" || zlzjzldm == "2357")
                        {
                            if (ht.Contains(zlzjzldm))
                            {
                                throw new ApplicationException("相同报表每次只能导出一个");
                            }
                            ht[zlzjzldm] = "";
                        }

                        // Every row of every table from one source file gets the same GUID in
                        // TEMPID. This keeps rows from different files apart after Merge combines
                        // tables of the same name.
                        string tempId = System.Guid.NewGuid().ToString("N");
                        for (int j = 0; j < ds.Tables.Count; j++)
                        {
                            ds.Tables[j].Columns.Add("TEMPID");
                            for (int k = 0; k < ds.Tables[j].Rows.Count; k++)
                            {
                                ds.Tables[j].Rows[k]["TEMPID"] = tempId;
                            }
                        }
                        dstotal.Merge(ds);
                    }
                    // The merged COMMON table must pass the filing-type check. A throw there
                    // aborts the export with a failure message.
                    FilingReportTypeConfiguration.GetInstance().Check(dstotal.Tables["COMMON"]);
                    // SB_SBZL is left out of the written set. The merged DataSet is stored as
                    // emport.xml inside the chosen file.
                    dstotal.Tables.Remove("SB_SBZL");
                    HATL.Common.DataTransformer.Compresser.CompressDataSetToFile(fd.FileName, "emport.xml", dstotal);
                    new HATL.TaxStar.Control.Common.DefaultShowMessage().Show("导出成功");
                }
            }
            catch (Exception ex)
            {
                new HATL.TaxStar.Control.Common.DefaultShowMessage().Show("导出失败" + ex.Message);
            }

            Environment.CurrentDirectory = startupPath;
        }

        /// <summary>
        /// Linear match against Have_YearStart_Report_CodesNew. Any other string, including null,
        /// returns false.
        /// </summary>
        public bool HaveYearStartTableNew(string zlzjzldm)
        {
            for (int i = 0; i < Have_YearStart_Report_CodesNew.Length; i++)
            {
                if (zlzjzldm == Have_YearStart_Report_CodesNew[i])
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Linear match against Quarter_Report_CodesNew. Unmatched codes return false.
        /// </summary>
        public bool IsQuarterReportNew(string zlzjzldm)
        {
            for (int i = 0; i < Quarter_Report_CodesNew.Length; i++)
            {
                if (zlzjzldm == Quarter_Report_CodesNew[i])
                    return true;
            }
            return false;
        }



        /// <summary>
        /// Reloads the selected saved report. Codes starting with "3", and 2356 and 2357, have
        /// their codes turned into names by Code2Name and go to Excel; all others go to Word. The
        /// button is visible only when cobModify_SelectedIndexChanged has shown it.
        /// </summary>
        private void btnPrint_Click(object sender, System.EventArgs e)
        {
            if (cobModify.SelectedValue == null || cobModify.SelectedValue == "")
                return;
            try
            {
                System.Data.DataSet dsReport = reportCodeConfiguration.GetReportHelper().GetExistData(cobModify.SelectedValue, reportConfiguration.computerCode, reportConfiguration.taxpayerName);
                var ZLZJZL_DM = dsReport.Tables["COMMON"].Rows[0]["ZLZJZL_DM"].ToString();
                if (ZLZJZL_DM.StartsWith("3") || ZLZJZL_DM == "2356" || ZLZJZL_DM == "2357")
                {
                    CodeToNameHelper help = new CodeToNameHelper();
                    dsReport = help.Code2Name(dsReport);
                    Printer.PrintToExcel(ZLZJZL_DM, dsReport);
                }
                else
                {
                    Printer.PrintToWord(ZLZJZL_DM, dsReport);
                }

            }
            catch (Exception ex)
            {
                new HATL.TaxStar.Control.Common.DefaultShowMessage().Show(ex.ToString());
            }
        }

        /// <summary>
        /// Linear match against FinaReportOldCodes.
        /// </summary>
        public bool isFinaReportOldCodes(string zlzjzldm)
        {
            for (int i = 0; i < FinaReportOldCodes.Length; i++)
            {
                if (zlzjzldm == FinaReportOldCodes[i])
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Matches Have_YearStart_Report_Codes. button1_Click uses it to allow these codes only for
        /// ND below 2013.
        /// </summary>
        public bool isFinaReportOldYearCodes(string zlzjzldm)
        {
            for (int i = 0; i < Have_YearStart_Report_Codes.Length; i++)
            {
                if (zlzjzldm == Have_YearStart_Report_Codes[i])
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Matches Quarter_Report_Codes. button1_Click uses it to allow these codes only for ND
        /// below 2014.
        /// </summary>
        public bool isFinaReportOldJdCodes(string zlzjzldm)
        {
            for (int i = 0; i < Quarter_Report_Codes.Length; i++)
            {
                if (zlzjzldm == Quarter_Report_Codes[i])
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Upload needs at least one checked report. BuildGroupData throws on duplicates, and those
        /// errors are shown as messages.
        /// </summary>
        private void btnSend_Click(object sender, System.EventArgs e)
        {
            if (listView1.CheckedItems.Count < 1)
            {
                new HATL.TaxStar.Control.Common.DefaultShowMessage().Show("请先选择要上传的报表");
                return;
            }
            try
            {
                HATL.OfflineClient.EIWebServiceHelper.SendGroupData[] sendGroupData = BuildGroupData();
                string[] zlzjzldms = new string[sendGroupData.Length];
                for (int i = 0; i < sendGroupData.Length; i++)
                {
                    zlzjzldms[i] = sendGroupData[i].ReportCode;
                }
                // If 33Q1 is checked, 33YH, 33YG and 33Q2 must also be checked. For example,
                // {33Q1, 33YH} lacks 33YG, so a message is shown and nothing is uploaded. getIndex
                // is reused for the 33YH lookup.
                int getIndex = Array.IndexOf(zlzjzldms, "33Q1");
                if (getIndex != -1)
                {
                    getIndex = Array.IndexOf(zlzjzldms, "33YH");
                    int getIndex1 = Array.IndexOf(zlzjzldms, "33YG");
                    int getIndex2 = Array.IndexOf(zlzjzldms, "33Q2");
                    if (getIndex == -1 || getIndex1 == -1 || getIndex2 == -1)
                    {
                        new HATL.TaxStar.Control.Common.DefaultShowMessage().Show("中华人民共和国企业所得税年度纳税申报表（A类）必须同企业基础信息表，企业所得税年度纳税申报表封面，企业所得税年度纳税申报表填报表单一起上传");
                        return;
                    }
                }
                // The filing-type check runs on the code list and can throw, which stops the
                // upload.
                FilingReportTypeConfiguration.GetInstance().Check(zlzjzldms);

                // While an earlier upload is still running, the dialog reopens with its old data
                // and the new selection is not applied.
                if (this.loginToEI.upLoader == null || this.loginToEI.upLoader.overFlag)
                {
                    this.loginToEI.sendGroupData = sendGroupData;
                }
                this.loginToEI.ShowDialog();
            }
            catch (Exception ex)
            {
                new HATL.TaxStar.Control.Common.DefaultShowMessage().Show(ex.Message);
            }
        }

        //判断是否MIS软件产品
        private bool IsME()
        {
            // Splits mdstrs on commas and trims each name. It returns true as soon as any of those
            // files exists in the application startup folder.
            string[] arMDs = this.mdstrs.Split(new char[] { ',' });
            foreach (string s in arMDs)
            {
                if (System.IO.File.Exists(Application.StartupPath + @"\" + s.Trim()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Comma-separated file names that IsME looks for.
        /// </summary>
        private string mdstrs = "Auto.dll,AutoUpdate.dll,bakdb.mdb,BLL.dll,BSE.Windows.Forms.dll,Cold.dll,CustomEval.dll,DAL.dll,DataConvert.mdb,ds.xml,DumpModel.mdb,Entity.dll,FarPoint.CalcEngine.dll,FarPoint.Excel.dll,FarPoint.PluginCalendar.WinForms.dll,FarPoint.Win.Chart.dll,FarPoint.Win.dll,FarPoint.Win.Spread.Design.dll,FarPoint.Win.Spread.dll,House.xml,IncomeTax.exe,IncomeTax.exe.config,Lib.dll,Microsoft.Vbe.Interop.dll,MozBar.dll,mscoree.dll,Rar.exe,ReportOutOption.ini,SE.dll,sjcj.dll,ttf16.ocx,Utility.dll,WeifenLuo.WinFormsUI.Docking.dll,xietong.ico,ye.xml";

        /// <summary>
        /// Builds one group per checked item in list order, holding the first COMMON row's code,
        /// the item text and the decompressed DataSet. It uses the same one-copy rule as FR export:
        /// a second code starting with "3", or a second 2356 or 2357, throws and cancels the
        /// upload.
        /// </summary>
        private HATL.OfflineClient.EIWebServiceHelper.SendGroupData[] BuildGroupData()
        {
            HATL.OfflineClient.EIWebServiceHelper.SendGroupData[] sendGroupData = new HATL.OfflineClient.EIWebServiceHelper.SendGroupData[listView1.CheckedItems.Count];
            System.Collections.Hashtable ht = new System.Collections.Hashtable();
            for (int i = 0; i < listView1.CheckedItems.Count; i++)
            {

                var ds = HATL.Common.DataTransformer.Compresser.DecompressFileToDataSet(listView1.CheckedItems[i].Tag.ToString());
                sendGroupData[i] = new HATL.OfflineClient.EIWebServiceHelper.SendGroupData(ds.Tables["COMMON"].Rows[0]["ZLZJZL_DM"].ToString(), listView1.CheckedItems[i].Text, ds);
                string zlzjzldm = ds.Tables["COMMON"].Rows[0]["ZLZJZL_DM"].ToString();

                if (zlzjzldm.Substring(0, 1) == "3" || zlzjzldm == "2356" || zlzjzldm == "2357")
                {
                    if (ht.Contains(zlzjzldm))
                    {
                        throw new ApplicationException("相同报表每次只能导出一个");
                    }
                    ht[zlzjzldm] = "";
                }
            }
            return sendGroupData;
        }

        /// <summary>
        /// Reloads the newly selected saved report on each selection change. The excel export
        /// button is shown only for codes 33G3, 3213 and 33G1. Load errors are shown with the full
        /// exception text.
        /// </summary>
        private void cobModify_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                System.Data.DataSet dsReport = reportCodeConfiguration.GetReportHelper().GetExistData(cobModify.SelectedValue, reportConfiguration.computerCode, reportConfiguration.taxpayerName);
                var ZLZJZL_DM = dsReport.Tables["COMMON"].Rows[0]["ZLZJZL_DM"].ToString();

                //扣缴个人所得税报告表，税源明细表导出excel功能增加
                if ("33G3" == ZLZJZL_DM || "3213" == ZLZJZL_DM || "33G1"==ZLZJZL_DM)//如果是扣缴个人所得税表（明细） || 扣缴个人所得税报告表  || 税源明细表
                {
                    this.btnPrint.Visible = true;
                }
                else
                {
                    this.btnPrint.Visible = false;
                }
            }
            catch (Exception ex)
            {
                new HATL.TaxStar.Control.Common.DefaultShowMessage().Show(ex.ToString());
            }
        }

        /// <summary>
        /// Zip export processes the checked reports in order. It stops at the first file whose
        /// COMMON table has more than one row or whose code isn't 33G3, and files already handled
        /// stay exported. Because 33G3 starts with "3", each accepted report goes through Code2Name
        /// and PrintToZip.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            if (listView1.CheckedItems.Count < 1)
            {
                new HATL.TaxStar.Control.Common.DefaultShowMessage().Show("请先选择要导出的报表");
                return;
            }

            try
            {
                for (int i = 0; i < listView1.CheckedItems.Count; i++)
                {
                    var ds = HATL.Common.DataTransformer.Compresser.DecompressFileToDataSet(listView1.CheckedItems[i].Tag.ToString());
                    if (ds.Tables["COMMON"].Rows.Count > 1)
                    {
                        new HATL.TaxStar.Control.Common.DefaultShowMessage().Show("目前只支持扣缴个人所得税报告表的压缩文件导出！");
                        return;
                    }
                    string zlzjzldm = ds.Tables["COMMON"].Rows[0]["ZLZJZL_DM"].ToString();
                    if (zlzjzldm != "33G3")
                    {
                        new HATL.TaxStar.Control.Common.DefaultShowMessage().Show("目前只支持扣缴个人所得税报告表的压缩文件导出！");
                        return;
                    }
                    if (zlzjzldm.StartsWith("3") || zlzjzldm == "2356" || zlzjzldm == "2357")
                    {
                        CodeToNameHelper help = new CodeToNameHelper();
                        ds = help.Code2Name(ds);
                        Printer.PrintToZip(zlzjzldm, ds);
                    }
                    else
                    {
                        Printer.PrintToWord(zlzjzldm, ds);
                    }
                }
            }
            catch (Exception ex)
            {
                new HATL.TaxStar.Control.Common.DefaultShowMessage().Show(ex.ToString());
            }
        }
	}
}
