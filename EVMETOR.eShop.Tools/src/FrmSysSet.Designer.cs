namespace EVMETOR.eShop.Tools
{
    partial class FrmSysSet
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnCancel = new EVMETOR.eShop.UIControl.ButtonEx(this.components);
            this.btnSave = new EVMETOR.eShop.UIControl.ButtonEx(this.components);
            this.label2 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rdbDaySumN = new System.Windows.Forms.RadioButton();
            this.rdbDaySumY = new System.Windows.Forms.RadioButton();
            this.rdbTempSheetN = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.rdbTempSheetY = new System.Windows.Forms.RadioButton();
            this.rdbBranchPriceN = new System.Windows.Forms.RadioButton();
            this.rdbBranchPriceY = new System.Windows.Forms.RadioButton();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.rdbCreateDBN = new System.Windows.Forms.RadioButton();
            this.rdbCreateDBY = new System.Windows.Forms.RadioButton();
            this.label8 = new System.Windows.Forms.Label();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.label13 = new System.Windows.Forms.Label();
            this.txtTempSheet = new EVMETOR.eShop.UIControl.TextBoxEx(this.components);
            this.label14 = new System.Windows.Forms.Label();
            this.dtTBTime = new System.Windows.Forms.DateTimePicker();
            this.pnlHideFunSet = new System.Windows.Forms.Panel();
            this.txtSaveCard = new EVMETOR.eShop.UIControl.TextBoxEx(this.components);
            this.label10 = new System.Windows.Forms.Label();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.rdbSaveCardN = new System.Windows.Forms.RadioButton();
            this.rdbSaveCardY = new System.Windows.Forms.RadioButton();
            this.label12 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.txtBranchPrice = new EVMETOR.eShop.UIControl.TextBoxEx(this.components);
            this.label6 = new System.Windows.Forms.Label();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.groupBox9 = new System.Windows.Forms.GroupBox();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.groupBox10 = new System.Windows.Forms.GroupBox();
            this.rdbServiceN = new System.Windows.Forms.RadioButton();
            this.rdbServiceY = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox11 = new System.Windows.Forms.GroupBox();
            this.txtCertificateCheckTime = new EVMETOR.eShop.UIControl.TextBoxEx(this.components);
            this.groupBox12 = new System.Windows.Forms.GroupBox();
            this.rdbCertificateCheckN = new System.Windows.Forms.RadioButton();
            this.rdbCertificateCheckY = new System.Windows.Forms.RadioButton();
            this.label15 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.rdbAppStartY = new System.Windows.Forms.RadioButton();
            this.groupBox13 = new System.Windows.Forms.GroupBox();
            this.groupBox14 = new System.Windows.Forms.GroupBox();
            this.rdbAppStartN = new System.Windows.Forms.RadioButton();
            this.label18 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.pnlHideFunSet.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.groupBox8.SuspendLayout();
            this.groupBox9.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.groupBox10.SuspendLayout();
            this.groupBox11.SuspendLayout();
            this.groupBox12.SuspendLayout();
            this.groupBox13.SuspendLayout();
            this.groupBox14.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = System.Drawing.Color.Transparent;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btnCancel.ForeColor = System.Drawing.Color.Transparent;
            this.btnCancel.Location = new System.Drawing.Point(263, 463);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(82, 27);
            this.btnCancel.TabIndex = 39;
            this.btnCancel.Text = "取消";
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnSave
            // 
            this.btnSave.BackColor = System.Drawing.Color.Transparent;
            this.btnSave.ForeColor = System.Drawing.Color.Transparent;
            this.btnSave.Location = new System.Drawing.Point(144, 463);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(82, 27);
            this.btnSave.TabIndex = 38;
            this.btnSave.Text = "保存";
            this.btnSave.UseVisualStyleBackColor = false;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label2.Location = new System.Drawing.Point(32, 27);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(65, 12);
            this.label2.TabIndex = 43;
            this.label2.Text = "是否启用：";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.BackColor = System.Drawing.Color.Transparent;
            this.label5.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label5.Location = new System.Drawing.Point(31, 30);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(65, 12);
            this.label5.TabIndex = 42;
            this.label5.Text = "是否启用：";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.BackColor = System.Drawing.Color.Transparent;
            this.label4.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label4.Location = new System.Drawing.Point(31, 29);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(65, 12);
            this.label4.TabIndex = 41;
            this.label4.Text = "是否启用：";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.BackColor = System.Drawing.Color.Transparent;
            this.label7.Location = new System.Drawing.Point(106, 54);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(65, 12);
            this.label7.TabIndex = 42;
            this.label7.Text = "启用日结：";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.rdbDaySumN);
            this.groupBox1.Controls.Add(this.rdbDaySumY);
            this.groupBox1.Location = new System.Drawing.Point(179, 37);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(126, 33);
            this.groupBox1.TabIndex = 47;
            this.groupBox1.TabStop = false;
            // 
            // rdbDaySumN
            // 
            this.rdbDaySumN.AutoSize = true;
            this.rdbDaySumN.Checked = true;
            this.rdbDaySumN.Location = new System.Drawing.Point(59, 11);
            this.rdbDaySumN.Name = "rdbDaySumN";
            this.rdbDaySumN.Size = new System.Drawing.Size(59, 16);
            this.rdbDaySumN.TabIndex = 48;
            this.rdbDaySumN.TabStop = true;
            this.rdbDaySumN.Text = "不启用";
            this.rdbDaySumN.UseVisualStyleBackColor = true;
            // 
            // rdbDaySumY
            // 
            this.rdbDaySumY.AutoSize = true;
            this.rdbDaySumY.Location = new System.Drawing.Point(6, 11);
            this.rdbDaySumY.Name = "rdbDaySumY";
            this.rdbDaySumY.Size = new System.Drawing.Size(47, 16);
            this.rdbDaySumY.TabIndex = 47;
            this.rdbDaySumY.Text = "启用";
            this.rdbDaySumY.UseVisualStyleBackColor = true;
            // 
            // rdbTempSheetN
            // 
            this.rdbTempSheetN.AutoSize = true;
            this.rdbTempSheetN.ForeColor = System.Drawing.SystemColors.ControlText;
            this.rdbTempSheetN.Location = new System.Drawing.Point(59, 11);
            this.rdbTempSheetN.Name = "rdbTempSheetN";
            this.rdbTempSheetN.Size = new System.Drawing.Size(59, 16);
            this.rdbTempSheetN.TabIndex = 48;
            this.rdbTempSheetN.Text = "不启用";
            this.rdbTempSheetN.UseVisualStyleBackColor = true;
            this.rdbTempSheetN.Click += new System.EventHandler(this.rdbTempSheetY_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.rdbTempSheetN);
            this.groupBox2.Controls.Add(this.rdbTempSheetY);
            this.groupBox2.Location = new System.Drawing.Point(94, 17);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(126, 33);
            this.groupBox2.TabIndex = 50;
            this.groupBox2.TabStop = false;
            // 
            // rdbTempSheetY
            // 
            this.rdbTempSheetY.AutoSize = true;
            this.rdbTempSheetY.Checked = true;
            this.rdbTempSheetY.ForeColor = System.Drawing.SystemColors.ControlText;
            this.rdbTempSheetY.Location = new System.Drawing.Point(6, 11);
            this.rdbTempSheetY.Name = "rdbTempSheetY";
            this.rdbTempSheetY.Size = new System.Drawing.Size(47, 16);
            this.rdbTempSheetY.TabIndex = 47;
            this.rdbTempSheetY.TabStop = true;
            this.rdbTempSheetY.Text = "启用";
            this.rdbTempSheetY.UseVisualStyleBackColor = true;
            this.rdbTempSheetY.Click += new System.EventHandler(this.rdbTempSheetY_Click);
            // 
            // rdbBranchPriceN
            // 
            this.rdbBranchPriceN.AutoSize = true;
            this.rdbBranchPriceN.ForeColor = System.Drawing.SystemColors.ControlText;
            this.rdbBranchPriceN.Location = new System.Drawing.Point(59, 11);
            this.rdbBranchPriceN.Name = "rdbBranchPriceN";
            this.rdbBranchPriceN.Size = new System.Drawing.Size(59, 16);
            this.rdbBranchPriceN.TabIndex = 48;
            this.rdbBranchPriceN.Text = "不启用";
            this.rdbBranchPriceN.UseVisualStyleBackColor = true;
            this.rdbBranchPriceN.Click += new System.EventHandler(this.rdbBranchPriceY_Click);
            // 
            // rdbBranchPriceY
            // 
            this.rdbBranchPriceY.AutoSize = true;
            this.rdbBranchPriceY.Checked = true;
            this.rdbBranchPriceY.ForeColor = System.Drawing.SystemColors.ControlText;
            this.rdbBranchPriceY.Location = new System.Drawing.Point(6, 11);
            this.rdbBranchPriceY.Name = "rdbBranchPriceY";
            this.rdbBranchPriceY.Size = new System.Drawing.Size(47, 16);
            this.rdbBranchPriceY.TabIndex = 47;
            this.rdbBranchPriceY.TabStop = true;
            this.rdbBranchPriceY.Text = "启用";
            this.rdbBranchPriceY.UseVisualStyleBackColor = true;
            this.rdbBranchPriceY.Click += new System.EventHandler(this.rdbBranchPriceY_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.rdbBranchPriceN);
            this.groupBox3.Controls.Add(this.rdbBranchPriceY);
            this.groupBox3.Location = new System.Drawing.Point(94, 17);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(126, 33);
            this.groupBox3.TabIndex = 51;
            this.groupBox3.TabStop = false;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.rdbCreateDBN);
            this.groupBox4.Controls.Add(this.rdbCreateDBY);
            this.groupBox4.Location = new System.Drawing.Point(95, 13);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(126, 33);
            this.groupBox4.TabIndex = 52;
            this.groupBox4.TabStop = false;
            // 
            // rdbCreateDBN
            // 
            this.rdbCreateDBN.AutoSize = true;
            this.rdbCreateDBN.Checked = true;
            this.rdbCreateDBN.ForeColor = System.Drawing.SystemColors.ControlText;
            this.rdbCreateDBN.Location = new System.Drawing.Point(59, 11);
            this.rdbCreateDBN.Name = "rdbCreateDBN";
            this.rdbCreateDBN.Size = new System.Drawing.Size(59, 16);
            this.rdbCreateDBN.TabIndex = 48;
            this.rdbCreateDBN.TabStop = true;
            this.rdbCreateDBN.Text = "不启用";
            this.rdbCreateDBN.UseVisualStyleBackColor = true;
            this.rdbCreateDBN.Click += new System.EventHandler(this.rdbCreateDBY_Click);
            // 
            // rdbCreateDBY
            // 
            this.rdbCreateDBY.AutoSize = true;
            this.rdbCreateDBY.ForeColor = System.Drawing.SystemColors.ControlText;
            this.rdbCreateDBY.Location = new System.Drawing.Point(6, 11);
            this.rdbCreateDBY.Name = "rdbCreateDBY";
            this.rdbCreateDBY.Size = new System.Drawing.Size(47, 16);
            this.rdbCreateDBY.TabIndex = 47;
            this.rdbCreateDBY.Text = "启用";
            this.rdbCreateDBY.UseVisualStyleBackColor = true;
            this.rdbCreateDBY.Click += new System.EventHandler(this.rdbCreateDBY_Click);
            // 
            // label8
            // 
            this.label8.AccessibleDescription = "";
            this.label8.AutoSize = true;
            this.label8.BackColor = System.Drawing.Color.Transparent;
            this.label8.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label8.Location = new System.Drawing.Point(246, 27);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(101, 12);
            this.label8.TabIndex = 53;
            this.label8.Text = "处理时间(每天)：";
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.groupBox2);
            this.groupBox5.Controls.Add(this.label13);
            this.groupBox5.Controls.Add(this.txtTempSheet);
            this.groupBox5.Controls.Add(this.label14);
            this.groupBox5.Controls.Add(this.label5);
            this.groupBox5.ForeColor = System.Drawing.Color.Blue;
            this.groupBox5.Location = new System.Drawing.Point(26, 43);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(437, 66);
            this.groupBox5.TabIndex = 58;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "临时单号数据清理";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.BackColor = System.Drawing.Color.Transparent;
            this.label13.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label13.Location = new System.Drawing.Point(376, 32);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(29, 12);
            this.label13.TabIndex = 67;
            this.label13.Text = "小时";
            // 
            // txtTempSheet
            // 
            this.txtTempSheet.Location = new System.Drawing.Point(339, 27);
            this.txtTempSheet.Name = "txtTempSheet";
            this.txtTempSheet.Size = new System.Drawing.Size(34, 21);
            this.txtTempSheet.TabIndex = 66;
            this.txtTempSheet.Text = "24";
            this.txtTempSheet.TextType = 10;
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.BackColor = System.Drawing.Color.Transparent;
            this.label14.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label14.Location = new System.Drawing.Point(281, 31);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(65, 12);
            this.label14.TabIndex = 65;
            this.label14.Text = "执行间隔：";
            // 
            // dtTBTime
            // 
            this.dtTBTime.CustomFormat = "HH:mm";
            this.dtTBTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtTBTime.Location = new System.Drawing.Point(339, 22);
            this.dtTBTime.Name = "dtTBTime";
            this.dtTBTime.ShowUpDown = true;
            this.dtTBTime.Size = new System.Drawing.Size(65, 21);
            this.dtTBTime.TabIndex = 80;
            // 
            // pnlHideFunSet
            // 
            this.pnlHideFunSet.Controls.Add(this.txtSaveCard);
            this.pnlHideFunSet.Controls.Add(this.label10);
            this.pnlHideFunSet.Controls.Add(this.groupBox6);
            this.pnlHideFunSet.Controls.Add(this.label12);
            this.pnlHideFunSet.Controls.Add(this.label7);
            this.pnlHideFunSet.Controls.Add(this.label11);
            this.pnlHideFunSet.Controls.Add(this.groupBox1);
            this.pnlHideFunSet.Location = new System.Drawing.Point(18, 525);
            this.pnlHideFunSet.Name = "pnlHideFunSet";
            this.pnlHideFunSet.Size = new System.Drawing.Size(450, 79);
            this.pnlHideFunSet.TabIndex = 59;
            // 
            // txtSaveCard
            // 
            this.txtSaveCard.Location = new System.Drawing.Point(368, 15);
            this.txtSaveCard.Name = "txtSaveCard";
            this.txtSaveCard.Size = new System.Drawing.Size(34, 21);
            this.txtSaveCard.TabIndex = 60;
            this.txtSaveCard.Text = "0.5";
            this.txtSaveCard.TextType = 10;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.BackColor = System.Drawing.Color.Transparent;
            this.label10.Location = new System.Drawing.Point(22, 18);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(149, 12);
            this.label10.TabIndex = 58;
            this.label10.Text = "储值数据检查(服务自动)：";
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.rdbSaveCardN);
            this.groupBox6.Controls.Add(this.rdbSaveCardY);
            this.groupBox6.Location = new System.Drawing.Point(178, 5);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(126, 33);
            this.groupBox6.TabIndex = 59;
            this.groupBox6.TabStop = false;
            // 
            // rdbSaveCardN
            // 
            this.rdbSaveCardN.AutoSize = true;
            this.rdbSaveCardN.Checked = true;
            this.rdbSaveCardN.Location = new System.Drawing.Point(59, 11);
            this.rdbSaveCardN.Name = "rdbSaveCardN";
            this.rdbSaveCardN.Size = new System.Drawing.Size(59, 16);
            this.rdbSaveCardN.TabIndex = 48;
            this.rdbSaveCardN.TabStop = true;
            this.rdbSaveCardN.Text = "不启用";
            this.rdbSaveCardN.UseVisualStyleBackColor = true;
            this.rdbSaveCardN.Click += new System.EventHandler(this.rdbSaveCardY_Click);
            // 
            // rdbSaveCardY
            // 
            this.rdbSaveCardY.AutoSize = true;
            this.rdbSaveCardY.Location = new System.Drawing.Point(6, 11);
            this.rdbSaveCardY.Name = "rdbSaveCardY";
            this.rdbSaveCardY.Size = new System.Drawing.Size(47, 16);
            this.rdbSaveCardY.TabIndex = 47;
            this.rdbSaveCardY.Text = "启用";
            this.rdbSaveCardY.UseVisualStyleBackColor = true;
            this.rdbSaveCardY.Click += new System.EventHandler(this.rdbSaveCardY_Click);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.BackColor = System.Drawing.Color.Transparent;
            this.label12.Location = new System.Drawing.Point(305, 19);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(65, 12);
            this.label12.TabIndex = 59;
            this.label12.Text = "执行间隔：";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.BackColor = System.Drawing.Color.Transparent;
            this.label11.Location = new System.Drawing.Point(405, 20);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(29, 12);
            this.label11.TabIndex = 61;
            this.label11.Text = "小时";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label3.Location = new System.Drawing.Point(376, 29);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(29, 12);
            this.label3.TabIndex = 64;
            this.label3.Text = "小时";
            // 
            // txtBranchPrice
            // 
            this.txtBranchPrice.Location = new System.Drawing.Point(339, 24);
            this.txtBranchPrice.Name = "txtBranchPrice";
            this.txtBranchPrice.Size = new System.Drawing.Size(34, 21);
            this.txtBranchPrice.TabIndex = 63;
            this.txtBranchPrice.Text = "0.5";
            this.txtBranchPrice.TextType = 10;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.BackColor = System.Drawing.Color.Transparent;
            this.label6.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label6.Location = new System.Drawing.Point(281, 28);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(65, 12);
            this.label6.TabIndex = 62;
            this.label6.Text = "执行间隔：";
            // 
            // groupBox8
            // 
            this.groupBox8.Controls.Add(this.txtBranchPrice);
            this.groupBox8.Controls.Add(this.groupBox3);
            this.groupBox8.Controls.Add(this.label4);
            this.groupBox8.Controls.Add(this.label6);
            this.groupBox8.Controls.Add(this.label3);
            this.groupBox8.ForeColor = System.Drawing.Color.Blue;
            this.groupBox8.Location = new System.Drawing.Point(26, 115);
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.Size = new System.Drawing.Size(437, 66);
            this.groupBox8.TabIndex = 81;
            this.groupBox8.TabStop = false;
            this.groupBox8.Text = "机构价格表检查";
            // 
            // groupBox9
            // 
            this.groupBox9.Controls.Add(this.groupBox4);
            this.groupBox9.Controls.Add(this.label2);
            this.groupBox9.Controls.Add(this.dtTBTime);
            this.groupBox9.Controls.Add(this.label8);
            this.groupBox9.ForeColor = System.Drawing.Color.Blue;
            this.groupBox9.Location = new System.Drawing.Point(26, 187);
            this.groupBox9.Name = "groupBox9";
            this.groupBox9.Size = new System.Drawing.Size(437, 64);
            this.groupBox9.TabIndex = 82;
            this.groupBox9.TabStop = false;
            this.groupBox9.Text = "预处理前台全部数据";
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.groupBox10);
            this.groupBox7.Controls.Add(this.label1);
            this.groupBox7.ForeColor = System.Drawing.Color.Blue;
            this.groupBox7.Location = new System.Drawing.Point(26, 260);
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.Size = new System.Drawing.Size(437, 47);
            this.groupBox7.TabIndex = 83;
            this.groupBox7.TabStop = false;
            this.groupBox7.Text = "监控服务";
            // 
            // groupBox10
            // 
            this.groupBox10.Controls.Add(this.rdbServiceN);
            this.groupBox10.Controls.Add(this.rdbServiceY);
            this.groupBox10.Location = new System.Drawing.Point(94, 8);
            this.groupBox10.Name = "groupBox10";
            this.groupBox10.Size = new System.Drawing.Size(126, 33);
            this.groupBox10.TabIndex = 54;
            this.groupBox10.TabStop = false;
            // 
            // rdbServiceN
            // 
            this.rdbServiceN.AutoSize = true;
            this.rdbServiceN.ForeColor = System.Drawing.SystemColors.ControlText;
            this.rdbServiceN.Location = new System.Drawing.Point(59, 11);
            this.rdbServiceN.Name = "rdbServiceN";
            this.rdbServiceN.Size = new System.Drawing.Size(59, 16);
            this.rdbServiceN.TabIndex = 48;
            this.rdbServiceN.Text = "不启动";
            this.rdbServiceN.UseVisualStyleBackColor = true;
            // 
            // rdbServiceY
            // 
            this.rdbServiceY.AutoSize = true;
            this.rdbServiceY.Checked = true;
            this.rdbServiceY.ForeColor = System.Drawing.SystemColors.ControlText;
            this.rdbServiceY.Location = new System.Drawing.Point(6, 11);
            this.rdbServiceY.Name = "rdbServiceY";
            this.rdbServiceY.Size = new System.Drawing.Size(47, 16);
            this.rdbServiceY.TabIndex = 47;
            this.rdbServiceY.TabStop = true;
            this.rdbServiceY.Text = "启动";
            this.rdbServiceY.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label1.Location = new System.Drawing.Point(31, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(65, 12);
            this.label1.TabIndex = 53;
            this.label1.Text = "自动启动：";
            // 
            // groupBox11
            // 
            this.groupBox11.Controls.Add(this.txtCertificateCheckTime);
            this.groupBox11.Controls.Add(this.groupBox12);
            this.groupBox11.Controls.Add(this.label15);
            this.groupBox11.Controls.Add(this.label16);
            this.groupBox11.Controls.Add(this.label17);
            this.groupBox11.ForeColor = System.Drawing.Color.Blue;
            this.groupBox11.Location = new System.Drawing.Point(26, 313);
            this.groupBox11.Name = "groupBox11";
            this.groupBox11.Size = new System.Drawing.Size(437, 66);
            this.groupBox11.TabIndex = 84;
            this.groupBox11.TabStop = false;
            this.groupBox11.Text = "许可证服务自动检查";
            // 
            // txtCertificateCheckTime
            // 
            this.txtCertificateCheckTime.Location = new System.Drawing.Point(339, 24);
            this.txtCertificateCheckTime.Name = "txtCertificateCheckTime";
            this.txtCertificateCheckTime.Size = new System.Drawing.Size(34, 21);
            this.txtCertificateCheckTime.TabIndex = 63;
            this.txtCertificateCheckTime.Text = "0.1";
            this.txtCertificateCheckTime.TextType = 10;
            // 
            // groupBox12
            // 
            this.groupBox12.Controls.Add(this.rdbCertificateCheckN);
            this.groupBox12.Controls.Add(this.rdbCertificateCheckY);
            this.groupBox12.Location = new System.Drawing.Point(94, 17);
            this.groupBox12.Name = "groupBox12";
            this.groupBox12.Size = new System.Drawing.Size(126, 33);
            this.groupBox12.TabIndex = 51;
            this.groupBox12.TabStop = false;
            // 
            // rdbCertificateCheckN
            // 
            this.rdbCertificateCheckN.AutoSize = true;
            this.rdbCertificateCheckN.ForeColor = System.Drawing.SystemColors.ControlText;
            this.rdbCertificateCheckN.Location = new System.Drawing.Point(59, 11);
            this.rdbCertificateCheckN.Name = "rdbCertificateCheckN";
            this.rdbCertificateCheckN.Size = new System.Drawing.Size(59, 16);
            this.rdbCertificateCheckN.TabIndex = 48;
            this.rdbCertificateCheckN.Text = "不启用";
            this.rdbCertificateCheckN.UseVisualStyleBackColor = true;
            this.rdbCertificateCheckN.Click += new System.EventHandler(this.rdbCertificateCheckY_Click);
            // 
            // rdbCertificateCheckY
            // 
            this.rdbCertificateCheckY.AutoSize = true;
            this.rdbCertificateCheckY.Checked = true;
            this.rdbCertificateCheckY.ForeColor = System.Drawing.SystemColors.ControlText;
            this.rdbCertificateCheckY.Location = new System.Drawing.Point(6, 11);
            this.rdbCertificateCheckY.Name = "rdbCertificateCheckY";
            this.rdbCertificateCheckY.Size = new System.Drawing.Size(47, 16);
            this.rdbCertificateCheckY.TabIndex = 47;
            this.rdbCertificateCheckY.TabStop = true;
            this.rdbCertificateCheckY.Text = "启用";
            this.rdbCertificateCheckY.UseVisualStyleBackColor = true;
            this.rdbCertificateCheckY.Click += new System.EventHandler(this.rdbCertificateCheckY_Click);
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.BackColor = System.Drawing.Color.Transparent;
            this.label15.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label15.Location = new System.Drawing.Point(31, 31);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(65, 12);
            this.label15.TabIndex = 41;
            this.label15.Text = "是否启用：";
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.BackColor = System.Drawing.Color.Transparent;
            this.label16.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label16.Location = new System.Drawing.Point(281, 28);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(65, 12);
            this.label16.TabIndex = 62;
            this.label16.Text = "执行间隔：";
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.BackColor = System.Drawing.Color.Transparent;
            this.label17.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label17.Location = new System.Drawing.Point(376, 29);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(29, 12);
            this.label17.TabIndex = 64;
            this.label17.Text = "小时";
            // 
            // rdbAppStartY
            // 
            this.rdbAppStartY.AutoSize = true;
            this.rdbAppStartY.Checked = true;
            this.rdbAppStartY.ForeColor = System.Drawing.SystemColors.ControlText;
            this.rdbAppStartY.Location = new System.Drawing.Point(7, 10);
            this.rdbAppStartY.Name = "rdbAppStartY";
            this.rdbAppStartY.Size = new System.Drawing.Size(47, 16);
            this.rdbAppStartY.TabIndex = 47;
            this.rdbAppStartY.TabStop = true;
            this.rdbAppStartY.Text = "启动";
            this.rdbAppStartY.UseVisualStyleBackColor = true;
            // 
            // groupBox13
            // 
            this.groupBox13.Controls.Add(this.groupBox14);
            this.groupBox13.Controls.Add(this.label18);
            this.groupBox13.ForeColor = System.Drawing.Color.Blue;
            this.groupBox13.Location = new System.Drawing.Point(26, 386);
            this.groupBox13.Name = "groupBox13";
            this.groupBox13.Size = new System.Drawing.Size(437, 61);
            this.groupBox13.TabIndex = 85;
            this.groupBox13.TabStop = false;
            this.groupBox13.Text = "系统监控中心开机启动";
            // 
            // groupBox14
            // 
            this.groupBox14.Controls.Add(this.rdbAppStartN);
            this.groupBox14.Controls.Add(this.rdbAppStartY);
            this.groupBox14.Location = new System.Drawing.Point(89, 16);
            this.groupBox14.Name = "groupBox14";
            this.groupBox14.Size = new System.Drawing.Size(126, 33);
            this.groupBox14.TabIndex = 54;
            this.groupBox14.TabStop = false;
            // 
            // rdbAppStartN
            // 
            this.rdbAppStartN.AutoSize = true;
            this.rdbAppStartN.ForeColor = System.Drawing.SystemColors.ControlText;
            this.rdbAppStartN.Location = new System.Drawing.Point(58, 10);
            this.rdbAppStartN.Name = "rdbAppStartN";
            this.rdbAppStartN.Size = new System.Drawing.Size(59, 16);
            this.rdbAppStartN.TabIndex = 48;
            this.rdbAppStartN.Text = "不启动";
            this.rdbAppStartN.UseVisualStyleBackColor = true;
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.BackColor = System.Drawing.Color.Transparent;
            this.label18.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label18.Location = new System.Drawing.Point(26, 30);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(65, 12);
            this.label18.TabIndex = 53;
            this.label18.Text = "是否启动：";
            // 
            // FrmSysSet
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(240, 240, 240);
            this.ClientSize = new System.Drawing.Size(493, 506);
            this.Controls.Add(this.groupBox13);
            this.Controls.Add(this.groupBox11);
            this.Controls.Add(this.groupBox7);
            this.Controls.Add(this.groupBox9);
            this.Controls.Add(this.groupBox8);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.groupBox5);
            this.Controls.Add(this.pnlHideFunSet);
            this.Name = "FrmSysSet";
            this.Tag = "";
            this.Text = "监控设置";
            this.Load += new System.EventHandler(this.FrmSysSet_Load);
            this.Controls.SetChildIndex(this.pnlHideFunSet, 0);
            this.Controls.SetChildIndex(this.groupBox5, 0);
            this.Controls.SetChildIndex(this.btnSave, 0);
            this.Controls.SetChildIndex(this.btnCancel, 0);
            this.Controls.SetChildIndex(this.groupBox8, 0);
            this.Controls.SetChildIndex(this.groupBox9, 0);
            this.Controls.SetChildIndex(this.groupBox7, 0);
            this.Controls.SetChildIndex(this.groupBox11, 0);
            this.Controls.SetChildIndex(this.groupBox13, 0);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.pnlHideFunSet.ResumeLayout(false);
            this.pnlHideFunSet.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.groupBox8.ResumeLayout(false);
            this.groupBox8.PerformLayout();
            this.groupBox9.ResumeLayout(false);
            this.groupBox9.PerformLayout();
            this.groupBox7.ResumeLayout(false);
            this.groupBox7.PerformLayout();
            this.groupBox10.ResumeLayout(false);
            this.groupBox10.PerformLayout();
            this.groupBox11.ResumeLayout(false);
            this.groupBox11.PerformLayout();
            this.groupBox12.ResumeLayout(false);
            this.groupBox12.PerformLayout();
            this.groupBox13.ResumeLayout(false);
            this.groupBox13.PerformLayout();
            this.groupBox14.ResumeLayout(false);
            this.groupBox14.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private EVMETOR.eShop.UIControl.ButtonEx btnCancel;
        private EVMETOR.eShop.UIControl.ButtonEx btnSave;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton rdbDaySumN;
        private System.Windows.Forms.RadioButton rdbDaySumY;
        private System.Windows.Forms.RadioButton rdbTempSheetN;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton rdbTempSheetY;
        private System.Windows.Forms.RadioButton rdbBranchPriceN;
        private System.Windows.Forms.RadioButton rdbBranchPriceY;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.RadioButton rdbCreateDBN;
        private System.Windows.Forms.RadioButton rdbCreateDBY;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.RadioButton rdbSaveCardN;
        private System.Windows.Forms.RadioButton rdbSaveCardY;
        private System.Windows.Forms.Label label13;
        private EVMETOR.eShop.UIControl.TextBoxEx txtTempSheet;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label3;
        private EVMETOR.eShop.UIControl.TextBoxEx txtBranchPrice;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label11;
        private EVMETOR.eShop.UIControl.TextBoxEx txtSaveCard;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Panel pnlHideFunSet;
        private System.Windows.Forms.DateTimePicker dtTBTime;
        private System.Windows.Forms.GroupBox groupBox8;
        private System.Windows.Forms.GroupBox groupBox9;
        private System.Windows.Forms.GroupBox groupBox7;
        private System.Windows.Forms.GroupBox groupBox10;
        private System.Windows.Forms.RadioButton rdbServiceN;
        private System.Windows.Forms.RadioButton rdbServiceY;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox11;
        private EVMETOR.eShop.UIControl.TextBoxEx txtCertificateCheckTime;
        private System.Windows.Forms.GroupBox groupBox12;
        private System.Windows.Forms.RadioButton rdbCertificateCheckN;
        private System.Windows.Forms.RadioButton rdbCertificateCheckY;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.RadioButton rdbAppStartY;
        private System.Windows.Forms.GroupBox groupBox13;
        private System.Windows.Forms.GroupBox groupBox14;
        private System.Windows.Forms.RadioButton rdbAppStartN;
        private System.Windows.Forms.Label label18;
    }
}
