using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 代销/联营结算单选中供应商后带出的销售流水（t_im_flow 的前台销售 PT/LP，退货 sale_way = 'B' 取负，
    /// 同利润报表）：该供应商、给定经营方式（sup_sale_way）、尚未进入结算单明细（t_fm_recpay_ly_detail.flow_id）的行。
    /// 列名与 DX/LY 明细 DTO 同名；扣率取流水行的 sup_ly_rate，联营金额、结算金额、税额无规则可依，不填。
    /// </summary>
    internal static class SupplierSaleLine
    {
        /// <summary>
        /// branchNo 为空或 "ALL"（所有分店）时取 branchHeader 所辖分店（branch_header 为它，或它本身为加盟总店），
        /// 否则取编码以 branchNo 开头的分店；start/end 为空时不限日期（end 含当日）
        /// </summary>
        public static List<T> Lines<T>(EvmetorRepository rep, string supcustNo, DateTime? start, DateTime? end,
            string branchNo, string branchHeader, params string[] saleWays)
        {
            var parms = new List<SqlParameter> { new SqlParameter("@supcust_no", supcustNo ?? string.Empty) };
            var where = new StringBuilder();
            where.Append(" AND t_im_flow.sup_sale_way IN (")
                .Append(string.Join(",", saleWays.Select((w, i) => "@sale_way" + i))).Append(")");
            parms.AddRange(saleWays.Select((w, i) => new SqlParameter("@sale_way" + i, w)));
            if (start.HasValue)
            {
                where.Append(" AND t_im_flow.oper_date >= @start_date");
                parms.Add(new SqlParameter("@start_date", start.Value.Date));
            }
            if (end.HasValue)
            {
                where.Append(" AND t_im_flow.oper_date < @end_date");
                parms.Add(new SqlParameter("@end_date", end.Value.Date.AddDays(1)));
            }
            string branch = (branchNo ?? string.Empty).Trim();
            if (branch != string.Empty && branch != "ALL")
            {
                where.Append(" AND t_im_flow.branch_no LIKE @branch_no");
                parms.Add(new SqlParameter("@branch_no", branch + "%"));
            }
            else if (!string.IsNullOrEmpty(branchHeader))
            {
                where.Append(" AND LEFT(t_im_flow.branch_no,4) IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_header = @branch_header OR (trade_type = '1' AND branch_no = @branch_header))");
                parms.Add(new SqlParameter("@branch_header", branchHeader.Trim()));
            }
            string sql = @"SELECT t_im_flow.flow_id, CAST(ROW_NUMBER() OVER(ORDER BY t_im_flow.flow_id) AS int) AS row_id,
       t_im_flow.oper_date, t_im_flow.item_no, t_bd_item_info.item_name, t_bd_item_info.item_subno,
       t_im_flow.branch_no, t_bd_branch_info.branch_name,
       CASE WHEN t_im_flow.sale_way = 'B' THEN -t_im_flow.real_qty ELSE t_im_flow.real_qty END AS sale_qty,
       CASE WHEN t_im_flow.sale_way = 'B' THEN -t_im_flow.sheet_amt ELSE t_im_flow.sheet_amt END AS sale_amount,
       t_im_flow.sup_ly_rate
FROM t_im_flow WITH(NOLOCK)
LEFT JOIN t_bd_item_info WITH(NOLOCK) ON t_bd_item_info.item_no = t_im_flow.item_no
LEFT JOIN t_bd_branch_info WITH(NOLOCK) ON t_bd_branch_info.branch_no = LEFT(t_im_flow.branch_no,4)
WHERE (t_im_flow.trans_no = 'PT' OR t_im_flow.trans_no = 'LP')
  AND t_im_flow.supcust_no = @supcust_no
  AND NOT EXISTS (SELECT 1 FROM t_fm_recpay_ly_detail WHERE t_fm_recpay_ly_detail.flow_id = t_im_flow.flow_id)" + where + @"
ORDER BY t_im_flow.flow_id";
            return rep.Database.SqlQuery<T>(sql, parms.Cast<object>().ToArray()).ToList();
        }
    }
}
