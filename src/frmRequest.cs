/*
 * Lets the user tick one or more tax tables, sign in with a user name and password or through one
 * of two certificate paths, and then fetch each ticked table from a web service and save it under
 * the Config folder. btnOK_Click picks the sign-in path and hands off to ExecuteWithoutCA or
 * ExecuteWithCA. Those methods walk the panel's check boxes and call SaveXML or SaveXMLWithCA once
 * per ticked table, passing a two-digit table code. The save methods send the request through
 * Sender, parse the reply with ConvertXMLToDataSet, copy the wanted grid, add an MC column, write
 * it to disk and return a display line. The fields message, isresult and Url are shared: Url must
 * be filled by the Load handler before any request, and message carries both parse errors and the
 * final text shown to the user.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Data;
using HATL.Common.OfficeHelper;
using Excel=Microsoft.Office.Interop.Excel;
using HATL.TaxStar.Control.Common;
using System.Windows.Forms.Design;
using AxHEBCASIGNCTRLLib;
using ETaxStarTaxGold3Client.Util;
using ETaxStarTaxGold3Client.Config;
using HATL.OfflineClient.EIWebServiceHelper;


namespace ETaxStarTaxGold3Client
{
    /// <summary>
    /// 数据请求
    /// </summary>
    public class frmRequest : System.Windows.Forms.Form
    {
        /// <summary>
        /// Holds every check box, text box and button. Its Controls order, fixed in
        /// InitializeComponent, is the order in which the Execute methods visit the table check
        /// boxes.
        /// </summary>
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.CheckBox chkcztd;
        private System.Windows.Forms.CheckBox chkjzy;
        private System.Windows.Forms.CheckBox chkbdc;
        private System.Windows.Forms.CheckBox chktdzzs2;
        private System.Windows.Forms.CheckBox chktdzzs1;
        private System.Windows.Forms.CheckBox chkcjjz;
        private System.Windows.Forms.CheckBox chkccs_cb;
        private System.Windows.Forms.CheckBox chkccs_cl;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtusername;
        private System.Windows.Forms.TextBox txtpwd;
        private System.Windows.Forms.Label label3;
        /// <summary>
        /// chkBJCA and chkHBCA are check boxes too, but they have no table code. The Execute loops
        /// match boxes by name, so these two are visited and skipped.
        /// </summary>
        private System.Windows.Forms.CheckBox chkBJCA;
        private System.Windows.Forms.CheckBox chkHBCA;
        /// <summary>
        /// Not built by InitializeComponent. btnOK_Click creates it afresh for each HBCA sign-in
        /// and disposes it in that handler's finally block.
        /// </summary>
        private AxHEBCASIGNCTRLLib.AxHebcaSignCtrl axHebcaSignCtrl1;
        private AxBJCASECCOMLib.AxBJCASecCOMV2 axBJCASecCOMV21;
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Shared result text. ConvertXMLToDataSet fills it by reference with the reply's return
        /// code and error text, and the Execute methods then overwrite it with the text finally
        /// shown.
        /// </summary>
        private string message = "";
        /// <summary>
        /// Set by the Execute methods when at least one table box is ticked. If it stays false,
        /// they report that no table was chosen.
        /// </summary>
        private bool isresult = false;
        /// <summary>
        /// Service address read in frmRequest_Load. It stays empty if that read fails, and every
        /// later request is then sent with an empty address.
        /// </summary>
        private string Url = "";
        /// <summary>
        /// 主构造器方法
        /// </summary>
        public frmRequest()
        {
            
            //
            // Windows 窗体设计器支持所必需的
            //
            InitializeComponent();
        }
        #region end
        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Owned components are released only on an explicit Dispose, not on the finalizer path
            // where disposing is false.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// The order of the panel1.Controls.Add calls fixes the enumeration order, so tables are
        /// fetched in the order jzy, bdc, tdzzs2, tdzzs1, cjjz, ccs_cb, ccs_cl, cztd. That order
        /// decides which of two requests writing the same file wins.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmRequest));
            this.panel1 = new System.Windows.Forms.Panel();
            this.chkjzy = new System.Windows.Forms.CheckBox();
            this.chkbdc = new System.Windows.Forms.CheckBox();
            this.chktdzzs2 = new System.Windows.Forms.CheckBox();
            this.chktdzzs1 = new System.Windows.Forms.CheckBox();
            this.chkcjjz = new System.Windows.Forms.CheckBox();
            this.chkccs_cb = new System.Windows.Forms.CheckBox();
            this.chkccs_cl = new System.Windows.Forms.CheckBox();
            this.chkcztd = new System.Windows.Forms.CheckBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.txtusername = new System.Windows.Forms.TextBox();
            this.txtpwd = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.chkBJCA = new System.Windows.Forms.CheckBox();
            this.chkHBCA = new System.Windows.Forms.CheckBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnOK);
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Controls.Add(this.chkBJCA);
            this.panel1.Controls.Add(this.chkHBCA);
            this.panel1.Controls.Add(this.chkjzy);
            this.panel1.Controls.Add(this.chkbdc);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.chktdzzs2);
            this.panel1.Controls.Add(this.txtusername);
            this.panel1.Controls.Add(this.txtpwd);
            this.panel1.Controls.Add(this.chktdzzs1);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.chkcjjz);
            this.panel1.Controls.Add(this.chkccs_cb);
            this.panel1.Controls.Add(this.chkccs_cl);
            this.panel1.Controls.Add(this.chkcztd);
            this.panel1.Location = new System.Drawing.Point(14, 12);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(424, 323);
            this.panel1.TabIndex = 0;
            // 
            // chkjzy
            // 
            this.chkjzy.AutoSize = true;
            this.chkjzy.Location = new System.Drawing.Point(25, 145);
            this.chkjzy.Name = "chkjzy";
            this.chkjzy.Size = new System.Drawing.Size(120, 16);
            this.chkjzy.TabIndex = 8;
            this.chkjzy.Text = "建筑业纳税申报表";
            this.chkjzy.UseVisualStyleBackColor = true;
            // 
            // chkbdc
            // 
            this.chkbdc.AutoSize = true;
            this.chkbdc.Location = new System.Drawing.Point(219, 145);
            this.chkbdc.Name = "chkbdc";
            this.chkbdc.Size = new System.Drawing.Size(144, 16);
            this.chkbdc.TabIndex = 7;
            this.chkbdc.Text = "销售不动产纳税申报表";
            this.chkbdc.UseVisualStyleBackColor = true;
            // 
            // chktdzzs2
            // 
            this.chktdzzs2.AutoSize = true;
            this.chktdzzs2.Location = new System.Drawing.Point(25, 106);
            this.chktdzzs2.Name = "chktdzzs2";
            this.chktdzzs2.Size = new System.Drawing.Size(168, 16);
            this.chktdzzs2.TabIndex = 6;
            this.chktdzzs2.Text = "土地增值税纳税申报表(二)";
            this.chktdzzs2.UseVisualStyleBackColor = true;
            // 
            // chktdzzs1
            // 
            this.chktdzzs1.AutoSize = true;
            this.chktdzzs1.Location = new System.Drawing.Point(219, 106);
            this.chktdzzs1.Name = "chktdzzs1";
            this.chktdzzs1.Size = new System.Drawing.Size(168, 16);
            this.chktdzzs1.TabIndex = 4;
            this.chktdzzs1.Text = "土地增值税纳税申报表(一)";
            this.chktdzzs1.UseVisualStyleBackColor = true;
            // 
            // chkcjjz
            // 
            this.chkcjjz.AutoSize = true;
            this.chkcjjz.Location = new System.Drawing.Point(219, 61);
            this.chkcjjz.Name = "chkcjjz";
            this.chkcjjz.Size = new System.Drawing.Size(168, 16);
            this.chkcjjz.TabIndex = 3;
            this.chkcjjz.Text = "从价计征房产税税源明细表";
            this.chkcjjz.UseVisualStyleBackColor = true;
            // 
            // chkccs_cb
            // 
            this.chkccs_cb.AutoSize = true;
            this.chkccs_cb.Location = new System.Drawing.Point(25, 61);
            this.chkccs_cb.Name = "chkccs_cb";
            this.chkccs_cb.Size = new System.Drawing.Size(168, 16);
            this.chkccs_cb.TabIndex = 2;
            this.chkccs_cb.Text = "车船税税源明细表（船舶）";
            this.chkccs_cb.UseVisualStyleBackColor = true;
            // 
            // chkccs_cl
            // 
            this.chkccs_cl.AutoSize = true;
            this.chkccs_cl.Location = new System.Drawing.Point(219, 18);
            this.chkccs_cl.Name = "chkccs_cl";
            this.chkccs_cl.Size = new System.Drawing.Size(168, 16);
            this.chkccs_cl.TabIndex = 1;
            this.chkccs_cl.Text = "车船税税源明细表（车辆）";
            this.chkccs_cl.UseVisualStyleBackColor = true;
            // 
            // chkcztd
            // 
            this.chkcztd.AutoSize = true;
            this.chkcztd.Location = new System.Drawing.Point(25, 18);
            this.chkcztd.Name = "chkcztd";
            this.chkcztd.Size = new System.Drawing.Size(168, 16);
            this.chkcztd.TabIndex = 0;
            this.chkcztd.Text = "城镇土地使用税税源明细表";
            this.chkcztd.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.BackColor = System.Drawing.Color.WhiteSmoke;
            this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnOK.Location = new System.Drawing.Point(254, 292);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 501;
            this.btnOK.Text = "确定";
            this.btnOK.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnOK.UseVisualStyleBackColor = false;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = System.Drawing.Color.WhiteSmoke;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancel.Location = new System.Drawing.Point(344, 292);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 502;
            this.btnCancel.Text = "关闭";
            this.btnCancel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Location = new System.Drawing.Point(76, 188);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(55, 18);
            this.label2.TabIndex = 604;
            this.label2.Text = "用 户 名";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtusername
            // 
            this.txtusername.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtusername.Location = new System.Drawing.Point(146, 184);
            this.txtusername.Name = "txtusername";
            this.txtusername.Size = new System.Drawing.Size(160, 21);
            this.txtusername.TabIndex = 601;
            // 
            // txtpwd
            // 
            this.txtpwd.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtpwd.Location = new System.Drawing.Point(146, 213);
            this.txtpwd.MaxLength = 25;
            this.txtpwd.Name = "txtpwd";
            this.txtpwd.PasswordChar = '*';
            this.txtpwd.Size = new System.Drawing.Size(160, 21);
            this.txtpwd.TabIndex = 602;
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.Location = new System.Drawing.Point(75, 217);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(55, 17);
            this.label3.TabIndex = 603;
            this.label3.Text = "密    码";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // chkBJCA
            // 
            this.chkBJCA.BackColor = System.Drawing.Color.Transparent;
            this.chkBJCA.Location = new System.Drawing.Point(205, 248);
            this.chkBJCA.Name = "chkBJCA";
            this.chkBJCA.Size = new System.Drawing.Size(115, 24);
            this.chkBJCA.TabIndex = 606;
            this.chkBJCA.Text = "使用北京CA证书";
            this.chkBJCA.UseVisualStyleBackColor = false;
            this.chkBJCA.CheckedChanged += new System.EventHandler(this.chkBJCA_CheckedChanged);
            // 
            // chkHBCA
            // 
            this.chkHBCA.BackColor = System.Drawing.Color.Transparent;
            this.chkHBCA.Location = new System.Drawing.Point(77, 248);
            this.chkHBCA.Name = "chkHBCA";
            this.chkHBCA.Size = new System.Drawing.Size(114, 24);
            this.chkHBCA.TabIndex = 605;
            this.chkHBCA.Text = "使用河北CA证书";
            this.chkHBCA.UseVisualStyleBackColor = false;
            this.chkHBCA.CheckedChanged += new System.EventHandler(this.chkHBCA_CheckedChanged);
            // 
            // frmRequest
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(453, 347);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmRequest";
            this.Text = "数据同步";
            this.Load += new System.EventHandler(this.frmRequest_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion end

        /// <summary>
        /// Chooses one of three sign-in paths from the two certificate boxes, with BJCA taking
        /// precedence, and ends in a single Execute call. Any failure before that call shows a
        /// message box and returns without fetching anything.
        /// </summary>
        private void btnOK_Click(object sender, System.EventArgs e)
        {
            String cert = "";
            String signature = "";
            // Built with argument 16. Only the HBCA path signs and sends this value; the BJCA path
            // sends values from its own login result instead.
            string randomString = new Gloser().getRandomString(16);
            String caType = "";
            ArrayList signList = new ArrayList();
            if (chkBJCA.Checked)
            { 
                //创建证书
                BJCALogIn c = new BJCALogIn();
                try
                {
                    // Login returns a list. Its first item is read as the certificate, and its
                    // second and third items are later passed as the random string and the
                    // signature.
                    signList = c.Login();
                    // If the first item is empty, cert and caType stay empty strings and are still
                    // passed to ExecuteWithCA.
                    if (signList[0].ToString() != "")
                    {
                        cert = signList[0].ToString();
                        // caType is "1" on this path and "0" on the HBCA path; GetCcsWithCA
                        // receives it unchanged.
                        caType = "1";
                    }
                }
                catch (Exception err)
                {
                    MessageBox.Show("北京CA" + err.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                finally
                {
                    // The login object is disposed whether Login succeeded or threw, and before
                    // any request is made.
                    c.Dispose();
                }
                // Runs after the finally block, so the login object is already disposed; only the
                // strings copied out of signList are used.
                ExecuteWithCA(cert, signList[1].ToString(),signList[2].ToString(), caType);
           }
            else if (chkHBCA.Checked)
       
            {
                try
                {
                    //创建证书
                    this.axHebcaSignCtrl1 = new AxHEBCASIGNCTRLLib.AxHebcaSignCtrl();
                    // The control is built at run time with BeginInit/EndInit and its saved
                    // OcxState, the way designer code does it. It gets this form as
                    // ContainingControl and is added to panel1, hidden, so the ActiveX control
                    // exists inside the form before Login is called.
                    this.axHebcaSignCtrl1.BeginInit();
                    this.axHebcaSignCtrl1.ContainingControl = this;
                    this.axHebcaSignCtrl1.Enabled = true;
                    this.axHebcaSignCtrl1.Location = new System.Drawing.Point(280, 104);
                    this.axHebcaSignCtrl1.Name = "axHebcaSignCtrl1";
                    System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmRequest));
                    // The frmRequest resources must hold an entry under the key
                    // axHebcaSignCtrl1.OcxState.
                    this.axHebcaSignCtrl1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axHebcaSignCtrl1.OcxState")));
                    this.axHebcaSignCtrl1.Size = new System.Drawing.Size(100, 50);
                    this.axHebcaSignCtrl1.Visible = false;
                    this.panel1.Controls.Add(this.axHebcaSignCtrl1);
                    this.axHebcaSignCtrl1.EndInit();
                    
                    caType = "0";
                    // Login and Sign both return 0 on success. Any other value is an error code
                    // that ErrorMessage turns into the text shown.
                    int result = axHebcaSignCtrl1.Login();

                    if (result == 0)//登录成功
                    {
                        // Signs randomString. The same string is later passed to ExecuteWithCA
                        // together with the certificate and the signature.
                        result = axHebcaSignCtrl1.Sign(randomString);
                        if (result == 0)//签名成功
                        {
                            cert = axHebcaSignCtrl1.GetCert();
                            signature = axHebcaSignCtrl1.GetSignature();
                        }
                        else
                        {
                            MessageBox.Show(axHebcaSignCtrl1.ErrorMessage(result), "错误", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            return;
                        }
                    }
                    else
                    {
                        // A failed login returns here, before Sign is attempted.
                        MessageBox.Show(axHebcaSignCtrl1.ErrorMessage(result), "错误", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return;
                    }                
                }
                catch (Exception err)
                {
                    MessageBox.Show("提示信息：" + err.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                finally
                {
                    // Runs on success and on every error path, so the control never stays on the
                    // panel and each click builds a new one. Removing it first leaves panel1 with
                    // only the designer's controls when ExecuteWithCA walks it.
                    if (this.panel1.Controls.Contains(this.axHebcaSignCtrl1))
                    {
                        this.panel1.Controls.Remove(this.axHebcaSignCtrl1);
                    }
                    if (this.axHebcaSignCtrl1 != null)
                        this.axHebcaSignCtrl1.Dispose();
                }
                // Reached only when login and signing both returned 0, because every other path
                // returns from inside the try.
                ExecuteWithCA(cert, randomString,signature, caType);
            }
            else
            {
                // The Trim checks reject blank or space-only input. The values passed on are
                // trimmed again in ExecuteWithoutCA.
                if (txtusername.Text.Trim() == "")
                {
                    MessageBox.Show("请输入用户名！", "错误");
                    // Focus moves only for a missing user name; a missing password just shows the
                    // message.
                    txtusername.Focus();
                }
                else if (txtpwd.Text.Trim() == "")
                {
                    MessageBox.Show("请输入密码！", "错误");
                }
                else
                    ExecuteWithoutCA();
            }

        }

        //转换xml的方发
        public DataSet ConvertXMLToDataSet(string xmlstr, ref string message)
        {
            //1,初始化到Dataset
            DataSet dsPara = new DataSet();
            //2,初始化XmlDocument并加载
            XmlDocument xmldoc = new XmlDocument();
            // Expects a reply whose root holds a head and a body element. It returns the DataSet
            // read from the first body child and puts the head's return code and messages into
            // message. Setting XmlResolver to null stops LoadXml from resolving external DTDs or
            // entities.
            xmldoc.XmlResolver = null;
            // LoadXml throws XmlException on malformed input. Nothing here or in the save methods
            // catches it, so it reaches the Execute methods' catch blocks.
            xmldoc.LoadXml(xmlstr);
            //3.获取根的子节点列表
            XmlNodeList nodelist = xmldoc.ChildNodes[0].ChildNodes;
            // ChildNodes[0] above is taken as the root, so the string must begin with the root
            // element. A leading XML declaration or comment would become node 0 and yield no head
            // or body.
            XmlNodeList rnNodelist;
            //3.遍历每一个根的子节点
            foreach (XmlNode i in nodelist)
            {
                //3.1找到head节点
                if (i.Name == "head")
                {
                    // The return-code element is the sixth child of head (index 5), and the code
                    // is the text of its first child. head must have at least six children, or the
                    // next access fails.
                    rnNodelist = i.ChildNodes[5].ChildNodes;
                    message = rnNodelist.Item(0).InnerText;
                    // Code "0" leaves message as just "0". Any other code gets the second and
                    // third child texts of each rtn_msg appended; for example, code 1 with one
                    // rtn_msg holding texts a and b gives "1|a|b".
                    if (message != "0")
                    {
                        foreach (XmlNode j in i.ChildNodes)
                        {
                            if (j.Name == "rtn_msg")
                            {
                                message += "|" + j.ChildNodes[1].InnerText + "|" + j.ChildNodes[2].InnerText;
                            }
                        }

                    }
                   
                }
                //3.2找到body节点
                if (i.Name == "body")
                {

                    // Only the first child of body is read, because the method returns inside this
                    // loop. Since it returns as soon as body is reached, message reflects the head
                    // only when head comes before body in the document.
                    foreach (XmlNode j in i.ChildNodes)
                    {

                        //3.3给返回结果集添加返回的实体
                        using (StringReader stream = new StringReader(j.InnerText.Trim().Replace("<![CDATA[<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>","").Replace("]]>","")))
                        {
                            // The Replace calls remove a literal CDATA opener that carries the XML
                            // declaration, and the closing ]]>, when they appear in the text. What
                            // remains is the inner XML that ReadXml parses.
                            using (XmlTextReader xmlReader = new XmlTextReader(stream))
                            {
                                xmlReader.XmlResolver = null;
                                // With no schema given, ReadXml infers tables named after the
                                // repeated elements; the save methods look these up by name.
                                dsPara.ReadXml(xmlReader);
                                return dsPara;
                            }
                          
                        }

                    }
                }
            }
            // Reached when there is no body element or body has no children. Callers treat null as
            // failure and use message as the reason.
            return null;
        }

        /// <summary>
        /// Requests one table by its two-digit code with a user name and password, and saves the
        /// wanted grid as a file under Config. It returns a one-line display name, or an empty
        /// string when the reply lacks that grid or the code matches no branch. Every failure is
        /// thrown to the caller.
        /// </summary>
        public string SaveXML(String username,String password,String ID)
        {
            // biaozhi is both the new table name and the file name stem.
            string biaozhi = "";
            DataSet ds = null;
            string idStr = "";
            DataTable dt;
            string[] documents;
            Sender sender = new Sender();
            // Url comes from the field filled on Load; ID selects which table the service returns.
            EIWebService.LxResponse resp = sender.GetCcs(username,password, Url, ID);

            // Only "200" is treated as success. 300, 500 and 600 throw their own text, and any
            // other code throws the code itself.
            if (resp.resultCode == "200")//无异常
            {

                // A 200 without response XML still counts as a failure and is reported with a
                // fixed service-error text.
                if (resp.responseXml == null)
                {
                    throw new Exception("金税三期征管系统服务异常！");
                }
                // Cleared so that, when the reply has no head, the exception below carries an
                // empty text rather than a message left over from an earlier table.
                message = "";
                // Code 09 replies hold several documents joined by '|', so they are parsed one by
                // one further down instead of here.
                if (ID != "09")
                {
                    ds = ConvertXMLToDataSet(resp.responseXml, ref message);
                    // ds is null when the response has no body element: the return code and text
                    // that ConvertXMLToDataSet put in message are then shown as the failure.
                    if (ds == null)
                        throw new Exception(message);
                }
                // Every branch follows one pattern. It copies the named grid so the parsed DataSet
                // is untouched, adds a string column MC filled from the row's identifying column,
                // renames the copy and writes it. For 03 the identifier is tdsybh, so a row with
                // tdsybh 12 gets MC "12" and lands in Config//CZTD.xml.
                if (ID == "03")//城镇土地是否推送
                {
                    biaozhi = "CZTD";
                    // If the grid is missing, nothing is written and the empty idStr is returned.
                    if (ds.Tables.Contains("cztdsyssymxbGridlb"))
                    {
                        dt = ds.Tables["cztdsyssymxbGridlb"].Copy();
                        // Here MC is added before the rename, unlike the other branches; the
                        // written file is the same either way.
                        dt.Columns.Add("MC", typeof(string));
                        foreach (DataRow rowdr in dt.Rows)
                        {
                            // A row table lacking the tdsybh column makes the indexer throw, which
                            // aborts this table and every later one in the run.
                            rowdr["MC"] = rowdr["tdsybh"].ToString();
                        }
                        dt.TableName = biaozhi;
                        // WriteXml replaces any existing file of that name. The path resolves
                        // against the current working directory, and the Config folder must
                        // already exist.
                        dt.WriteXml("Config//" + dt.TableName + ".xml");
                        idStr = "城镇土地使用税税源明细表\r\n";
                    }
                }
                else if (ID == "01")//车船（车辆）是否推送
                {
                    // Vehicle rows take MC from clpzh.
                    biaozhi = "CLQK";
                    if (ds.Tables.Contains("clqkxxGridlb"))
                    {
                        dt = ds.Tables["clqkxxGridlb"].Copy();
                        dt.TableName = biaozhi;
                        dt.Columns.Add("MC", typeof(string));
                        foreach (DataRow rowdr in dt.Rows)
                        {
                            rowdr["MC"] = rowdr["clpzh"].ToString();
                        }
                        dt.WriteXml("Config//" + dt.TableName + ".xml");
                        idStr = "车船税税源明细表（车辆）\r\n";
                    }
                }
                else if (ID == "02")//车船（船舶）是否推送
                {
                    // Vessel rows take MC from ccdjhm.
                    biaozhi = "CBQK";
                    if (ds.Tables.Contains("cbqkxxGridlb"))
                    {
                        dt = ds.Tables["cbqkxxGridlb"].Copy();
                        dt.TableName = biaozhi;
                        dt.Columns.Add("MC", typeof(string));
                        foreach (DataRow rowdr in dt.Rows)
                        {
                            rowdr["MC"] = rowdr["ccdjhm"].ToString();
                        }
                        dt.WriteXml("Config//" + dt.TableName + ".xml");
                        idStr = "车船税税源明细表（船舶）\r\n";
                    }
                }
                else if (ID == "04")//从价计征是否推送
                {
                    // Writes CJJZ.xml, the same file code 09 may write. With both boxes ticked,
                    // the panel order fetches 09 first, so this table replaces its file.
                    biaozhi = "CJJZ";
                    if (ds.Tables.Contains("cjjzfcsmxbGridlb"))
                    {
                        dt = ds.Tables["cjjzfcsmxbGridlb"].Copy();
                        dt.TableName = biaozhi;
                        dt.Columns.Add("MC", typeof(string));
                        foreach (DataRow rowdr in dt.Rows)
                        {
                            rowdr["MC"] = rowdr["fybh"].ToString();
                        }
                        dt.WriteXml("Config//" + dt.TableName + ".xml");
                        idStr = "从价计征房产税税源明细表\r\n";
                    }
                }
                else if (ID == "06")//不动产是否推送
                {
                    // Codes 06 and 08 both read bdcxxGridlb and write BDC.xml. With both ticked,
                    // 08 runs after 06 in the panel order, so its file is the one kept.
                    biaozhi = "BDC";
                    if (ds.Tables.Contains("bdcxxGridlb"))
                    {
                        dt = ds.Tables["bdcxxGridlb"].Copy();
                        dt.TableName = biaozhi;
                        dt.Columns.Add("MC", typeof(string));
                        foreach (DataRow rowdr in dt.Rows)
                        {
                            rowdr["MC"] = rowdr["bdcxmbh"].ToString();
                        }
                        dt.WriteXml("Config//" + dt.TableName + ".xml");
                        idStr = "销售不动产纳税申报表\r\n";
                    }
                }
                else if (ID == "07")//建筑业是否推送
                {
                    // Construction rows take MC from gcxmbh.
                    biaozhi = "JZY";
                    if (ds.Tables.Contains("jzyxxGridlb"))
                    {
                        dt = ds.Tables["jzyxxGridlb"].Copy();
                        dt.TableName = biaozhi;
                        dt.Columns.Add("MC", typeof(string));
                        foreach (DataRow rowdr in dt.Rows)
                        {
                            rowdr["MC"] = rowdr["gcxmbh"].ToString();
                        }
                        dt.WriteXml("Config//" + dt.TableName + ".xml");
                        idStr = "建筑业纳税申报表\r\n";
                    }
                }
                else if (ID == "08")//土地增值税一是否推送
                {
                    // Same grid, file and MC source as code 06; only the returned label differs.
                    biaozhi = "BDC";
                    if (ds.Tables.Contains("bdcxxGridlb"))
                    {
                        dt = ds.Tables["bdcxxGridlb"].Copy();
                        dt.TableName = biaozhi;
                        dt.Columns.Add("MC", typeof(string));
                        foreach (DataRow rowdr in dt.Rows)
                        {
                            rowdr["MC"] = rowdr["bdcxmbh"].ToString();
                        }
                        dt.WriteXml("Config//" + dt.TableName + ".xml");
                        idStr = "土地增值税纳税申报表(一)\r\n";
                    }
                }
                else if (ID == "09")//土地增值税二是否推送
                {
                    // A response without '|' is one document.
                    documents = resp.responseXml.Split('|');
                    // Each part holding a grid writes its file again, so when several parts carry
                    // the same grid, the last part's copy is the one on disk.
                    foreach(string document in documents)
                    {
                        // Reset per part so that an error text from one part does not prefix the
                        // next.
                        message = "";
                        ds = ConvertXMLToDataSet(document, ref message);
                        // A part without a body element holds no grid; the other parts are still read.
                        if (ds == null)
                            continue;
                        // One part may hold both grids, and both checks run on the same DataSet.
                        if (ds.Tables.Contains("cjjzfcsmxbGridlb"))
                        {
                            
                            dt = ds.Tables["cjjzfcsmxbGridlb"].Copy();
                            biaozhi = "CJJZ";
                            dt.TableName = biaozhi;
                            dt.Columns.Add("MC", typeof(string));
                            foreach (DataRow rowdr in dt.Rows)
                            {
                                rowdr["MC"] = rowdr["fybh"].ToString();
                            }
                            dt.WriteXml("Config//" + dt.TableName + ".xml");
                            // idStr is assigned, not appended. The code therefore returns a single
                            // line however many parts or grids were saved, and an empty string if
                            // none was.
                            idStr = "土地增值税纳税申报表(二)\r\n";
                        }
                        if (ds.Tables.Contains("cztdsyssymxbGridlb"))
                        {
                            dt = ds.Tables["cztdsyssymxbGridlb"].Copy();
                            biaozhi = "CZTD";
                            dt.TableName = biaozhi;
                            dt.Columns.Add("MC", typeof(string));
                            foreach (DataRow rowdr in dt.Rows)
                            {
                                rowdr["MC"] = rowdr["tdsybh"].ToString();
                            }
                            dt.WriteXml("Config//" + dt.TableName + ".xml");
                            idStr = "土地增值税纳税申报表(二)\r\n";
                        }

                    }
                }
            }
            else 
            {
                if (resp.resultCode == "300")
                {
                    throw new Exception("用户不存在");
                }
                else if (resp.resultCode == "500")
                {
                    throw new Exception("用户名或密码错误");
                }
                else if (resp.resultCode == "600")
                {
                    throw new Exception("系统异常");
                }
                else
                {
                    throw new Exception(resp.resultCode);
                }
            }
            // Empty when the grid was absent; the Execute methods concatenate these lines into
            // their summary.
            return idStr;
        }
        #endregion end
        /// <summary>
        /// Disposes the form directly, which also runs the Dispose override and releases
        /// components.
        /// </summary>
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            Dispose();
        }

        /// <summary>
        /// Reads the service address once when the form loads. A failure is only shown, leaving Url
        /// empty for later requests.
        /// </summary>
        private void frmRequest_Load(object sender, System.EventArgs e)
        {
            try
            {
                Url=EIConfig.GetUrl();
            }
            catch(Exception ex)
            { 
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Together with chkBJCA_CheckedChanged, keeps at most one certificate box ticked and
        /// disables the user name and password boxes while either is ticked. Setting the other
        /// box's Checked raises that box's handler too. Ticking HBCA while BJCA is ticked sets BJCA
        /// false; BJCA's handler then sees HBCA ticked, disables the text boxes again and returns
        /// here.
        /// </summary>
        private void chkHBCA_CheckedChanged(object sender, System.EventArgs e)
        {
            if (chkHBCA.Checked)
            {
                this.txtusername.Enabled = false;
                this.txtusername.BackColor = Color.WhiteSmoke;

                this.txtpwd.Enabled = false;
                this.txtpwd.BackColor = Color.WhiteSmoke;
                // Setting a CheckBox to the value it already has raises no CheckedChanged, so the
                // nesting stops after one call.
                this.chkBJCA.Checked = false;

            }
            else if (chkBJCA.Checked)
            {
                this.txtusername.Enabled = false;
                this.txtusername.BackColor = Color.WhiteSmoke;

                this.txtpwd.Enabled = false;
                this.txtpwd.BackColor = Color.WhiteSmoke;
                this.chkHBCA.Checked = false;

            }
            else
            {
                this.txtusername.Enabled = true;
                this.txtpwd.Enabled = true;
                this.txtusername.BackColor = Color.White;
                this.txtpwd.BackColor = Color.White;
                // Both boxes are already unticked in this branch, so these assignments change
                // nothing and raise no events.
                this.chkBJCA.Checked = false;
                this.chkHBCA.Checked = false;
            }

        }

        /// <summary>
        /// Mirrors chkHBCA_CheckedChanged with the two boxes swapped.
        /// </summary>
        private void chkBJCA_CheckedChanged(object sender, System.EventArgs e)
        {
            if (chkBJCA.Checked)
            {
                this.txtusername.Enabled = false;
                this.txtusername.BackColor = Color.WhiteSmoke;

                this.txtpwd.Enabled = false;
                this.txtpwd.BackColor = Color.WhiteSmoke;
                // Unticking HBCA here runs its handler, which takes its BJCA-ticked branch and
                // leaves the text boxes disabled.
                this.chkHBCA.Checked = false;

            }
            else if (chkHBCA.Checked)
            {
                this.txtusername.Enabled = false;
                this.txtusername.BackColor = Color.WhiteSmoke;

                this.txtpwd.Enabled = false;
                this.txtpwd.BackColor = Color.WhiteSmoke;
                this.chkBJCA.Checked = false;

            }
            else
            {
                this.txtusername.Enabled = true;
                this.txtpwd.Enabled = true;
                this.txtusername.BackColor = Color.White;
                this.txtpwd.BackColor = Color.White;
                this.chkBJCA.Checked = false;
                this.chkHBCA.Checked = false;
            }
        }
        /// <summary>
        /// Handles tables the same way as SaveXML, but the request carries the certificate, random
        /// string, signature and caType instead of a password. Success is signalled by resultCode
        /// equal to the text "CA用户登录成功" rather than "200".
        /// </summary>
        public string SaveXMLWithCA(String cert, String randomString, String signature, string ID, String caType)
        {
            string biaozhi = "";
            DataSet ds = null;
            string idStr = "";
            DataTable dt;
            string[] documents;
            Sender sender = new Sender();
            // Called once per ticked table with the same signature, so a single sign-in serves
            // every table in a run.
            EIWebService.LxResponse resp = sender.GetCcsWithCA(cert, randomString, signature, Url, ID, caType);

            if (resp.resultCode == "CA用户登录成功")//无异常
            {

                if (resp.responseXml == null)
                {
                    throw new Exception("金税三期征管系统服务异常！");
                }
                // Cleared for the same reason as in SaveXML: a reply without a head leaves message
                // as set here.
                message = "";
                if (ID != "09")
                {
                    ds = ConvertXMLToDataSet(resp.responseXml, ref message);
                    if (ds == null)
                        throw new Exception(message);
                }
                if (ID == "03")//城镇土地是否推送
                {
                    biaozhi = "CZTD";
                    if (ds.Tables.Contains("cztdsyssymxbGridlb"))
                    {
                        dt = ds.Tables["cztdsyssymxbGridlb"].Copy();
                        dt.Columns.Add("MC", typeof(string));
                        foreach (DataRow rowdr in dt.Rows)
                        {
                            rowdr["MC"] = rowdr["tdsybh"].ToString();
                        }
                        dt.TableName = biaozhi;
                        dt.WriteXml("Config//" + dt.TableName + ".xml");
                        idStr = "城镇土地使用税税源明细表\r\n";
                    }
                }
                else if (ID == "01")//车船（车辆）是否推送
                {
                    biaozhi = "CLQK";
                    if (ds.Tables.Contains("clqkxxGridlb"))
                    {
                        dt = ds.Tables["clqkxxGridlb"].Copy();
                        dt.TableName = biaozhi;
                        dt.Columns.Add("MC", typeof(string));
                        foreach (DataRow rowdr in dt.Rows)
                        {
                            rowdr["MC"] = rowdr["clpzh"].ToString();
                        }
                        dt.WriteXml("Config//" + dt.TableName + ".xml");
                        idStr = "车船税税源明细表（车辆）\r\n";
                    }
                }
                else if (ID == "02")//车船（船舶）是否推送
                {
                    biaozhi = "CBQK";
                    if (ds.Tables.Contains("cbqkxxGridlb"))
                    {
                        dt = ds.Tables["cbqkxxGridlb"].Copy();
                        dt.TableName = biaozhi;
                        dt.Columns.Add("MC", typeof(string));
                        foreach (DataRow rowdr in dt.Rows)
                        {
                            rowdr["MC"] = rowdr["ccdjhm"].ToString();
                        }
                        dt.WriteXml("Config//" + dt.TableName + ".xml");
                        idStr = "车船税税源明细表（船舶）\r\n";
                    }
                }
                else if (ID == "04")//从价计征是否推送
                {
                    biaozhi = "CJJZ";
                    if (ds.Tables.Contains("cjjzfcsmxbGridlb"))
                    {
                        dt = ds.Tables["cjjzfcsmxbGridlb"].Copy();
                        dt.TableName = biaozhi;
                        dt.Columns.Add("MC", typeof(string));
                        foreach (DataRow rowdr in dt.Rows)
                        {
                            rowdr["MC"] = rowdr["fybh"].ToString();
                        }
                        dt.WriteXml("Config//" + dt.TableName + ".xml");
                        idStr = "从价计征房产税税源明细表\r\n";
                    }
                }
                else if (ID == "06")//不动产是否推送
                {
                    biaozhi = "BDC";
                    if (ds.Tables.Contains("bdcxxGridlb"))
                    {
                        dt = ds.Tables["bdcxxGridlb"].Copy();
                        dt.TableName = biaozhi;
                        dt.Columns.Add("MC", typeof(string));
                        foreach (DataRow rowdr in dt.Rows)
                        {
                            rowdr["MC"] = rowdr["bdcxmbh"].ToString();
                        }
                        dt.WriteXml("Config//" + dt.TableName + ".xml");
                        idStr = "销售不动产纳税申报表\r\n";
                    }
                }
                else if (ID == "07")//建筑业是否推送
                {
                    biaozhi = "JZY";
                    if (ds.Tables.Contains("jzyxxGridlb"))
                    {
                        dt = ds.Tables["jzyxxGridlb"].Copy();
                        dt.TableName = biaozhi;
                        dt.Columns.Add("MC", typeof(string));
                        foreach (DataRow rowdr in dt.Rows)
                        {
                            rowdr["MC"] = rowdr["gcxmbh"].ToString();
                        }
                        dt.WriteXml("Config//" + dt.TableName + ".xml");
                        idStr = "建筑业纳税申报表\r\n";
                    }
                }
                else if (ID == "08")//土地增值税一是否推送
                {
                    biaozhi = "BDC";
                    if (ds.Tables.Contains("bdcxxGridlb"))
                    {
                        dt = ds.Tables["bdcxxGridlb"].Copy();
                        dt.TableName = biaozhi;
                        dt.Columns.Add("MC", typeof(string));
                        foreach (DataRow rowdr in dt.Rows)
                        {
                            rowdr["MC"] = rowdr["bdcxmbh"].ToString();
                        }
                        dt.WriteXml("Config//" + dt.TableName + ".xml");
                        idStr = "土地增值税纳税申报表(一)\r\n";
                    }
                }
                else if (ID == "09")//土地增值税二是否推送
                {
                    // As in SaveXML, each '|'-separated part is parsed on its own, and only one
                    // label is returned.
                    documents = resp.responseXml.Split('|');
                    foreach(string document in documents)
                    {
                        message = "";
                        ds = ConvertXMLToDataSet(document, ref message);
                        if (ds == null)
                            continue;
                        if (ds.Tables.Contains("cjjzfcsmxbGridlb"))
                        {
                            
                            dt = ds.Tables["cjjzfcsmxbGridlb"].Copy();
                            biaozhi = "CJJZ";
                            dt.TableName = biaozhi;
                            dt.Columns.Add("MC", typeof(string));
                            foreach (DataRow rowdr in dt.Rows)
                            {
                                rowdr["MC"] = rowdr["fybh"].ToString();
                            }
                            dt.WriteXml("Config//" + dt.TableName + ".xml");
                            idStr = "土地增值税纳税申报表(二)\r\n";
                        }
                        if (ds.Tables.Contains("cztdsyssymxbGridlb"))
                        {
                            dt = ds.Tables["cztdsyssymxbGridlb"].Copy();
                            biaozhi = "CZTD";
                            dt.TableName = biaozhi;
                            dt.Columns.Add("MC", typeof(string));
                            foreach (DataRow rowdr in dt.Rows)
                            {
                                rowdr["MC"] = rowdr["tdsybh"].ToString();
                            }
                            dt.WriteXml("Config//" + dt.TableName + ".xml");
                            idStr = "土地增值税纳税申报表(二)\r\n";
                        }

                    }
                }
            }
            else//存在异常
            {
                // Any other result code is thrown with the code text itself as the message.
                throw new Exception(resp.resultCode); 
            }
            return idStr;
        }

        /// <summary>
        /// Visits every control on panel1 in its Controls order and, for each ticked table box,
        /// calls SaveXMLWithCA with that box's table code, appending the returned lines. The first
        /// exception stops the loop, and files already written by earlier tables stay on disk.
        /// </summary>
        public void ExecuteWithCA(String cert, String randomString, String signature,String caType)
        {
            string idStr = "";
            // Reset so that a previous click's result cannot count as a table chosen now.
            isresult = false;

            try
            {
                CheckBox chk;
                foreach (System.Windows.Forms.Control c1 in this.panel1.Controls)
                {
                    // Compares the exact runtime type name, so a subclass of CheckBox would be
                    // skipped.
                    if (c1.GetType().ToString() == "System.Windows.Forms.CheckBox")
                    {
                        chk = (CheckBox)c1;
                        // Maps boxes to codes: cztd 03, ccs_cl 01, ccs_cb 02, cjjz 04, tdzzs1 08,
                        // tdzzs2 09, bdc 06, jzy 07. The certificate boxes match none of these and
                        // fall through.
                        if (chk.Name == "chkcztd" && chk.Checked == true)
                        {
                            isresult = true;
                            idStr += SaveXMLWithCA(cert, randomString, signature, "03", caType);
                        }
                        else if (chk.Name == "chkccs_cl" && chk.Checked == true)
                        {
                            isresult = true;
                            idStr += SaveXMLWithCA(cert, randomString, signature, "01", caType);
                        }

                        else if (chk.Name == "chkccs_cb" && chk.Checked == true)
                        {
                            isresult = true;
                            idStr += SaveXMLWithCA(cert, randomString, signature, "02", caType);
                        }
                        else if (chk.Name == "chkcjjz" && chk.Checked == true)
                        {
                            isresult = true;
                            idStr += SaveXMLWithCA(cert, randomString, signature, "04", caType);
                        }
                        else if (chk.Name == "chktdzzs1" && chk.Checked == true)
                        {
                            isresult = true;
                            idStr += SaveXMLWithCA(cert, randomString, signature, "08", caType);
                        }
                        else if (chk.Name == "chktdzzs2" && chk.Checked == true)
                        {
                            isresult = true;
                            idStr += SaveXMLWithCA(cert, randomString, signature, "09", caType);
                        }
                        else if (chk.Name == "chkbdc" && chk.Checked == true)
                        {
                            isresult = true;
                            idStr += SaveXMLWithCA(cert, randomString, signature, "06", caType);
                        }
                        else if (chk.Name == "chkjzy" && chk.Checked == true)
                        {
                            isresult = true;
                            idStr += SaveXMLWithCA(cert, randomString, signature, "07", caType);
                        }


                    }
                }
                // A ticked box whose grid was missing still counts, so success is reported even
                // when no file was written.
                if (!isresult)
                {
                    message = "请选择一张申报表!";

                }
                else
                {
                    // Unlike ExecuteWithoutCA, the success text here leaves out the list of table
                    // names collected in idStr.
                    message = "同步成功！";
                }
            }
            catch (UnKnownException ex)
            {
                // UnKnownException must be caught before Exception, as C# requires for a more
                // derived type. The 1 and 2 in the texts show which catch ran.
                message = "同步失败1，原因为：" + ex.Message + "\r\n";
            }
            catch (Exception ex)
            {
                message = "同步失败2，原因为：" + ex.Message + "\r\n";
            }
            // The final text is shown once per click in every outcome, including when no table was
            // chosen.
            DefaultShowMessage s = new DefaultShowMessage();
            s.Show(message);
        }
        /// <summary>
        /// Does the same as ExecuteWithCA, but logs in with the trimmed user name and password.
        /// Those are re-read from the text boxes for every table.
        /// </summary>
        private void ExecuteWithoutCA()
        {
            string idStr = "";
            isresult = false;

            try
            {
                CheckBox chk;
                // Uses the same loop and code mapping as ExecuteWithCA. Because SaveXML throws on
                // codes 300, 500 and 600, a wrong password stops the run at the first ticked table
                // in panel order.
                foreach (System.Windows.Forms.Control c1 in this.panel1.Controls)
                {
                    if (c1.GetType().ToString() == "System.Windows.Forms.CheckBox")
                    {
                        chk = (CheckBox)c1;
                        if (chk.Name == "chkcztd" && chk.Checked == true)
                        {
                            isresult = true;
                            idStr += SaveXML(this.txtusername.Text.Trim(), this.txtpwd.Text.Trim(), "03");
                        }
                        else if (chk.Name == "chkccs_cl" && chk.Checked == true)
                        {
                            isresult = true;
                            idStr += SaveXML(this.txtusername.Text.Trim(), this.txtpwd.Text.Trim(), "01");
                        }

                        else if (chk.Name == "chkccs_cb" && chk.Checked == true)
                        {
                            isresult = true;
                            idStr += SaveXML(this.txtusername.Text.Trim(), this.txtpwd.Text.Trim(), "02");
                        }
                        else if (chk.Name == "chkcjjz" && chk.Checked == true)
                        {
                            isresult = true;
                            idStr += SaveXML(this.txtusername.Text.Trim(), this.txtpwd.Text.Trim(), "04");
                        }
                        else if (chk.Name == "chktdzzs1" && chk.Checked == true)
                        {
                            isresult = true;
                            idStr += SaveXML(this.txtusername.Text.Trim(), this.txtpwd.Text.Trim(), "08");
                        }
                        else if (chk.Name == "chktdzzs2" && chk.Checked == true)
                        {
                            isresult = true;
                            idStr += SaveXML(this.txtusername.Text.Trim(), this.txtpwd.Text.Trim(), "09");
                        }
                        else if (chk.Name == "chkbdc" && chk.Checked == true)
                        {
                            isresult = true;
                            idStr += SaveXML(this.txtusername.Text.Trim(), this.txtpwd.Text.Trim(),"06");
                        }
                        else if (chk.Name == "chkjzy" && chk.Checked == true)
                        {
                            isresult = true;
                            idStr += SaveXML(this.txtusername.Text.Trim(), this.txtpwd.Text.Trim(), "07");
                        }
                       

                    }
                }
                if (!isresult)
                {
                    message = "请选择一张申报表!";

                }
                else
                {

                    // The idStr lines come in panel order; for example, ticking cztd and jzy puts
                    // the code 07 line before the code 03 line, followed by the success text.
                    message = idStr  + "同步成功！";
                }
            }
            catch (UnKnownException ex)
            {
                message = "同步失败1，原因为：" + ex.Message + "\r\n";
            }
            catch (Exception ex)
            {
                // The failure text replaces the collected lines, so tables saved before the error
                // are not listed.
                message = "同步失败2，原因为：" + ex.Message + "\r\n";
            }
            DefaultShowMessage s = new DefaultShowMessage();
            s.Show(message);
        }
    }
}
