using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using EVMETOR.Common.DB;

namespace EVMETOR.Common.ComFun
{
    /// <summary>
    /// 预处理前台数据：为门店生成POS机使用的SQLite数据库（建表、下传资料、记录各POS机的断点）
    /// </summary>
    public class AutoDoBranchDownDataBll
    {
        private const string AppName = "eShop监控服务";
        private const string FunName = "预处理前台数据";

        /// <summary>
        /// 写入断点的下传表
        /// </summary>
        private static readonly string[] DownTables = {
            "t_sys_pos_status", "t_sys_operator", "t_rm_saleman", "t_sys_oper_data_grant", "t_sys_system", "t_sys_branch_option",
            "t_bd_branch_info", "t_bd_item_cls", "t_bd_item_brand", "t_bd_item_update_flow", "t_bd_item_info", "t_pc_branch_price",
            "t_bd_item_barcode", "t_bd_item_combsplit", "t_rm_plan_master", "t_rm_plan_detail", "t_rm_plan_rule",
            "t_bd_payment_info", "t_bd_base_code", "t_rm_vip_type", "t_rm_vip_discount", "t_rm_vip_info" };

        private AutoDoBranchDownDataDal _dal = new AutoDoBranchDownDataDal();

        /// <summary>
        /// 为所有门店（branch_no 不为空时只为编码含它的门店）生成数据库，放在系统参数 Mt_SetUpURL
        /// 指定的目录，文件名为“门店编码.db”。结果与错误都记日志，一个门店出错不影响其它门店。
        /// </summary>
        public void DoAllBranchDownData(string branch_no = "")
        {
            try
            {
                // 监控设置按 Windows 路径保存（如 D:\eShop\webservice\zip），这里换成本机的目录分隔符
                string setUpPath = DBCommon.GetSystemValue_Service("Mt_SetUpURL", "").Replace('\\', Path.DirectorySeparatorChar);
                if (setUpPath == "")
                {
                    LogDal.SaveLog("预处理前台数据目录(Mt_SetUpURL)未设置", LogType.Error, FunName, "U", "", AppName);
                    return;
                }
                foreach (DataRow dr in _dal.GetAllBranchInfo(branch_no).Rows)
                {
                    string branchNo = dr["branch_no"].ToString().Trim();
                    try
                    {
                        DoBranchDownData(branchNo, Path.Combine(setUpPath, branchNo + ".db"));
                        LogDal.SaveLog("门店[" + branchNo + "]预处理前台数据成功", LogType.普通日志, FunName, "U", "", AppName);
                    }
                    catch (Exception e)
                    {
                        LogDal.SaveLog("门店[" + branchNo + "]预处理前台数据出现错误：" + e.Message, LogType.Error, FunName, "U", "", AppName);
                    }
                }
            }
            catch (Exception e)
            {
                LogDal.SaveLog("预处理前台数据出现错误：" + e.Message, LogType.Error, FunName, "U", "", AppName);
            }
        }

        /// <summary>
        /// 为一个门店重新生成数据库文件：已有文件先删除，因为建表语句要求表不存在
        /// </summary>
        public void DoBranchDownData(string branch_no, string sqlitePath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(sqlitePath)));
            if (File.Exists(sqlitePath))
            {
                File.Delete(sqlitePath);
            }
            SqlLiteHelper sqlite = new SqlLiteHelper(_dal.GetSQLiteConnect(sqlitePath));

