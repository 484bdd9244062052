/*
 * Runs as a Windows service whose timer fires every 60 seconds. On each tick, CheckMemberInfo
 * first reloads the settings from the database into static fields through GetSysSetInfo, then
 * decides which maintenance jobs to run. Interval jobs (stored-value repair, branch price
 * completion, temporary sheet cleanup and the license service check) run when a tick counter is a
 * multiple of their configured minute count. Daily jobs (branch database creation and the daily
 * inventory-sum recompute) run when the HH:mm clock string equals a configured time. The jobs run
 * one after another on the timer thread, and the ones defined here catch their own errors and
 * write the results through LogDal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Timers;
using System.IO;
using EVMETOR.Common;
using System.Data.SqlClient;
using EVMETOR.Common.ComFun;

namespace EVMETOR.eShop.Monitor
{
    //自动检查服务
    class AutoCheckService : ServiceBase
    {
        #region 声明变量

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Used only by the daily branch database step in CheckMemberInfo.
        /// </summary>
        private AutoDoBranchDownDataBll _branchDownDataBll = new AutoDoBranchDownDataBll();
        private BackupRestoreBll _backupBll = new BackupRestoreBll();
        private Timer _checkMemberTimer = new System.Timers.Timer();  //检测会员计时器
        /// <summary>
        /// Seconds between ticks. At 60, one tick is one minute, which is why every interval
        /// setting is kept as a count of minutes.
        /// </summary>
        private int _interval = 60;  //检测时间间隔（秒）
        /// <summary>
        /// Tick counter that CheckMemberInfo tests with modulo against each interval. It counts
        /// from 1 up to 1440, one day of minutes, and then wraps to 0.
        /// </summary>
        private decimal _intTimer = 1;
        /// <summary>
        /// Set to 1 while SaveModify runs and 0 otherwise. It is changed only through Interlocked,
        /// so two overlapping ticks cannot both claim it.
        /// </summary>
        private int _saveCardRunning = 0;
        //监控参数
        public static string InitFile = AppDomain.CurrentDomain.BaseDirectory + "\\eShopConfig.ini";//SET系统运行参数文件

        /// <summary>
        /// Intervals in ticks (minutes). These start-up values hold until GetSysSetInfo first
        /// succeeds; a value of zero leaves that interval job unscheduled, except the certificate
        /// check, whose interval must stay non-zero because it is a modulo divisor.
        /// </summary>
        public static int _saveCardTime = 30;
        public static int _tempSheetTime = 1440;
        public static int _branchPriceTime = 30;
        public static int _certificateCheckTime=6;
        public static string _autoDownDataTime = "02:00";
        public static string _autoJXCDaySumTime="03";
        public static bool _saveCard = true;
        public static bool _tempSheet = true;
        public static bool _branchPrice = true;
        public static bool _autoDownData = true;
        public static bool _autoJXCDaySum = false;
        public static bool _certificateCheck = true;
        #endregion
        /// <summary>
        /// The timer is configured and enabled here, so ticks can begin as soon as the instance
        /// exists; OnStart only enables it again.
        /// </summary>
        public AutoCheckService()
        {
            InitializeComponent();
            _checkMemberTimer.Elapsed += CheckMemberInfo;
            _checkMemberTimer.Interval = _interval * 1000;//单位毫秒
            // Elapsed fires on a thread-pool thread every interval whether or not the previous
            // call has returned; a stored-value repair still running is not started again.
            _checkMemberTimer.AutoReset = true;
            _checkMemberTimer.Enabled = true;
        }
        //启动服务时执行
        protected override void OnStart(string[] args)
        {
            if (_checkMemberTimer != null)
            {
                _checkMemberTimer.Enabled = true;
            }
        }
        /// <summary>
        /// 停止服务时执行
        /// </summary>
        protected override void OnStop()
        {
            if (_checkMemberTimer != null)
            {
                _checkMemberTimer.Enabled = false;
                // Close releases the timer's resources after its events have been switched off.
                _checkMemberTimer.Close();
            }
        }
        /// <summary>
        /// Interval settings are stored in hours and multiplied by 60 into minute ticks, so "0.5"
        /// becomes 30 and "24" becomes 1440; an empty setting restores the start-up default. If a
        /// read throws, fields assigned before the failure keep their new values and the rest keep
        /// their previous ones.
        /// </summary>
        public void GetSysSetInfo()
        {
            try
            {
                DBCommon.DbConnect();
                //机构价格维护
               _branchPrice = DBCommon.GetSystemValue_Service("Mt_BranchPrice", "1") == "1";
               string branchPriceHours= DBCommon.GetSystemValue_Service("Mt_BranchPriceTime", "");
               if(branchPriceHours=="")
               {
                   _branchPriceTime =30;
               }
               else
               {
                   // A setting of "0" gives 0, which makes CheckMemberInfo skip this job.
                   _branchPriceTime = SIString.TryInt(SIString.TryDec(branchPriceHours) * 60);
               }
                //临时单号清理
               _tempSheet = DBCommon.GetSystemValue_Service("Mt_TempSheet", "1") == "1";
               string tempSheetHours = DBCommon.GetSystemValue_Service("Mt_TempSheetTime", "");
               if (tempSheetHours == "")
               {
                   _tempSheetTime = 1440;
               }
               else
               {
                   _tempSheetTime = SIString.TryInt(SIString.TryDec(tempSheetHours) * 60);
               }
                //储值自动修复
               _saveCard = DBCommon.GetSystemValue_Service("Mt_RPSaveData", "0") == "1";
               string saveCardHours = DBCommon.GetSystemValue_Service("Mt_RPSaveDataTime", "");
               if (saveCardHours == "")
               {
                   _saveCardTime = 30;
               }
               else
               {
                   _saveCardTime = SIString.TryInt(SIString.TryDec(saveCardHours) * 60);
               }
                //自动下传数据库
               _autoDownData = DBCommon.GetSystemValue_Service("Mt_CreateDB", "0") == "1";
               // Kept exactly as stored, so it must already be in HH:mm form to ever equal the
               // clock string from GetDateTime.
               _autoDownDataTime = DBCommon.GetSystemValue_Service("Mt_CreateDBTime", "02:00");
               
                //自动日进销存结转
               _autoJXCDaySum = DBCommon.GetSystemValue_Service("update_jxc_daysum", "0") == "1";
               // Stored as an hour only. Padding and appending ":00" turn "3" into "03:00" so it
               // can match GetDateTime's output, which means this job can only start on the hour.
               _autoJXCDaySumTime = DBCommon.GetSystemValue_Service("update_daysum_time", "03").PadLeft(2,'0')+":00";
               //自动检查许可证
               string _v6 = DBCommon.GetSystemValue_Service("Mt_CertCheck", "1");
               _certificateCheck = _v6 == "1" ? true : false;
               string _v61 = DBCommon.GetSystemValue_Service("Mt_CertCheckTime", "");
               if (_v61 == "")
               {
                   _certificateCheckTime = 6;
               }
               else
               {
                   _certificateCheckTime = SIString.TryInt(SIString.TryDec(_v61) * 60);
               }
               
            }
            catch (Exception e)
            {
                LogDal.SaveLog("获取监控服务参数出现错误，错误原因：" + e.Message, LogType.Error, "获取监控服务设置参数", "U", "", "eShop监控服务");
            }
        }
        /// <summary>
        /// 时间格式化
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private string GetDateTime(DateTime dt)
        {
            // Produces a zero-padded 24-hour HH:mm string, so 9:05 gives "09:05". Seconds are
            // dropped, so a daily job matches for the whole minute.
            return dt.Hour.ToString().PadLeft(2, '0') + ":" + dt.Minute.ToString().PadLeft(2, '0');
        }
        /// <summary>
        /// 检查数据情况
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        public void CheckMemberInfo(Object source, ElapsedEventArgs e)
        {
            // Reloading on every tick lets changes made in the database take effect within a
            // minute without restarting the service.
            GetSysSetInfo();//每次执行检测时，查询系统设置
            DateTime dt=DateTime.Now;
            string _time = GetDateTime(dt);
            //储值数据检查
            if (_saveCardTime != 0 && _intTimer % _saveCardTime == 0 && System.Threading.Interlocked.CompareExchange(ref _saveCardRunning, 1, 0) == 0)
            {
                // Runs when the counter is a multiple of the interval; with 30 that is ticks 30,
                // 60, 90 and so on. The finally clears the running flag even if SaveModify throws,
                // so later ticks can run it again.
                try
                {
                    SaveModify();
                }
                finally
                {
                    System.Threading.Interlocked.Exchange(ref _saveCardRunning, 0);
                }
            }
            //机构价格不完整检查
            if (_branchPriceTime != 0 && _intTimer % _branchPriceTime == 0)
            {
                // Interval jobs run in sequence on the same timer thread, so a slow job delays the
                // checks that follow it in this tick.
                BranchPirceMoify();
            }
            //临时单号清理
            if (_tempSheetTime != 0 && _intTimer % _tempSheetTime == 0)
            {
                TempSheetMoify();
            }
           //自动创建下级数据库
            if (_time == _autoDownDataTime && _autoDownData)
            {
                // Daily job keyed to the clock rather than the tick counter, so it runs whatever
                // value the counter has.
                _branchDownDataBll.DoAllBranchDownData();
            }
            //进销存日结数据修复
            if (_time == _autoJXCDaySumTime && _autoJXCDaySum)
            {
                JXCDaySumMoify();
            }
            //检查系统许可证服务
            if (_intTimer % _certificateCheckTime == 0 && _certificateCheck)
            {
                AutoCheckEShopCertificate();
            }
            if (_intTimer < 60 * 24)
            {
                _intTimer++;
            }
            else
            {
                // Worked wrap: after tick 1440 the counter becomes 0, and 0 is a multiple of every
                // interval, so the next tick runs every enabled interval job before counting
                // resumes from 1. Intervals that do not divide 1440 restart their rhythm here;
                // with 7, the job fires at 1435 and then again at 0, six ticks later.
                _intTimer = 0;
            }
        }
        /// <summary>
        /// 自动开启思迅eShop系统许可证服务
        /// </summary>
        public void AutoCheckEShopCertificate()
        {
            // The name of the Windows service to watch comes from the LockServiceName config
            // value. When that value is empty, the check only logs and returns.
            string _softPath = Gfunc.GetConfigValue("LockServiceName", "");
            try
            {
                if (string.IsNullOrEmpty(_softPath))
                {
                    LogDal.SaveLog("监控服务自动检查思迅eShop系统许可证服务状态 检查前状态：许可服务配置信息缺失", LogType.Error, "许可证服务检查", "U", "", "eShop监控服务");
                    return;
                }
                ServiceController sc = new ServiceController(_softPath);
                if (sc.Status != ServiceControllerStatus.Running)
                {
                    // Start asks the service control manager to start the service and returns
                    // without waiting for Running; a start failure throws and is logged by the
                    // catch. Every outcome, including no action, is logged at the Error level.
                    sc.Start();
                    LogDal.SaveLog(string.Format("监控服务自动检查思迅eShop系统许可证服务【{0}】状态 检查前状态：关闭 操作：自动开启", _softPath), LogType.Error, "许可证服务检查", "U", "", "eShop监控服务");
                }
                else
                {
                    LogDal.SaveLog(string.Format("监控服务自动检查思迅eShop系统许可证服务【{0}】状态 检查前状态：已开启 操作：无操作", _softPath), LogType.Error, "许可证服务检查", "U", "", "eShop监控服务");
                }
            }
            catch (Exception ex)
            {
                LogDal.SaveLog(string.Format("监控服务自动检查思迅eShop系统许可证服务【{0}】状态出现错误，错误原因：{1}", _softPath, ex.Message), LogType.Error, "许可证服务检查", "U", "", "eShop监控服务");
            }
        }
        /// <summary>
        /// SQL字符串值转义
        /// </summary>
        private static string SqlText(object value)
        {
            // Doubles single quotes so the value can sit inside a quoted SQL literal in
            // SaveModify's batch.
            return value.ToString().Replace("'", "''");
        }
        /// <summary>
        /// 储值数据修复
        /// </summary>
        public void SaveModify()
        {
            // Finds stored-value card payments in t_rm_payflow with no matching t_rm_vip_savelist
            // row. For each one it builds a batch that inserts the missing ledger row and rewrites
            // the card's balance. All batches run in one ExecuteSqlTran call after the loop, and
            // log lines are written only after that call returns, so a failed transaction leaves
            // only the error entry.
            try
            {
                if (!_saveCard) { return; }
                bool isUpdate = true;
                // The marker file decides the lookback. When it is absent, this run counts as the
                // first: the file is created and the query uses a fixed early cutoff. Once the
                // file exists, only the last 7 days are scanned.
                string _Jugle = AppDomain.CurrentDomain.BaseDirectory + "\\Jugle.txt";
                if (!File.Exists(_Jugle))
                {
                    File.CreateText(_Jugle);
                }
                else
                {
                    isUpdate = false;
                }
                List<string> lstInfo = new List<string>();
                //检查前一周储值有消费无流水
                string _selSql = @"select a.flow_no,left(a.branch_no,4) as branch_no,a.pay_amount,b.card_id,b.card_no,a.oper_date,a.oper_id,b.card_type,a.sell_way,a.com_no from t_rm_payflow a " +
                            " inner join t_rm_vip_info b on a.pay_card=b.card_id left outer join t_rm_vip_savelist c on a.flow_no=c.flow_no  and c.ope_date>"
                            + (isUpdate ? "'2014-08-15'" : "CONVERT(varchar(10),dateadd(d,-7,GETDATE()),121) ") + " where a.pay_way='SAV' and ISNULL(c.flow_no,'')='' and a.oper_date>"
                            + (isUpdate ? "'2014-08-15'" : "CONVERT(varchar(10),dateadd(d,-7,GETDATE()),121)") + " and a.memo like '储值卡付款%' ";
                DataTable dt = DBCommon.dbService.GetData(_selSql, new SqlParameter[0]);
                if (dt.Rows.Count > 0)
                {
                    List<string> lstSql=new List<string>();
                    // Signed running total per card of the payments handled so far in this run:
                    // sales add, and returns (sell_way "B") subtract.
                    Dictionary<string, decimal> dnTotal = new Dictionary<string, decimal>();
                    foreach (DataRow dr in dt.Rows)
                    {
                        if (!dnTotal.ContainsKey(dr["card_id"].ToString()))
                        {
                            dnTotal.Add(dr["card_id"].ToString(), dr["sell_way"].ToString() != "B" ? Convert.ToDecimal(dr["pay_amount"].ToString()) : -Convert.ToDecimal(dr["pay_amount"].ToString()));
                        }
                        else
                        {
                            // Remove followed by Add replaces the accumulated value when a card
                            // appears again.
                            decimal _amtTemp = dnTotal[dr["card_id"].ToString()] + (dr["sell_way"].ToString() != "B" ? Convert.ToDecimal(dr["pay_amount"].ToString()) : -Convert.ToDecimal(dr["pay_amount"].ToString()));
                            dnTotal.Remove(dr["card_id"].ToString());
                            dnTotal.Add(dr["card_id"].ToString(), _amtTemp);
                        }
                        //会员当前余额
                        decimal _vipRemainAmt = 0;
                        DataTable dt1 = DBCommon.dbService.GetData("select dbo.fn_get_residual_amt(residual_amt) from t_rm_vip_info where card_id=@card_id ", new SqlParameter[] { new SqlParameter("@card_id", dr["card_id"].ToString()) });
                        // If the card's row is not found, its amount still counts in dnTotal, but
                        // no repair statement or log line is produced for it.
                        if (dt1.Rows.Count > 0)
                        {
                            // Balance after every payment of this card seen so far, based on the
                            // balance read before the batch runs. For example, a balance of 100
                            // with sales of 10 then 20 gives 90 for the first row and 70 for the
                            // second, so a card's last row sets its final balance.
                            _vipRemainAmt = Convert.ToDecimal(dt1.Rows[0][0].ToString()) - dnTotal[dr["card_id"].ToString()];
                            StringBuilder _initSql = new StringBuilder();
                            _initSql.Append(" declare @remain_amt decimal(16,2) ");
                            // @remain_amt is computed when the batch executes, from the balance as
                            // already updated by earlier statements in the same transaction. In
                            // the example above, the inserted ledger rows carry 90 and then 70.
                            _initSql.Append(" set @remain_amt=((select top 1 dbo.fn_get_residual_amt( residual_amt) from t_rm_vip_info where card_id='" + SqlText(dr["card_id"]) + "')" + (dr["sell_way"].ToString() == "B" ? "+" : "-") + dr["pay_amount"].ToString() + ")");
                            _initSql.Append(" insert into t_rm_vip_savelist(card_id,card_no,card_type,branch_no,flow_no,db_flag,consum_amt,remain_amt,oper_des,oper_type,oper_id,ope_date,memo) ");
                            // db_flag, oper_type and the description mark returns (-1, 4) apart
                            // from sales (1, 5); consum_amt holds the unsigned pay_amount.
                            _initSql.Append(" values('" + SqlText(dr["card_id"]) + "','" + SqlText(dr["card_no"]) + "','" + SqlText(dr["card_type"]) + "','" + SqlText(dr["branch_no"]) + "','" + SqlText(dr["flow_no"]) + "','" + (dr["sell_way"].ToString() == "B" ? "-1" : "1") + "','" + SqlText(dr["pay_amount"]) + "',@remain_amt,'" + (dr["sell_way"].ToString() == "B" ? "储值卡金额返还" : "储值卡消费") + "','" + (dr["sell_way"].ToString() == "B" ? "4" : "5") + "','" + SqlText(dr["oper_id"]) + "','" + SqlText(dr["oper_date"]) + "','自动修复') ");
                            // The new balance is written through SIString.SaveEncrypt, the
                            // counterpart of reading it through dbo.fn_get_residual_amt.
                            _initSql.Append(" update t_rm_vip_info set residual_amt='" + SIString.SaveEncrypt(_vipRemainAmt.ToString()) + "' where card_id='" + SqlText(dr["card_id"]) + "' ");
                            lstSql.Add(_initSql.ToString());
                            // Balance before this row, found by adding the row's signed amount
                            // back: for the second sale, 70 + 20 gives 90.
                            string _OldAmt = (_vipRemainAmt + (dr["sell_way"].ToString() != "B" ? Convert.ToDecimal(dr["pay_amount"].ToString()) : -Convert.ToDecimal(dr["pay_amount"].ToString()))).ToString();
                            lstInfo.Add("表t_rm_payflow中记录com_no:" + dr["com_no"].ToString() + " flow_no:" + dr["flow_no"].ToString() + "数据缺少对应t_rm_vip_savelist表流水数据，增加对应t_rm_vip_savelist表流水数据，修改对应会员card_id:" + dr["card_id"].ToString() + "余额，修改前余额：" + _OldAmt + " 修改后余额：" + _vipRemainAmt.ToString());
                        }
                    }
                    DBCommon.dbService.ExecuteSqlTran(lstSql);
                    foreach (string strInfo in lstInfo)
                    {
                        LogDal.SaveLog("储值数据检查监控内容:" + strInfo, LogType.Error, "储值数据修复", "U", "", "eShop监控服务");
                    }
                }
            }
            catch (Exception e)
            {
                LogDal.SaveLog("储值数据检查监控出现错误:" + e.Message, LogType.Error, "储值数据修复", "U", "", "eShop监控服务");
            }
        }
        /// <summary>
        /// 机构价格不完善修复
        /// </summary>
        public void BranchPirceMoify()
        {
            try
            {
                if (!_branchPrice) { return; }
                string _selSql = "";
                // Detection step: counts branches whose branch_no has 4 characters, then lists
                // items whose number of price rows, counted over branches of any length, differs
                // from that count.
                _selSql += @" DECLARE @cnt int
                            SELECT @cnt = COUNT(1) FROM t_bd_branch_info WHERE len(branch_no) = 4
                            SELECT item_no
                            FROM t_bd_item_info a
                            WHERE @cnt <> (SELECT COUNT(1) FROM t_pc_branch_price b, t_bd_branch_info c WHERE b.item_no = a.item_no AND b.branch_no = c.branch_no) ";
                DataTable dt = DBCommon.dbService.GetData(_selSql, new SqlParameter[0]);
                if (dt.Rows.Count > 0)
                {
                    try
                    {
                        StringBuilder _initSql = new StringBuilder();
                        // Repair step: the detected items only decide whether to run. The insert
                        // adds a price row for every item and every branch with trade_type 0, 1,
                        // 2, 3 or 8 that lacks one, copying the item's own prices with price_list
                        // '111111111' and sale_flag '0'. Pairs that already have a row are left
                        // alone.
                        _initSql.Append(@"insert t_pc_branch_price (branch_no,item_no,price, base_price,sale_price,vip_price,scheme_price,vip_price2,vip_price3,
	                          vip_price4,vip_price5,price_list,sale_flag,base_price1, base_price2, base_price3, base_price4, base_price5, base_price6, base_price7, base_price8)
                           select b.branch_no ,a.item_no,a.price,a.base_price,a.sale_price,a.vip_price,a.scheme_price,a.vip_price2,a.vip_price3,
		                          a.vip_price4,a.vip_price5,'111111111','0',base_price1, base_price2, base_price3, base_price4, base_price5, base_price6, base_price7, base_price8
	                        from t_bd_item_info a,  t_bd_branch_info b 
                           where b.trade_type in ('0','1', '2', '3', '8')
	                         and not exists (select 1 from t_pc_branch_price c where c.branch_no = b.branch_no and c.item_no = a.item_no)");
                        int count=DBCommon.dbService.ExecuteSql(_initSql.ToString());
                        // Logs the count returned by ExecuteSql.
                        LogDal.SaveLog("机构价格不完善检查:共修复" + count.ToString() + "条数据", LogType.Error, "机构价格修复", "U", "", "eShop监控服务");
                    }
                    catch (Exception e)
                    {
                        LogDal.SaveLog("机构价格不完善检查出现错误:" + e.Message, LogType.Error, "机构价格修复", "U", "", "eShop监控服务");
                    }
                }
            }
            catch (Exception e)
            {
                LogDal.SaveLog("机构价格检查监控出现错误:" + e.Message, LogType.Error, "机构价格修复", "U", "", "eShop监控服务");
            }
        }
        /// <summary>
        /// 临时单号清理
        /// </summary>
        public void TempSheetMoify()
        {
            if (!_tempSheet) { return; }
            try
            {

                StringBuilder _delSql = new StringBuilder();
                // Each statement removes detail rows of sheets whose number starts with "TM".
                // LEFT(RIGHT(sheet_no,10),6) takes six characters near the end of the number and
                // converts them to a date, and rows older than 7 days by that date are deleted.
                // All eight deletes go to the server as one batch.
                _delSql.Append(" delete from t_pm_sheet_detail where sheet_no like 'TM%' AND Datediff(day,convert(datetime,LEFT(RIGHT(sheet_no,10),6)),getdate())>7");
                _delSql.Append(" delete from t_wm_sheet_detail where sheet_no like 'TM%' AND Datediff(day,convert(datetime,LEFT(RIGHT(sheet_no,10),6)),getdate())>7");
                _delSql.Append(" delete from t_im_sheet_detail where sheet_no like 'TM%' AND Datediff(day,convert(datetime,LEFT(RIGHT(sheet_no,10),6)),getdate())>7");
                _delSql.Append(" delete from t_im_check_detail where sheet_no like 'TM%' AND Datediff(day,convert(datetime,LEFT(RIGHT(sheet_no,10),6)),getdate())>7");
                _delSql.Append(" delete from t_pc_price_flow_detail where sheet_no like 'TM%' AND Datediff(day,convert(datetime,LEFT(RIGHT(sheet_no,10),6)),getdate())>7");
                _delSql.Append(" delete from t_fm_charge_detail where sheet_no like 'TM%' AND Datediff(day,convert(datetime,LEFT(RIGHT(sheet_no,10),6)),getdate())>7");
                _delSql.Append(" delete from t_fm_recpay_detail where sheet_no like 'TM%' AND Datediff(day,convert(datetime,LEFT(RIGHT(sheet_no,10),6)),getdate())>7");
                _delSql.Append(" delete from t_im_comb_split_detail where sheet_no like 'TM%' AND Datediff(day,convert(datetime,LEFT(RIGHT(sheet_no,10),6)),getdate())>7");
                DBCommon.dbService.ExecuteSql(_delSql.ToString());
                // The date in the log message is computed on this machine, while the deletes
                // compare against the database server's getdate().
                DateTime dtSeven = System.DateTime.Now.AddDays(-7);
                LogDal.SaveLog("清理临时单号数据修复成功,清理数据(采购，批发，库存，调价，费用结算及组合拆分单)为"+dtSeven.ToString("yyyy-MM-dd")+"以前的临时单号数据", LogType.Error, "临时单号修复", "U", "", "eShop监控服务");
            }
            catch (Exception e)
            {
                LogDal.SaveLog("清理临时单号数据出现错误:" + e.Message, LogType.Error, "临时单号修复", "U", "", "eShop监控服务");
            }
        }

        /// <summary>
        /// 进销存日结数据补齐
        /// </summary>
        public void JXCDaySumMoify()
        {
            try
            {
                if (!_autoJXCDaySum) { return; }
                // Lists pending entries (runflag '0') in t_sys_modifydaysum per branch and item,
                // with the earliest affected date. The result only decides whether to run and what
                // to log.
                string _selSql = @"select a.branch_no,ltrim(a.item_no) as item_no,min(a.oper_date) as oper_date
                            from t_sys_modifydaysum a
                            where a.runflag='0'
                            group by a.branch_no,a.item_no
                            order by a.branch_no ";
                DataTable dt = DBCommon.dbService.GetData(_selSql, new SqlParameter[0]);
                if (dt.Rows.Count > 0)
                {
                    try
                    {
                        // The procedure receives no parameters, so the database decides which rows
                        // it recomputes. The log lines below report every listed branch and item
                        // as recomputed.
                        DBCommon.dbService.RunProcedureWithTrans("pr_da_jxc_daysum_rerun", null);
                        LogDal.SaveLog("对日进销存表中存在延期上传的情况进行了期初期末值重算成功!", LogType.Error, "日进销存表修复", "U", "", "eShop监控服务");
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            LogDal.SaveLog("机构["+dt.Rows[i]["branch_no"].ToString().Trim()+"]下对商品["+dt.Rows[i]["item_no"].ToString().Trim()+"]从"+dt.Rows[i]["oper_date"]+"开始进行了进销存日结表中期初期末值进行了重算！", LogType.Error, "日进销存表修复", "U", "", "eShop监控服务");
                        }
                    }
                    catch (Exception e)
                    {
                        LogDal.SaveLog("对日进销存表中存在延期上传的情况进行了期初期末值重算出现错误:" + e.Message, LogType.Error, "日进销存表修复", "U", "", "eShop监控服务");
                    }
                }
            }
            catch (Exception e)
            {
                LogDal.SaveLog("对日进销存表中存在延期上传的情况进行了期初期末值重算出现错误:" + e.Message, LogType.Error, "日进销存表修复", "U", "", "eShop监控服务");
            }
        }

        #region 设计器代码  -----------------------------------
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The ServiceName set here is the name ServiceBase reports; ProjectInstaller sets the
        /// installed name separately from configuration.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ServiceName = "eShop监控服务";
        }
        #endregion
    }
}
