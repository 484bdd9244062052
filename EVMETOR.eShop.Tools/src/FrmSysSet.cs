/*
 * Lets an operator view and change the monitoring center's settings. On load it reads each switch
 * and interval through DBCommon.GetSystemValue, checks whether a value named AppName exists under
 * the machine-wide Run registry key, and sets the radio pairs and text boxes to match. The Y/N
 * click handlers enable or disable each dependent input to match its switch, and InitControl runs
 * them once after loading so the inputs agree with the loaded state. Save first checks the install
 * location and the four hour intervals. It then writes each setting back with SetSystemValue plus
 * a log entry, starts or stops the monitoring service, and adds or removes the Run entry.
 */
using EVMETOR.Common;
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.ServiceProcess;
using Microsoft.Win32;
using System.IO;

namespace EVMETOR.eShop.Tools
{
    public partial class FrmSysSet : UIControl.FrmBase
    {
        /// <summary>
        /// Used as the value name under the Run registry key and as the last argument of every
        /// LogDal.SaveLog call here, so the start-at-boot state written by save is the same name
        /// load looks for.
        /// </summary>
        private const string AppName = "eShop系统监控中心";

        /// <summary>
        /// Main window whose picture boxes named picOpen and picServerStart get new images when
        /// save starts or stops the service; only the second constructor assigns it.
        /// </summary>
        private FrmMain _frmMain = null;
        public FrmSysSet()
        {
            InitializeComponent();
            // FrmFunName is copied after InitializeComponent because the designer code is what
            // assigns Text, so here it receives the caption 监控设置.
            this.FrmFunName = this.Text;
        }

        public FrmSysSet(FrmMain parentObj)
        {
            InitializeComponent();
            this.FrmFunName = this.Text;
            // Kept so btnSave_Click can swap the main window's service status images after
            // changing the service state.
            _frmMain = parentObj;
        }

        #region 事件

