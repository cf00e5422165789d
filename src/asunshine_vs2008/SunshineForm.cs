using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace asunshine_vs2008
{
    /// <summary>
    /// 日照计算参数的窗口：设置参数，选择楼块，发送到日照计算服务器，显示结果并输出到CAD
    /// </summary>
    public class SunshineForm : Form
    {
        private System.ComponentModel.IContainer components;

        private CheckBox checkBoxUserDefine;

        private TextBox textBoxLongitude;

        private TextBox textBoxLatitude;

        private ComboBox comboBoxProvince;

        private ComboBox comboBoxCity;

        private ComboBox comboBoxSeason;

        private ComboBox comboBoxMode;

        private TextBox textBoxMinAngle;

        private TextBox textBoxMinTime;

        private TextBox textBoxLeastSpan;

        private TextBox textBoxLeastTime;

        private TextBox textBoxCalHigh;

        private CheckBox checkBoxPlanAndLine;

        private TextBox textBoxUserName;

        private TextBox textBoxPassword;

        private Button buttonOK;

        private Button buttonCancel;

        private List<BaseCityCls> provinces = new List<BaseCityCls>();

        /// <summary>
        /// The object passed in is kept, not copied, and readParameters writes into it, so the
        /// caller's parameters change as soon as OK passes validation, even if a later step returns
        /// early.
        /// </summary>
        public ASunshineParameters asp;

        /// <summary>
        /// 用记住的场地（Global）和默认参数打开
        /// </summary>
        public SunshineForm() : this(new ASunshineParameters
        {
            is_user_define_site = Global.IsUserDefineStatic,
            longitude = Global.LongitudeStatic,
            latitude = Global.LatitudeStatic,
            province = Global.ProvinceStatic,
            city = Global.CityStatic,
            season = 0,
            ss_mode = "真太阳时",
            min_angle = 0,
            min_time = 5,
            least_span = 1,
            least_time = 1,
            calHigh = 0,
            planAndLine = 0
        })
        {
        }

        /// <summary>
        /// 用图纸里保存的参数打开
        /// </summary>
        public SunshineForm(ASunshineParameters lastParameters)
        {
            InitializeComponent();

            asp = lastParameters;

            //读取省份和城市
            foreach (string line in File.ReadAllLines(Path.Combine(AsunshineTools.currentExeDir, "city.txt"), Encoding.UTF8))
            {
                string[] items = line.Split(',');
                if (items.Length < 4)
                {
                    continue;
                }
                BaseCityCls province = provinces.Find(p => p.ProvinceName == items[0]);
                if (province == null)
                {
                    // ID equals the combo position because the province and its combo item are
                    // always added together.
                    province = new BaseCityCls { ID = provinces.Count, ProvinceName = items[0] };
                    provinces.Add(province);
                    comboBoxProvince.Items.Add(items[0]);
                }
                // Every province gets a city when it is created, so city index 0 always exists
                // after a province is selected.
                province.AddCityOfProvince(items[1]);
            }

            checkBoxUserDefine.Checked = asp.is_user_define_site;
            // Setting Checked to its current value raises no CheckedChanged, so the handler is
            // called directly to set the enabled states in every case.
            checkBoxUserDefine_CheckedChanged(null, null);
            textBoxLongitude.Text = asp.longitude.ToString();
            textBoxLatitude.Text = asp.latitude.ToString();
            // Setting the province first refills the city list and selects city 0, so the city
            // must be set after it. Math.Max turns a saved -1 into 0, and saved indexes must fit
            // the lists read from city.txt.
            comboBoxProvince.SelectedIndex = Math.Max(asp.province, 0);
            comboBoxCity.SelectedIndex = Math.Max(asp.city, 0);
            comboBoxSeason.SelectedIndex = asp.season;
            // ss_mode must equal one of the comboBoxMode item strings exactly.
            comboBoxMode.SelectedItem = asp.ss_mode;
            textBoxMinAngle.Text = asp.min_angle.ToString();
            textBoxMinTime.Text = asp.min_time.ToString();
            textBoxLeastSpan.Text = asp.least_span.ToString();
            textBoxLeastTime.Text = asp.least_time.ToString();
            textBoxCalHigh.Text = asp.calHigh.ToString();
            checkBoxPlanAndLine.Checked = asp.planAndLine == 1;
        }

        private void checkBoxUserDefine_CheckedChanged(object sender, EventArgs e)
        {
            textBoxLongitude.Enabled = checkBoxUserDefine.Checked;

            textBoxLatitude.Enabled = checkBoxUserDefine.Checked;

            comboBoxProvince.Enabled = !checkBoxUserDefine.Checked;

            comboBoxCity.Enabled = !checkBoxUserDefine.Checked;
        }

        private void comboBoxProvince_SelectedIndexChanged(object sender, EventArgs e)
        {
            comboBoxCity.Items.Clear();

            comboBoxCity.Items.AddRange(provinces[comboBoxProvince.SelectedIndex].CityOfProvince.ToArray());

            comboBoxCity.SelectedIndex = 0;
        }

        /// <summary>
        /// 从窗口读取参数，不是数字或者网格间距、时间间隔小于1时提示
        /// </summary>
        private bool readParameters()
        {
            double longitude, latitude;

            int minAngle, minTime, leastSpan, leastTime;

            float calHigh;

            // The single & runs every parse, so one message covers any field that is not a number.
            // The texts were written with ToString in the current culture, and parsing uses that
            // culture too, so they read back.
            if (!(double.TryParse(textBoxLongitude.Text, out longitude) & double.TryParse(textBoxLatitude.Text, out latitude)
                  & int.TryParse(textBoxMinAngle.Text, out minAngle) & int.TryParse(textBoxMinTime.Text, out minTime)
                  & int.TryParse(textBoxLeastSpan.Text, out leastSpan) & int.TryParse(textBoxLeastTime.Text, out leastTime)
                  & float.TryParse(textBoxCalHigh.Text, out calHigh)))
            {
                MessageBox.Show("请输入数字。", Text);
                return false;
            }

            if (leastSpan < 1 || leastTime < 1)
            {
                MessageBox.Show("网格间距和时间间隔不能小于1。", Text);
                return false;
            }

            asp.is_user_define_site = checkBoxUserDefine.Checked;
            asp.longitude = longitude;
            asp.latitude = latitude;
            asp.province = comboBoxProvince.SelectedIndex;
            asp.city = comboBoxCity.SelectedIndex;
            asp.season = comboBoxSeason.SelectedIndex;
            asp.ss_mode = (string)comboBoxMode.SelectedItem;
            asp.min_angle = minAngle;
            asp.min_time = minTime;
            asp.least_span = leastSpan;
            asp.least_time = leastTime;
            asp.calHigh = calHigh;
            asp.planAndLine = checkBoxPlanAndLine.Checked ? 1 : 0;
            return true;
        }

        /// <summary>
        /// 把用户信息和楼块的json发给日照计算服务器，返回服务器的json
        /// </summary>
        private static JObject postToServer(string sunshineJson)
        {
            JObject request = new JObject(new JProperty("user", JObject.Parse(AsunshineTools.getUPTTM())),
                                          new JProperty("sunshine", JObject.Parse(sunshineJson)));

            // The environment variable, when set, overrides the built-in server address.
            string site = Environment.GetEnvironmentVariable("ASUNSHINE_SITE_SUNSHINE") ?? Global.SITE_SUNSHINE;

            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                return JObject.Parse(client.UploadString(site, request.ToString()));
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            if (!readParameters())
            {
                return;
            }

            // The site is remembered before the selection, so it is kept even if the calculation
            // later fails or is cancelled.
            Global.IsUserDefineStatic = asp.is_user_define_site;
            Global.LongitudeStatic = asp.longitude;
            Global.LatitudeStatic = asp.latitude;
            Global.ProvinceStatic = asp.province;
            Global.CityStatic = asp.city;

            // An empty user name keeps the credentials stored earlier. The password is sent as a
            // lowercase hex MD5: 16 bytes become 32 characters.
            if (textBoxUserName.Text != "")
            {
                byte[] md5 = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(textBoxPassword.Text));
                AsunshineTools.setUP(textBoxUserName.Text, string.Concat(md5.Select(b => b.ToString("x2"))));
            }

            //选择楼块
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            ObjectId[] plineIds = new ObjectId[0];
            // The form is hidden while the user picks objects in the drawing.
            using (ed.StartUserInteraction(this))
            {
                PromptSelectionResult result = ed.GetSelection();
                if (result.Status == PromptStatus.OK)
                {
                    // Only polylines are kept; other selected objects are dropped without notice.
                    plineIds = AsunshineTools.OnlyOfClass(result.Value.GetObjectIds(), RXClass.GetClass(typeof(Polyline)));
                }
            }
            if (plineIds.Length == 0)
            {
                MessageBox.Show("没有选择楼块（多段线）。", Text);
                return;
            }

            asp.last_set_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string sunshineJson;
            int code = AsunshineTools.calJsonString(asp, plineIds.ToList(), out sunshineJson);
            // Codes 1 to 4 stop the calculation, and any other code goes on to the server.
            if (code == 1 || code == 2)
            {
                MessageBox.Show("楼块的范围超过3公里，请分开计算。", Text);
                return;
            }
            if (code == 3 || code == 4)
            {
                MessageBox.Show("网格间距相对场地太大，请减小网格间距。", Text);
                return;
            }

            JObject answer;
            try
            {
                answer = postToServer(sunshineJson);
            }
            catch (WebException ex)
            {
                MessageBox.Show("无法连接日照计算服务器：" + ex.Message, Text);
                return;
            }

            asp.web_instruction = (string)answer["instruction"];
            asp.web_message = (string)answer["message"];
            asp.web_timeStamp = (string)answer["timeStamp"];
            asp.web_province = (int)answer["province"];
            asp.web_city = (int)answer["city"];
            asp.web_longitude = (double)answer["longitude"];
            asp.web_latitude = (double)answer["latitude"];
            // The day stamp is stored even when the server refuses the request.
            Global.DayStampStatic = asp.web_timeStamp;
            if (asp.web_instruction != "OK")
            {
                MessageBox.Show(asp.web_message, Text);
                return;
            }

            // The count grows only on an OK answer.
            AsunshineTools.calTimesPlusOne();

            //显示结果，输出到CAD
            string plan = (string)answer["plan"];
            string binFilePath = Path.Combine(AsunshineTools.currentExeDir, "sunshine_plan.bin");
            ShowSunshineForm showSunshineForm;
            try
            {
                // The result dialog reads the plan from this file, and drawing reuses the same
                // base64 text.
                File.WriteAllBytes(binFilePath, Convert.FromBase64String(plan));
                showSunshineForm = new ShowSunshineForm(binFilePath, asp.least_span, asp.least_time);
            }
            catch (IOException ex)
            {
                MessageBox.Show("不能读取日照计算结果：" + ex.Message, Text);
                return;
            }
            Application.ShowModalDialog(this, showSunshineForm, false);
            if (showSunshineForm.isWriteToDwg)
            {
                AsunshineTools.readBinBase64AndDrawSunshinePlan(plan, asp);
                if (asp.planAndLine == 1)
                {
                    AsunshineTools.readBinBase64AndDrawSunshinePlanLine((string)answer["line"], asp);
                }
            }
            showSunshineForm.Dispose();

            // Parameters are saved into the drawing only on this full path. Every earlier return
            // leaves the form open with nothing saved.
            asp.version = ASunshineCommands.DWG_DATA_VERSION;
            AsunshineTools.updateDwgASunshineParameters(asp);
            Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 左边是说明文字，右边是控件，一行一个
        /// </summary>
        private void addRow(string labelText, Control control, string name, int row)
        {
            if (labelText != null)
            {
                Label label = new Label();
                label.AutoSize = true;
                // The label sits 3 px lower than its control so the text lines up. Rows are 28 px
                // apart: row 14 puts its control at y 404, ending at 425, just above the buttons
                // at 440.
                label.Location = new System.Drawing.Point(12, 15 + row * 28);
                label.Text = labelText;
                this.Controls.Add(label);
            }
            // Both layouts end at x 310 (150 + 160 or 12 + 298), inside the 322 client width.
            control.Location = new System.Drawing.Point(labelText != null ? 150 : 12, 12 + row * 28);
            control.Name = name;
            control.Size = new System.Drawing.Size(labelText != null ? 160 : 298, 21);
            // Tab order follows the rows; the buttons continue it with 15 and 16.
            control.TabIndex = row;
            this.Controls.Add(control);
        }

        private void InitializeComponent()
        {
            this.checkBoxUserDefine = new System.Windows.Forms.CheckBox();
            this.textBoxLongitude = new System.Windows.Forms.TextBox();
            this.textBoxLatitude = new System.Windows.Forms.TextBox();
            this.comboBoxProvince = new System.Windows.Forms.ComboBox();
            this.comboBoxCity = new System.Windows.Forms.ComboBox();
            this.comboBoxSeason = new System.Windows.Forms.ComboBox();
            this.comboBoxMode = new System.Windows.Forms.ComboBox();
            this.textBoxMinAngle = new System.Windows.Forms.TextBox();
            this.textBoxMinTime = new System.Windows.Forms.TextBox();
            this.textBoxLeastSpan = new System.Windows.Forms.TextBox();
            this.textBoxLeastTime = new System.Windows.Forms.TextBox();
            this.textBoxCalHigh = new System.Windows.Forms.TextBox();
            this.checkBoxPlanAndLine = new System.Windows.Forms.CheckBox();
            this.textBoxUserName = new System.Windows.Forms.TextBox();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // checkBoxUserDefine
            // 
            this.checkBoxUserDefine.Text = "自定义经纬度";
            this.checkBoxUserDefine.CheckedChanged += new System.EventHandler(this.checkBoxUserDefine_CheckedChanged);
            this.addRow(null, this.checkBoxUserDefine, "checkBoxUserDefine", 0);
            this.addRow("经度", this.textBoxLongitude, "textBoxLongitude", 1);
            this.addRow("纬度", this.textBoxLatitude, "textBoxLatitude", 2);
            // 
            // comboBoxProvince, comboBoxCity
            // 
            this.comboBoxProvince.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxProvince.SelectedIndexChanged += new System.EventHandler(this.comboBoxProvince_SelectedIndexChanged);
            this.addRow("省份", this.comboBoxProvince, "comboBoxProvince", 3);
            this.comboBoxCity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.addRow("城市", this.comboBoxCity, "comboBoxCity", 4);
            // 
            // comboBoxSeason, comboBoxMode
            // 
            this.comboBoxSeason.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSeason.Items.AddRange(new object[] { "大寒日", "冬至日" });
            this.addRow("日照标准日", this.comboBoxSeason, "comboBoxSeason", 5);
            this.comboBoxMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxMode.Items.AddRange(new object[] { "真太阳时", "北京时间" });
            this.addRow("计算模式", this.comboBoxMode, "comboBoxMode", 6);
            this.addRow("最小日照角度", this.textBoxMinAngle, "textBoxMinAngle", 7);
            this.addRow("最小连续日照(分钟)", this.textBoxMinTime, "textBoxMinTime", 8);
            this.addRow("网格间距(米)", this.textBoxLeastSpan, "textBoxLeastSpan", 9);
            this.addRow("时间间隔(分钟)", this.textBoxLeastTime, "textBoxLeastTime", 10);
            this.addRow("计算高度(米)", this.textBoxCalHigh, "textBoxCalHigh", 11);
            this.checkBoxPlanAndLine.Text = "沿线日照";
            this.addRow(null, this.checkBoxPlanAndLine, "checkBoxPlanAndLine", 12);
            this.addRow("用户名", this.textBoxUserName, "textBoxUserName", 13);
            this.textBoxPassword.PasswordChar = '*';
            this.addRow("密码", this.textBoxPassword, "textBoxPassword", 14);
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(60, 440);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(110, 25);
            this.buttonOK.TabIndex = 15;
            this.buttonOK.Text = "选择楼块计算";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(190, 440);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 25);
            this.buttonCancel.TabIndex = 16;
            this.buttonCancel.Text = "取消";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // SunshineForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(322, 480);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SunshineForm";
            this.Text = "快速日照";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

    }

}
