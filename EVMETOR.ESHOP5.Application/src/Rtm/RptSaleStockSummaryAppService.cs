/*
 * Builds the SQL for a sales and stock summary per item, starting from the item master so an item
 * is listed even with no sales or stock. Sales come from day summaries in the optional date range,
 * head-office stock and average cost from branches under the login's header branch, store stock
 * from the four-digit stores GetBranchList returns, and in-transit quantity from approved sheets
 * of the last N days. Item filters form an outer WHERE, and GetParams supplies the matching @
 * values.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleStockSummaryAppService : BaseReportAppService<RptSaleStockSummaryDTO>
    {
        /// <summary>
        /// 获取查询语句
        /// </summary>
        /// <param name="conditions">查询条件字典</param>
        /// <param name="currentOperId">当前操作员Id</param>
        /// <param name="currentBranchNo">当前门市编码</param>
        /// <param name="currentBranchTradeType">当前门市经营方式</param>
        /// <param name="isAreaLogin">是否区域总部登录</param>
        /// <param name="currentAreaNo">当前区域编码</param>
        /// <returns>查询语句</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Missing data falls back in the select: cost uses the stock average cost or else the
            // item's price, and sale price is the realised average, e.g. amount 300 over quantity
            // 4 gives 75, or the item's sale_price when nothing sold. Total stock adds
            // head-office, store and in-transit quantities with nulls counted as 0.
            StringBuilder strSQL = new StringBuilder();
            //销售、库存汇总分析表
            strSQL.Append(@"SELECT a.item_no, a.item_name, a.unit_no, a.item_size, a.item_picture, b.sup_name, c.season_name,
ISNULL(d.sale_qty, 0) AS sale_qty, ISNULL(d.sale_amt, 0) AS sale_amt,
ISNULL(e.avg_cost, a.price) AS cost_price,
CASE WHEN ISNULL(d.sale_qty, 0) = 0 THEN a.sale_price ELSE ISNULL(d.sale_amt, 0) / ISNULL(d.sale_qty, 0) END AS sale_price,
ISNULL(e.hq_stock_qty, 0) AS hq_stock_qty, ISNULL(f.branch_stock_qty, 0) AS branch_stock_qty, ISNULL(dc.dcm_otw_qty, 0) AS dcm_otw_qty,
ISNULL(e.hq_stock_qty, 0) + ISNULL(f.branch_stock_qty, 0) + ISNULL(dc.dcm_otw_qty, 0) AS sum_stock_qty
FROM t_bd_item_info a WITH(NOLOCK)
LEFT JOIN t_bd_supcust_info b WITH(NOLOCK) ON a.main_supcust = b.supcust_no AND b.supcust_flag = 'S'
LEFT JOIN t_bd_season_code c WITH(NOLOCK) ON a.season_no = c.season_id
LEFT JOIN (
  SELECT item_no,
  SUM(ISNULL(sale_qty, 0) + ISNULL(giv_qty, 0) - ISNULL(ret_qty, 0)) AS sale_qty,
  SUM(ISNULL(sale_amt, 0) - ISNULL(ret_amt, 0)) AS sale_amt
  FROM t_rm_daysum WITH(NOLOCK)
");
            // strFilter holds the keyword for the next date clause: the first valid date uses
            // WHERE and switches it to AND, so either date can appear alone.
            string strFilter = "WHERE";
            if (conditions.ContainsKey("beginDate"))
            {
                string beginDate = conditions["beginDate"].ToString().Trim();
                DateTime dtBegin;
                if (DateTime.TryParse(beginDate, out dtBegin))
                {
                    strSQL.AppendFormat("{0} oper_date >= '{1:yyyy-MM-dd}' ", strFilter, dtBegin);
                    strFilter = "AND";
                }
            }
            if (conditions.ContainsKey("endDate"))
            {
                string endDate = conditions["endDate"].ToString().Trim();
                DateTime dtEnd;
                if (DateTime.TryParse(endDate, out dtEnd))
                {
                    strSQL.AppendFormat("{0} oper_date <= '{1:yyyy-MM-dd}' ", strFilter, dtEnd);
                    strFilter = "AND";
                }
            }
            // "_" stays when GetBranchList finds no header, making the head-office clause LIKE
            // '_%', which matches any branch number of at least one character.
            string branchWhere = "_";
            var branchList = this.GetBranchList(currentBranchNo, ref branchWhere);
            // Subquery e takes every branch whose number starts with the header, while f takes
            // only the listed stores after truncating each branch number to four characters.
            strSQL.AppendFormat(@"GROUP BY item_no
) d ON a.item_no = d.item_no
LEFT JOIN (
  SELECT item_no, SUM(stock_qty) AS hq_stock_qty, AVG(avg_cost) AS avg_cost
  FROM t_im_branch_stock WITH(NOLOCK)
  WHERE branch_no LIKE '{0}%'
  GROUP BY item_no
) e ON a.item_no = e.item_no
LEFT JOIN (
  SELECT item_no, SUM(stock_qty) AS branch_stock_qty
  FROM t_im_branch_stock WITH(NOLOCK)
  WHERE LEFT(branch_no, 4) IN ({1})
  GROUP BY item_no
) f ON a.item_no = f.item_no
", branchWhere, string.Join(",", branchList.Select(m => string.Format("'{0}'", m))));
            // int.TryParse sets intDay to 0 when the setting is missing or not a number, so the
            // default 14 has to be restored explicitly.
            int intDay = 14;
            string strDay = SysSettingSrv.GetSystemValByVarId("add_onthewaystock_day", null);
            if (!int.TryParse(strDay, out intDay))
            {
                intDay = 14;
            }
            // In-transit quantity unions two kinds of approved sheets with status 0 or 3 and a
            // work date within the last intDay days, counting qty minus qty2 with a missing qty2
            // as 0, then sums both parts per item.
            strSQL.AppendFormat(@"LEFT JOIN (
  SELECT t.item_no, SUM(t.dcm_otw_qty) AS dcm_otw_qty
  FROM (
    SELECT b.item_no, SUM(qty - ISNULL(qty2, 0)) AS dcm_otw_qty
    FROM t_im_sheet_master a WITH(NOLOCK)
    INNER JOIN t_im_sheet_barcode_qty b WITH(NOLOCK) ON a.sheet_no = b.sheet_no
    WHERE a.trans_no = 'DO' AND a.approve_flag = '1' AND a.order_status IN ('0', '3')
    AND a.work_date >= DATEADD(day, -{0}, GETDATE())
    GROUP BY b.item_no
    UNION ALL
    SELECT b.item_no, SUM(qty - ISNULL(qty2, 0)) AS dcm_otw_qty
    FROM t_im_sheet_master a WITH(NOLOCK)
    INNER JOIN t_im_sheet_barcode_qty b WITH(NOLOCK) ON a.sheet_no = b.sheet_no
    WHERE a.trans_no = 'MD' AND a.db_no = '-' AND a.approve_flag = '1'
    AND a.order_status IN ('0', '3')
    AND a.work_date >= DATEADD(day, -{0}, GETDATE())
    GROUP BY b.item_no ) t
  GROUP BY t.item_no
) dc ON a.item_no = dc.item_no
", intDay);

            // Clauses each start with "AND " and may be extended by SetItemGrant; when it returns
            // false everything is replaced by a never-true condition, so no item is listed.
            StringBuilder strFilter2 = new StringBuilder();
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                strFilter2.Append("AND a.item_no LIKE @item_no ");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                strFilter2.Append("AND a.main_supcust = @supcust_no ");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                strFilter2.Append("AND a.season_no = @season_id ");
            }
            // 根据组织结构获取销售权限  返回值控制: true 组织结构不为空 false 组织结构为空
            if (!this.SetItemGrant(currentOperId, strFilter2))
            {
                strFilter2.Clear();
                strFilter2.Append("AND 1 = 2 ");
            }
            var strWhere = strFilter2.ToString();
            if (strWhere.Length > 0)
            {
                // Substring(3) removes the first clause's leading AND, leaving "WHERE  a.item_no
                // ..." against the outer item table.
                strSQL.AppendFormat("WHERE {0} ", strWhere.Substring(3));
            }
            return strSQL.ToString();
        }

        /// <summary>
        /// 获取合计tr字符串
        /// </summary>
        /// <returns>合计tr字符串</returns>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
SUM(hq_stock_qty) AS hq_stock_qty, SUM(branch_stock_qty) AS branch_stock_qty,
SUM(dcm_otw_qty) AS dcm_otw_qty, SUM(sum_stock_qty) AS sum_stock_qty";
        }

        /// <summary>
        /// 获取默认排序字符
        /// </summary>
        /// <returns>默认排序字符</returns>    
        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        /// <summary>
        /// 获取查询参数
        /// </summary>
        /// <param name="conditions">查询条件字典</param>
        /// <param name="time">计算执行时间</param>
        /// <returns>查询参数列表</returns>	
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // item_no matches anywhere in the code through % on both sides, while supplier and
            // season match exactly; each parameter is added under the same test as its clause.
            List<SqlParameter> lstParam = new List<SqlParameter>();
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>()));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>()));
            }
            return lstParam;
        }

        /// <summary>
        /// 登录机构的下属门店（四位编号）。登录总部(0000)或分部(trade_type 1)时 branchWhere 取本机构，
        /// 登录门店时取其上级机构；没有下属门店时返回一个空编号，IN ('') 不匹配任何门店。
        /// </summary>
        private List<string> GetBranchList(string currentBranchNo, ref string branchWhere)
        {
            // All four-character branches are loaded once and searched in memory. For example,
            // logging in at a store whose branch_header is 0100 sets branchWhere to 0100 and
            // returns the other branches under 0100 that are not trade_type 1.
            var branches = Repository.t_bd_branch_info.AsNoTracking().Where(b => b.branch_no.Length == 4)
                .Select(b => new { b.branch_no, b.branch_header, b.trade_type }).ToList();
            var current = branches.FirstOrDefault(b => b.branch_no == currentBranchNo);
            string header = currentBranchNo == "0000" || (current != null && current.trade_type == "1")
                ? currentBranchNo : (current == null ? null : current.branch_header);
            if (string.IsNullOrEmpty(header))
            {
                return new List<string> { string.Empty };
            }
            branchWhere = header;
            List<string> list = branches.Where(b => b.branch_header == header && b.branch_no != header && b.trade_type != "1")
                .Select(b => b.branch_no).ToList();
            if (list.Count == 0)
            {
                list.Add(string.Empty);
            }
            return list;
        }
    }
}