        private void FrmSysSet_Load(object sender, EventArgs e)
        {
            // All reads share one try, so a failure at any step stops the remaining controls from
            // being loaded and InitControl from running.
            try
            {
                //日结
                string daySum = DBCommon.GetSystemValue("Mt_DaySum", "0");
                // Only the exact string "1" counts as enabled; any other stored value takes the
                // else branch. With "0" passed as the fallback, day-end ends up on rdbDaySumN,
                // matching the designer default.
                if (daySum == "1")
                {
                    rdbDaySumY.Checked = true;
                    rdbDaySumN.Checked = false;
                }
                else
                {
                    rdbDaySumY.Checked = false;
                    rdbDaySumN.Checked = true;
                }
                //临时单号清理
                string mtTempSheet = DBCommon.GetSystemValue("Mt_TempSheet", "1");
                // The fallback here is "1", which agrees with the designer, where rdbTempSheetY
                // starts checked.
                if (mtTempSheet == "1")
                {
                    rdbTempSheetY.Checked = true;
                    rdbTempSheetN.Checked = false;
                }
                else
                {
                    rdbTempSheetY.Checked = false;
                    rdbTempSheetN.Checked = true;
                }
                //小时
                txtTempSheet.Text = DBCommon.GetSystemValue("Mt_TempSheetTime", "24");
                //机构价格表检查
                string mtBranchPrice = DBCommon.GetSystemValue("Mt_BranchPrice", "1");
                // Same "1"-only rule for the branch price check, whose fallback "1" also matches
                // the designer default. The hour value below falls back to "0.5", the same text
                // the designer puts in the box.
                if (mtBranchPrice == "1")
                {
                    rdbBranchPriceY.Checked = true;
                    rdbBranchPriceN.Checked = false;
                }
                else
                {
                    rdbBranchPriceY.Checked = false;
                    rdbBranchPriceN.Checked = true;
                }
                //小时
                txtBranchPrice.Text = DBCommon.GetSystemValue("Mt_BranchPriceTime", "0.5");
                //储值数据检查
                string mtSaveCard = DBCommon.GetSystemValue("Mt_RPSaveData", "0");
                // The stored-value check controls sit on pnlHideFunSet, which the designer places
                // at y 525, below the 506-pixel client height. They are still loaded here and
                // saved by btnSave_Click.
                if (mtSaveCard == "1")
                {
                    rdbSaveCardY.Checked = true;
                    rdbSaveCardN.Checked = false;
                }
                else
                {
                    rdbSaveCardY.Checked = false;
                    rdbSaveCardN.Checked = true;
                }
                //小时
                txtSaveCard.Text = DBCommon.GetSystemValue("Mt_RPSaveDataTime", "0.5");
                //预处理前台数据
                string mtCreateDB = DBCommon.GetSystemValue("Mt_CreateDB", "0");
                //启用
                if (mtCreateDB == "1")
                {
                    // Pre-processing defaults to off via the "0" fallback. The time that follows
                    // is assigned as text to a picker using the designer's "HH:mm" custom format,
                    // e.g. "02:00".
                    rdbCreateDBY.Checked = true;
                    rdbCreateDBN.Checked = false;
                }
                else
                {
                    rdbCreateDBY.Checked = false;
                    rdbCreateDBN.Checked = true;
                }
                //处理时间
                this.dtTBTime.Text = DBCommon.GetSystemValue("Mt_CreateDBTime", "02:00");
                //监控服务
                string mtService = DBCommon.GetSystemValue("Mt_eShopService", "1");
                // The radio reflects only the stored switch, not whether the service is actually
                // running or installed.
                if (mtService == "1")
                {
                    rdbServiceY.Checked = true;
                    rdbServiceN.Checked = false;
                }
                else
                {
                    rdbServiceY.Checked = false;
                    rdbServiceN.Checked = true;
                }
                //许可证服务自动检查
                string customerCertCheck = DBCommon.GetSystemValue("Mt_CertCheck", "1");
                // Licence check uses the same "1"-only rule. Its hour fallback "0.1" matches the
                // designer text of txtCertificateCheckTime.
                if (customerCertCheck == "1")
                {
                    rdbCertificateCheckY.Checked = true;
                    rdbCertificateCheckN.Checked = false;
                }
                else
                {
                    rdbCertificateCheckY.Checked = false;
                    rdbCertificateCheckN.Checked = true;
                }
                //小时
                txtCertificateCheckTime.Text = DBCommon.GetSystemValue("Mt_CertCheckTime", "0.1");
                //系统监控中心开机启动
                RegistryKey localMachine = Registry.LocalMachine;
                // CreateSubKey opens the HKLM Run key for writing, creating it if absent. This
                // needs write rights on HKLM; any exception is reported by the catch below.
                RegistryKey runKey = localMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");   //开机自动启动,\Run是注册表项
                // Only the presence of a value named AppName is tested; the stored path is not
                // compared with this program's location.
                if (runKey.GetValue(AppName) != null)
                {
                    rdbAppStartY.Checked = true;
                    rdbAppStartN.Checked = false;
                }
                else
                {
                    rdbAppStartY.Checked = false;
                    rdbAppStartN.Checked = true;
                }
                // Both keys are closed here on the success path. If an exception is thrown before
                // this line, control goes straight to the catch.
                localMachine.Close();
                runKey.Close();

                //设置控件显示
                this.InitControl();
            }
            catch (Exception ex)
            {
                // The message shows only the exception text. Controls not yet reached keep their
                // designer defaults.
                MessageBox.Show("加载设置信息出错：" + ex.Message, Gfunc.AppTitle);
            }
        }

        /// <summary>
        /// Must run after the radio buttons are set, because each handler reads the Y button's
        /// Checked state to enable or disable its input. The monitoring service and start-at-boot
        /// switches have no dependent input, so they are not included.
        /// </summary>
        private void InitControl()
        {
            //临时单号数据清理
            rdbTempSheetY_Click(null, null);
            //机构价格表检查
            rdbBranchPriceY_Click(null, null);
            //预处理前台数据
            rdbCreateDBY_Click(null, null);
            //储值数据检查
            rdbSaveCardY_Click(null, null);
            //许可证服务自动检查
            rdbCertificateCheckY_Click(null, null);
        }

        /// <summary>
        /// Validation runs first and returns before anything is written, so a rejected value leaves
        /// every stored setting unchanged.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            //服务器安装位置
            string eShopInstallLocation = Gfunc.GetConfigValue("InstallLocation", "");
            // InstallLocation is required because it is combined into Mt_SetUpURL further down. An
            // empty or missing value stops the save.
            if (string.IsNullOrEmpty(eShopInstallLocation))
            {
                MessageBox.Show("站点安装路径配置信息缺失!", Gfunc.AppTitle);
                return;
            }

