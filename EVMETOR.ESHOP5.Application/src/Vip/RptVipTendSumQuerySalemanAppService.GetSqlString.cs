/*
 * Builds the query that totals num1 from t_rm_tend_vip_conver_detail per branch and saleman, for
 * rows linked to t_rm_tend_add_detail. It also derives tc by multiplying that total by a rate.
 * GetSqlString first writes the join predicates into the WHERE text, then adds the request and
 * login filters, and returns the template with {0} filled. RptVipTendSumQuerySalemanDTO holds one
 * row.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 储值卡导购签约统计表app
    /// </summary>
    public partial class RptVipTendSumQuerySalemanAppService : EVMETOR.ESHOP5.Application.Core.BaseReportAppService<RptVipTendSumQuerySalemanDTO>
    {
        /// <summary>
        /// Returns the query text. sale_flag, the vip_otherbranch_qty setting and the login values
        /// decide how rows are restricted by branch.
        /// </summary>
        protected override string GetSqlString(System.Collections.Generic.Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo,string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // tc uses @tc as the rate when @tc is positive; otherwise it uses the saleman's
            // return_rate, or 0 when there is none. For example, with @tc 0, return_rate 0.05 and
            // a num1 total of 2000, tc is 100. return_rate is a GROUP BY key, so it is constant
            // within a group. The LEFT JOIN binds only to f, the table just before it, so its ON
            // may reference only f and c.
            string sql = @"
SELECT  
        a.branch_no ,
        d.branch_name ,
        f.sale_man_id ,
        sale_man = isnull(c.sale_name,''),
        num1=sum(e.num1),
        tc=sum(e.num1) * (CASE when CONVERT(DECIMAL(16,2),@tc) > 0.0 then CONVERT(DECIMAL(16,2),@tc) else isnull(c.return_rate,0) end) 
FROM    t_rm_tend_add_detail a ,
        t_bd_branch_info d ,
        t_rm_tend_vip_conver_detail e ,
        t_rm_tend_vip_conver_master f 
        left join t_rm_saleman c on c.sale_id = f.sale_man_id 
{0}
group by a.branch_no,d.branch_name,f.sale_man_id,isnull(c.sale_name,''),c.return_rate
";
            // These four predicates join the comma-listed tables and must stay, or the FROM
            // becomes a cross product; they also make the builder non-empty, so the WHERE clause
            // is always emitted.
            StringBuilder whereStrBuilder = new StringBuilder();
            whereStrBuilder.Append(" AND e.sheet_no = a.flow_no");
            whereStrBuilder.Append(" AND e.item_no = a.item_no");
            whereStrBuilder.Append(" AND e.sheet_no = f.sheet_no");
            whereStrBuilder.Append(" AND a.branch_no = d.branch_no");
            //若查询开始日期存在,查询大于开始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereStrBuilder.Append(" AND a.oper_date >= @beginDate ");
            }
            //若查询结束日期存在,查询少于结束日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereStrBuilder.Append(" AND a.oper_date <= @endDate ");
            }

            //若导购存在,按导购编码查询
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                whereStrBuilder.Append(" AND f.sale_man_id LIKE @sale_man");
            }
            //若门店存在,按门店查询
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereStrBuilder.Append(" AND a.branch_no LIKE @branch_no");
            }
            //若登录不是总部
            if (currentOperId != "1001")
            {
                // sale_flag true limits rows to @sale_id; because c is left-joined, rows with no
                // saleman record drop out.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    whereStrBuilder.Append(" and( c.sale_id = @sale_id ) ");
                }
                else if (this.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0")!="1")//不允许跨门店使用储值卡
                {
                    string branchNos = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo,true);
                    // branchNos is spliced into IN(...), and an empty list gives 1=2; for
                    // currentBranchNo "0000" without an area login, no branch filter is added.
                    if (currentBranchNo != "0000" ||//登录不是总部先判断参数分流销售数据
                        (currentBranchNo == "0000" && isAreaLogin != false))//登录是区域总部,则按区域管理门店查询
                    {
                        if (!string.IsNullOrEmpty(branchNos))
                        {
                            whereStrBuilder.Append(" AND left(a.branch_no,4) IN(" + branchNos + ")");
                        }
                        else
                        {
                            whereStrBuilder.Append(" AND 1=2");
                        }
                    } 
                }
            }
            // The builder already holds the join predicates, so the result always starts with
            // WHERE 1=1 followed by them.
            string whereStr = whereStrBuilder.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereStrBuilder.ToString()) : "";
            string strWhere = string.Format(sql, whereStr);
            return strWhere;
        }

    }

    /// <summary>
    /// One branch and saleman row: num1 is the summed total and tc the amount derived from it.
    /// </summary>
    public class RptVipTendSumQuerySalemanDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 导购编码
        /// </summary>
        public string sale_man_id { get; set; }
        /// <summary>
        /// 导购姓名
        /// </summary>
        public string sale_man { get; set; }
        /// <summary>
        /// 签约总额累计
        /// </summary>
        public decimal? num1 { get; set; }
        /// <summary>
        /// 业绩提成
        /// </summary>
        public decimal? tc { get; set; }
    }
}