            //建表
            _dal.CreateSqlForDataLog(sqlite);
            _dal.CreateSqlForBreakpoint(sqlite);
            _dal.Creat_t_sys_pos_status(sqlite);
            _dal.Create_t_sys_operator(sqlite);
            _dal.Create_t_rm_saleman(sqlite);
            _dal.Create_t_sys_oper_data_grant(sqlite);
            _dal.Create_t_sys_system(sqlite);
            _dal.Create_t_sys_branch_option(sqlite);
            _dal.Create_t_bd_branch_info(sqlite);
            _dal.Create_t_bd_item_cls(sqlite);
            _dal.Create_t_bd_item_brand(sqlite);
            _dal.Create_t_bd_item_info(sqlite);
            _dal.Create_t_bd_item_update_flow(sqlite);
            _dal.Create_t_pc_branch_price(sqlite);
            _dal.Create_t_bd_item_barcode(sqlite);
            _dal.Create_t_bd_item_combsplit(sqlite);
            _dal.Create_t_rm_plan_rule(sqlite);
            _dal.Create_t_rm_plan_master(sqlite);
            _dal.Create_t_rm_plan_detail(sqlite);
            _dal.Create_t_bd_payment_info(sqlite);
            _dal.Create_t_bd_base_code(sqlite);
            _dal.Create_t_rm_vip_type(sqlite);
            _dal.Create_t_rm_vip_discount(sqlite);
            _dal.Create_t_rm_vip_info(sqlite);
            _dal.Create_t_sys_plukey_item(sqlite);
            _dal.Create_t_rm_balance(sqlite);
            _dal.Create_t_rm_function(sqlite);
            _dal.Create_t_sys_error_info(sqlite);
            _dal.Create_t_sys_mailmsg_info(sqlite);
            _dal.Create_t_sys_plukey(sqlite);
            _dal.Create_t_sys_pos_display(sqlite);
            _dal.Create_t_sys_pos_printer(sqlite);

            //下传资料
            _dal.Down_t_sys_pos_status(sqlite, branch_no);
            _dal.Down_t_sys_operator(sqlite, branch_no);
            _dal.Down_t_rm_saleman(sqlite, branch_no);
            _dal.Down_t_sys_oper_data_grant(sqlite, branch_no);
            _dal.Down_t_sys_system(sqlite, branch_no);
            _dal.Down_t_sys_branch_option(sqlite, branch_no);
            _dal.Down_t_bd_branch_info(sqlite, branch_no);
            _dal.Down_t_bd_item_cls(sqlite, branch_no);
            _dal.Down_t_bd_item_brand(sqlite, branch_no);
            _dal.Down_t_bd_item_update_flow(sqlite, branch_no);
            _dal.Down_t_bd_item_info(sqlite, branch_no);
            _dal.Down_t_pc_branch_price(sqlite, branch_no);
            _dal.Down_t_bd_item_barcode(sqlite);
            _dal.Down_t_bd_item_combsplit(sqlite);
            _dal.Down_t_rm_plan_master(sqlite, branch_no);
            _dal.Down_t_rm_plan_detail(sqlite, branch_no);
            _dal.Down_t_rm_plan_rule(sqlite);
            _dal.Down_t_bd_payment_info(sqlite);
            _dal.Down_t_bd_base_code(sqlite);
            _dal.Down_t_rm_vip_type(sqlite);
            _dal.Down_t_rm_vip_discount(sqlite);
            _dal.Down_t_rm_vip_info(sqlite, branch_no);

            //各POS机的下传断点
            DataTable posTable = _dal.GetPosStatusInfo(branch_no);
            if (posTable.Rows.Count > 0)
            {
                string lastModifyTime = _dal.GetLastModifyTime(branch_no);
                List<SqlLiteTranParam> pointSqls = new List<SqlLiteTranParam>();
                foreach (string tableName in DownTables)
                {
                    long maxFlowId = _dal.GetMaxFlowID(tableName, 0);
                    foreach (DataRow pos in posTable.Rows)
                    {
                        SqlLiteTranParam param = new SqlLiteTranParam();
                        param.sql = _dal.GetPointSql(branch_no, pos["pos_id"].ToString().Trim(), tableName, maxFlowId, lastModifyTime);
                        pointSqls.Add(param);
                    }
                }
                sqlite.ExecuteSqlTran(pointSqls);
            }
        }
    }
}