            //临时单号清理频率
            if (txtTempSheet.Text.Trim() != "")
            {
                // The range check runs only on non-empty text; an empty box skips it and is later
                // saved as its fallback. The value converted by TryDec must be above 0 and at most
                // 24: "24" passes, while "0" and "25" are rejected. The check runs even when the
                // switch is off and the box is disabled.
                if (txtTempSheet.Text.Trim().TryDec() > 24 || txtTempSheet.Text.Trim().TryDec() <= 0)
                {
                    MessageBox.Show("执行间隔时间需在0至24之间！", Gfunc.AppTitle);
                    txtTempSheet.Focus();
                    return;
                }
                else
                {
                    // Splitting on '.' finds a fractional part. Two or more digits after the first
                    // dot are rejected, so "0.5" passes and "0.25" fails, which limits intervals
                    // to one decimal place.
                    if (txtTempSheet.Text.Trim().Split('.').Length > 1)
                    {
                        if (txtTempSheet.Text.Trim().Split('.')[1].Length >= 2)
                        {
                            MessageBox.Show("执行间隔时间不能存在两位小数！", Gfunc.AppTitle);
                            txtTempSheet.Focus();
                            return;
                        }
                    }
                }
            }

            //机构价格表检查频率
            if (txtBranchPrice.Text.Trim() != "")
            {
                // Same range and one-decimal rules as the temp-sheet interval, applied to the
                // branch price check hours.
                if (txtBranchPrice.Text.Trim().TryDec() > 24 || txtBranchPrice.Text.Trim().TryDec() <= 0)
                {
                    MessageBox.Show("执行间隔时间需在0至24之间！", Gfunc.AppTitle);
                    txtBranchPrice.Focus();
                    return;
                }
                else
                {
                    if (txtBranchPrice.Text.Trim().Split('.').Length > 1)
                    {
                        if (txtBranchPrice.Text.Trim().Split('.')[1].Length >= 2)
                        {
                            MessageBox.Show("执行间隔时间不能存在两位小数！", Gfunc.AppTitle);
                            txtBranchPrice.Focus();
                            return;
                        }
                    }
                }
            }

            //储值数据检查频率
            if (txtSaveCard.Text.Trim() != "")
            {
                // Same rules for the stored-value check hours, even though its controls sit on
                // pnlHideFunSet.
                if (txtSaveCard.Text.Trim().TryDec() > 24 || txtSaveCard.Text.Trim().TryDec() <= 0)
                {
                    MessageBox.Show("执行间隔时间需在0至24之间！", Gfunc.AppTitle);
                    txtSaveCard.Focus();
                    return;
                }
                else
                {
                    if (txtSaveCard.Text.Trim().Split('.').Length > 1)
                    {
                        if (txtSaveCard.Text.Trim().Split('.')[1].Length >= 2)
                        {
                            MessageBox.Show("执行间隔时间不能存在两位小数！", Gfunc.AppTitle);
                            txtSaveCard.Focus();
                            return;
                        }
                    }
                }
            }

            //许可证服务自动检查频率
            if (txtCertificateCheckTime.Text.Trim() != "")
            {
                // Same rules for the licence check hours. For example, its default "0.1" passes
                // both checks.
                if (txtCertificateCheckTime.Text.Trim().TryDec() > 24 || txtCertificateCheckTime.Text.Trim().TryDec() <= 0)
                {
                    MessageBox.Show("执行间隔时间需在0至24之间！", Gfunc.AppTitle);
                    txtCertificateCheckTime.Focus();
                    return;
                }
                else
                {
                    if (txtCertificateCheckTime.Text.Trim().Split('.').Length > 1)
                    {
                        if (txtCertificateCheckTime.Text.Trim().Split('.')[1].Length >= 2)
                        {
                            MessageBox.Show("执行间隔时间不能存在两位小数！", Gfunc.AppTitle);
                            txtCertificateCheckTime.Focus();
                            return;
                        }
                    }
                }
            }

