using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Admin.Implement
{
    /// <summary>
    /// 首页提示与销售统计：未审核单据按单据类型计数(t_pm/t_im/t_wm_sheet_master)，
    /// 销售取零售流水 t_rm_saleflow(sell_way A 销售，B 退货)
    /// </summary>
    public class TipMessageService : ITipMessageService, IHomeSheetService
    {
        private const string UnApproveSql =
            "select trans_no as MenuID, max(isnull(s.sheet_name, trans_no)) as MenuName, count(1) as MsgNum, cast(1 as bit) as IsShow from ("
            + " select trans_no, branch_no from t_pm_sheet_master where approve_flag='0'"
            + " union all select trans_no, branch_no from t_im_sheet_master where approve_flag='0'"
            + " union all select trans_no, branch_no from t_wm_sheet_master where approve_flag='0') m"
            + " left join t_sys_sheet_no s on s.sheet_id=m.trans_no"
            + " where {0} group by trans_no order by trans_no";

        public MailMsgData GetMailMsgs(string operId, string tradeType, string branch, bool isArea, string branchArea)
        {
            List<TipModData> tips = GetUnApproveSheetTip(operId, branch, tradeType, null, null, null, isArea, branchArea);
            return new MailMsgData { Tips = tips, MsgNum = tips.Sum(t => t.MsgNum) };
        }

        public List<TipModData> GetNoticeTip(string operId, string branch, string tradeType, string dataGrant, string dataItemClsv,
            string dataItemBrandv, bool isArea, string branchAreav)
        {
            return GetUnApproveSheetTip(operId, branch, tradeType, dataGrant, dataItemClsv, dataItemBrandv, isArea, branchAreav);
        }

        public List<TipModData> GetNoticeTip(string operId)
        {
            return GetUnApproveSheetTip(operId);
        }

        /// <summary>
        /// 操作员可管理门店(见 OperGrantService.GetGrantBranch)内的未审核单据
        /// </summary>
        public List<TipModData> GetUnApproveSheetTip(string operId, string branch, string tradeType, string dataGrant, string dataItemClsv,
            string dataItemBrandv, bool isArea, string branchAreav)
        {
            GrantBranch grant = new OperGrantService().GetGrantBranch(operId, branch, isArea, branchAreav);
            List<SqlParameter> ps = new List<SqlParameter>();
            string where = "1=1";
            if (!grant.IsAllBranch)
            {
                List<string> nos = grant.GrantBranchNoList();
                if (nos.Count == 0)
                {
                    return new List<TipModData>();
                }
                List<string> names = new List<string>();
                for (int i = 0; i < nos.Count; i++)
                {
                    names.Add("@branch" + i);
                    ps.Add(new SqlParameter("@branch" + i, nos[i]));
                }
                where = "left(m.branch_no,4) in (" + string.Join(",", names) + ")";
            }
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                return rep.Database.SqlQuery<TipModData>(string.Format(UnApproveSql, where), ps.ToArray()).ToList();
            }
        }

        /// <summary>
        /// 以操作员所属门店计
        /// </summary>
        public List<TipModData> GetUnApproveSheetTip(string operId)
        {
            t_sys_operator oper = new OperService().GetOperator(operId);
            string branchNo = oper == null || string.IsNullOrEmpty(oper.branch_no) ? OperGrantService.HeadBranchNo : oper.branch_no.Trim();
            return GetUnApproveSheetTip(operId, branchNo, null, null, null, null, false, null);
        }

        public SaleStatistic SaleStatistics(DateTime beginDate, DateTime endDate, string branchNo)
        {
            string sql = "select isnull(sum(case sell_way when 'A' then sale_money when 'B' then -sale_money else 0 end),0) as SaleAmt,"
                + " isnull(sum(case sell_way when 'A' then sale_money - sale_qnty*isnull(cost_price,0) when 'B' then -(sale_money - sale_qnty*isnull(cost_price,0)) else 0 end),0) as SaleSaleProfitAmt,"
                + " count(distinct flow_no) as SaleBillNum"
                + " from t_rm_saleflow where oper_date>=@begin_date and oper_date<=@end_date"
                + (string.IsNullOrEmpty(branchNo) || branchNo == OperGrantService.HeadBranchNo ? string.Empty : " and left(branch_no,4)=@branch_no");
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                SaleStatistic result = rep.Database.SqlQuery<SaleStatistic>(sql,
                    new SqlParameter("@begin_date", beginDate), new SqlParameter("@end_date", endDate),
                    new SqlParameter("@branch_no", branchNo ?? string.Empty)).FirstOrDefault();
                return result ?? new SaleStatistic();
            }
        }

        public SaleStatistic SaleStatistics(string operId, string dateFlag, string branchNo)
        {
            DateTime today = DateTime.Today;
            int weekDay = ((int)today.DayOfWeek + 6) % 7;   // 周一为一周的第一天
            DateTime monthStart = new DateTime(today.Year, today.Month, 1);
            DateTime begin, end;
            switch (dateFlag)
            {
                case "1":
                    begin = today.AddDays(-1); end = today;
                    break;
                case "2":
                    begin = today.AddDays(-weekDay); end = today.AddDays(1);
                    break;
                case "3":
                    begin = today.AddDays(-weekDay - 7); end = today.AddDays(-weekDay);
                    break;
                case "4":
                    begin = monthStart; end = today.AddDays(1);
                    break;
                case "5":
                    begin = monthStart.AddMonths(-1); end = monthStart;
                    break;
                default:
                    begin = today; end = today.AddDays(1);
                    break;
            }
            return SaleStatistics(begin, end.AddSeconds(-1), branchNo);
        }
    }

    /// <summary>
    /// 操作员退出登录：最后操作时间写入 t_sys_operator.last_time，退出记入操作日志 t_sys_operator_log
    /// </summary>
    public class LoginService : ILogOutService
    {
        public void RecordLastTime(string operId)
        {
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                rep.Database.ExecuteSqlCommand("update t_sys_operator set last_time=getdate() where oper_id=@oper_id",
                    new SqlParameter("@oper_id", operId ?? string.Empty));
            }
        }

        public void LockLogOut(string operGuid, string serverIP, string branchNo, string operId, ref string msg, string oneKey = "")
        {
            RecordLastTime(operId);
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                rep.t_sys_operator_log.Add(new t_sys_operator_log
                {
                    oper_id = operId,
                    oper_date = DateTime.Now,
                    branch_no = branchNo,
                    computer_name = serverIP,
                    description = "PAD锁定退出",
                    memo = operGuid,
                    modify_type = "logout",
                    modify_values = oneKey,
                    table_name = "t_sys_operator",
                    trans_no = string.Empty
                });
                rep.SaveChanges();
            }
        }
    }
}