            // The writes below run one after another with no rollback. An exception partway
            // through leaves the earlier settings already stored and logged.
            try
            {
                string logName = "监控设置";
                // Passed as the handle type on every log entry this save writes.
                string handleTypeValue = "U";
                //日结记录
                string daySumValue = "0";
                if (rdbDaySumY.Checked)
                {
                    daySumValue = "1";
                }
                // Stores "1" or "0", the same encoding Load tests for.
                DBCommon.SetSystemValue("Mt_DaySum", daySumValue);
                LogDal.SaveLog("启用日志:" + (rdbDaySumY.Checked ? "启用" : "不启用"),
                                                    LogType.普通日志,
                                                    logName,
                                                    handleTypeValue,
                                                    "",
                                                    AppName);

                //临时单号清理
                string tempSheetValue = "0";
                if (rdbTempSheetY.Checked)
                {
                    tempSheetValue = "1";
                }
                DBCommon.SetSystemValue("Mt_TempSheet", tempSheetValue);
                // An empty box is stored as "24", the same fallback Load passes, so a cleared
                // field reads back as 24. The log line below repeats the same substitution.
                DBCommon.SetSystemValue("Mt_TempSheetTime", txtTempSheet.Text == "" ? "24" : txtTempSheet.Text);
                LogDal.SaveLog("临时单号清理:" + (rdbTempSheetY.Checked ? "启用" : "不启用"),
                                                    LogType.普通日志,
                                                    logName,
                                                    handleTypeValue,
                                                    "",
                                                    AppName);
                LogDal.SaveLog("临时单号清理频率:" + (txtTempSheet.Text == "" ? "24" : txtTempSheet.Text),
                                                    LogType.普通日志,
                                                    logName,
                                                    handleTypeValue,
                                                    "",
                                                    AppName);

                //机构价格表检查
                string tempBranchPriceValue = "0";
                if (rdbBranchPriceY.Checked)
                {
                    tempBranchPriceValue = "1";
                }
                DBCommon.SetSystemValue("Mt_BranchPrice", tempBranchPriceValue);
                // Empty text is stored as "0.5", matching Load's fallback for Mt_BranchPriceTime.
                DBCommon.SetSystemValue("Mt_BranchPriceTime", txtBranchPrice.Text == "" ? "0.5" : txtBranchPrice.Text);
                LogDal.SaveLog("机构价格表检查(服务自动):" + (rdbBranchPriceY.Checked ? "启用" : "不启用"),
                                                    LogType.普通日志,
                                                    logName,
                                                    handleTypeValue,
                                                    "",
                                                    AppName);
                LogDal.SaveLog("机构价格表检查频率:" + (txtBranchPrice.Text == "" ? "0.5" : txtBranchPrice.Text),
                                                    LogType.普通日志,
                                                    logName,
                                                    handleTypeValue,
                                                    "",
                                                    AppName);

                //储值数据检查
                string tempSaveCardValue = "0";
                if (rdbSaveCardY.Checked)
                {
                    tempSaveCardValue = "1";
                }
                DBCommon.SetSystemValue("Mt_RPSaveData", tempSaveCardValue);
                // Empty text is stored as "0.5", matching Load's fallback for Mt_RPSaveDataTime.
                DBCommon.SetSystemValue("Mt_RPSaveDataTime", txtSaveCard.Text == "" ? "0.5" : txtSaveCard.Text);
                LogDal.SaveLog("储值卡异常检查(服务自动):" + (rdbSaveCardY.Checked ? "启用" : "不启用"),
                                                    LogType.普通日志,
                                                    logName,
                                                    handleTypeValue,
                                                    "",
                                                    AppName);
                LogDal.SaveLog("储值卡异常检查频率:" + (txtSaveCard.Text == "" ? "0.5" : txtSaveCard.Text),
                                                    LogType.普通日志,
                                                    logName,
                                                    handleTypeValue,
                                                    "",
                                                    AppName);

                //预处理前台数据
                string createDBValue = "0";
                if (rdbCreateDBY.Checked)
                {
                    createDBValue = "1";
                }
                DBCommon.SetSystemValue("Mt_CreateDB", createDBValue);
                // Stored as the picker's displayed text in "HH:mm" form, e.g. "02:00", which Load
                // assigns straight back to the picker.
                DBCommon.SetSystemValue("Mt_CreateDBTime", this.dtTBTime.Text);

                // Path.Combine joins the install location with the fixed relative folder. For
                // example, "D:\eShop" gives "D:\eShop\webservice\zip".
                DBCommon.SetSystemValue("Mt_SetUpURL", Path.Combine(eShopInstallLocation, @"webservice\zip"));

                LogDal.SaveLog("预处理前台全部数据:" + (rdbCreateDBY.Checked ? "启用" : "不启用"),
                                                    LogType.普通日志,
                                                    logName,
                                                    handleTypeValue,
                                                    "",
                                                    AppName);
                LogDal.SaveLog("预处理前台全部数据时间(每天):" + this.dtTBTime.Text,
                                                    LogType.普通日志,
                                                    logName,
                                                    handleTypeValue,
                                                    "",
                                                    AppName);
                
                //监听是否自动启动
                string mtValue = "1";
                //监听自动启动设置
                string serviceName = "eShop监控服务";
                // Only binds the name. The service is not queried until Status is read below.
                ServiceController sc_eShopService = new ServiceController(serviceName); //服务名称，要根据这个名称获取服务
                // The same cmd.exe start info serves both branches; only Arguments differs.
                ProcessStartInfo start = new ProcessStartInfo();
                start.FileName = "cmd.exe";
                start.CreateNoWindow = false;
                start.WindowStyle = ProcessWindowStyle.Hidden;
                if (rdbServiceY.Checked)
                {
                    mtValue = "1";
                    // ServiceIsExisted is checked first so Status is never read for a service that
                    // is not installed. Starting, swapping images and changing the start type all
                    // happen only when the service exists and is not already running.
                    if (ServiceIsExisted(serviceName) && sc_eShopService.Status != ServiceControllerStatus.Running)
                    {
                        // Start returns without waiting for the Running state, so the main
                        // window's images switch right after the request. They rely on _frmMain
                        // having been passed to the second constructor.
                        sc_eShopService.Start();
                        //监控服务状态
                        ((PictureBox)_frmMain.Controls["picOpen"]).Image = EVMETOR.eShop.Tools.Properties.Resources.Open;
                        ((PictureBox)_frmMain.Controls["picServerStart"]).Image = EVMETOR.eShop.Tools.Properties.Resources.SysServerStart;
                        // sc config needs the space after "start=". Here the start type becomes
                        // automatic. The process is launched and not waited for.
                        start.Arguments = "/c sc config " + serviceName + " start= auto";
                        Process.Start(start);
                    }
                }
                else
                {
                    mtValue = "0";
                    // The mirror case: only an installed, running service is stopped and switched
                    // to "demand", meaning manual start.
                    if (ServiceIsExisted(serviceName) && sc_eShopService.Status == ServiceControllerStatus.Running)
                    {
                        sc_eShopService.Stop();
                        //监控服务状态
                        ((PictureBox)_frmMain.Controls["picOpen"]).Image = EVMETOR.eShop.Tools.Properties.Resources.NoOpen;
                        ((PictureBox)_frmMain.Controls["picServerStart"]).Image = EVMETOR.eShop.Tools.Properties.Resources.SysServerNoStart;
                        start.Arguments = "/c sc config " + serviceName + " start= demand";
                        Process.Start(start);
                    }
                }
                // Records the chosen switch even when the service is missing or was already in the
                // requested state.
                DBCommon.SetSystemValue("Mt_eShopService", mtValue);
                LogDal.SaveLog("监控服务自动启动设置:" + (rdbServiceY.Checked ? "启动" : "不启动"),
                                                    LogType.普通日志,
                                                    logName,
                                                    handleTypeValue,
                                                    "",
                                                    AppName);

                //许可证服务自动检查
                string customerCertCheck = "0";
                if (rdbCertificateCheckY.Checked)
                {
                    customerCertCheck = "1";
                }
                DBCommon.SetSystemValue("Mt_CertCheck", customerCertCheck);
                // Empty text is stored as "0.1", matching Load's fallback for Mt_CertCheckTime.
                DBCommon.SetSystemValue("Mt_CertCheckTime", txtCertificateCheckTime.Text == "" ? "0.1" : txtCertificateCheckTime.Text);
                LogDal.SaveLog("许可证服务自动检查:" + (rdbCertificateCheckY.Checked ? "启用" : "不启用"),
                                                   LogType.普通日志,
                                                   logName,
                                                   handleTypeValue,
                                                   "",
                                                   AppName);
                LogDal.SaveLog("许可证服务自动检查频率:" + (txtCertificateCheckTime.Text == "" ? "0.1" : txtCertificateCheckTime.Text),
                                                   LogType.普通日志,
                                                   logName,
                                                   handleTypeValue,
                                                   "",
                                                   AppName);

                //系统监控中心开机启动
                string exeName = @"\eShopMonitorTools.exe";
                RegistryKey localMachine = Registry.LocalMachine;
                RegistryKey runKey = localMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");   //开机自动启动,\Run是注册表项
                // The Run entry is written or removed, and logged, only when it differs from the
                // choice. Saving with an unchanged start-at-boot setting therefore adds no log
                // line for it.
                if (rdbAppStartY.Checked)
                {
                    if (runKey.GetValue(AppName) == null)
                    {
                        // The path is the folder of the running executable plus the fixed file
                        // name. For example, "C:\Tools" gives "C:\Tools\eShopMonitorTools.exe".
                        runKey.SetValue(AppName, Application.StartupPath + exeName);
                        LogDal.SaveLog("系统监控中心开机启动设置为:" + (rdbAppStartY.Checked ? "启动" : "不启动"),
                                                    LogType.普通日志,
                                                    logName,
                                                    handleTypeValue,
                                                    "",
                                                    AppName);
                    }
                }
                else
                {
                    if (runKey.GetValue(AppName) != null)
                    {
                        runKey.DeleteValue(AppName);
                        LogDal.SaveLog("系统监控中心开机启动设置为:" + (rdbAppStartY.Checked ? "启动" : "不启动"),
                                                    LogType.普通日志,
                                                    logName,
                                                    handleTypeValue,
                                                    "",
                                                    AppName);
                    }
                }
                localMachine.Close();
                runKey.Close();

                // Shown only after every step above has finished without an exception.
                MessageBox.Show("保存成功！", Gfunc.AppTitle);
            }
            catch (Exception ex)
            {
                MessageBox.Show("保存设置信息出错：" + ex.Message, Gfunc.AppTitle);

                // Unlike Load, a save failure is also written to the file log as well as being
                // shown.
                FileOper.WriteLog("保存设置信息出错，错误原因：" + ex.Message);
            }
        }

        /// <summary>
        /// 判断服务是否已安装
        /// </summary>
        /// <param name="serviceName">服务名</param>
        /// <returns>已安装:True,未安装:False</returns>
        private bool ServiceIsExisted(string serviceName)
        {
            using (ServiceController sc = new ServiceController())
            {
                sc.Refresh();
            }
            // Scans the local machine's services and compares ServiceName with ordinal,
            // case-sensitive string equality. It returns true at the first match and false when
            // none match.
            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController sc2 in services)
            {
                if (sc2.ServiceName == serviceName)
                {
                    return true;
                }
            }
            return false;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // The designer gives this button DialogResult.No; Close ends the form without writing
            // anything.
            this.Close();
        }

        /// <summary>
        /// The designer wires both rdbTempSheetY and rdbTempSheetN to this handler, so it runs
        /// whichever one is clicked. It reads only rdbTempSheetY.Checked, so the null arguments
        /// from InitControl do no harm.
        /// </summary>
        private void rdbTempSheetY_Click(object sender, EventArgs e)
        {
            if (rdbTempSheetY.Checked)
            {
                txtTempSheet.Enabled = true;
            }
            else
            {
                txtTempSheet.Enabled = false;
            }
        }

        /// <summary>
        /// Wired to both branch price radio buttons; it enables the hour box only while the Y
        /// button is checked.
        /// </summary>
        private void rdbBranchPriceY_Click(object sender, EventArgs e)
        {
            if (rdbBranchPriceY.Checked)
            {
                txtBranchPrice.Enabled = true;
            }
            else
            {
                txtBranchPrice.Enabled = false;
            }
        }

        /// <summary>
        /// Wired to both pre-processing radio buttons; the time picker is editable only while
        /// pre-processing is enabled.
        /// </summary>
        private void rdbCreateDBY_Click(object sender, EventArgs e)
        {
            if (rdbCreateDBY.Checked)
            {
                dtTBTime.Enabled = true;
            }
            else
            {
                dtTBTime.Enabled = false;
            }
        }

        /// <summary>
        /// Wired to both stored-value radio buttons; it follows the same pattern as the other
        /// toggles.
        /// </summary>
        private void rdbSaveCardY_Click(object sender, EventArgs e)
        {
            if (rdbSaveCardY.Checked)
            {
                txtSaveCard.Enabled = true;
            }
            else
            {
                txtSaveCard.Enabled = false;
            }
        }

        /// <summary>
        /// Wired to both licence check radio buttons; it disables the hour box while the check is
        /// off.
        /// </summary>
        private void rdbCertificateCheckY_Click(object sender, EventArgs e)
        {
            if (rdbCertificateCheckY.Checked)
            {
                txtCertificateCheckTime.Enabled = true;
            }
            else
            {
                txtCertificateCheckTime.Enabled = false;
            }
        }

        #endregion
    }
}
