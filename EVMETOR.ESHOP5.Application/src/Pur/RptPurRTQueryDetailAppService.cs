/*
 * Builds the detail report of approved RT return-request sheets, with one row per sheet line and
 * barcode, and the requested, returned and remaining quantities and amounts for each. GetSqlString
 * assembles the row query and a WHERE clause from the request conditions, and GetParams supplies
 * the matching SqlParameter values. The two must agree, because every @name appended to the clause
 * needs a parameter of that name. The remaining overrides give the base report class its grouping
 * fields, per-column aggregate expressions, summary SQL and default sort. Operators other than
 * "1001" see only the branches returned by GetGrantBranch.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public class RptPurRTQueryDetailAppService : BasePurchaseGroupReportAppService<RptPurRTQueryDetailDTO>
    {
        /// <summary>
        /// Rows are grouped by branch_no, then sheet_no; both names are column aliases produced by
        /// GetSqlString.
        /// </summary>
        protected override List<string> GetGroupByFields() {
            List<string> groupByFields = new List<string>();
            groupByFields.Add("branch_no");
            groupByFields.Add("sheet_no");
            return groupByFields;
        }

        /// <summary>
        /// No extra ordering fields are supplied; sorting comes from GetDefaultSort.
        /// </summary>
        protected override List<string> GetOrderByFields() {
            List<string> groupByFields = new List<string>();
            return groupByFields;
        }

        /// <summary>
        /// Maps each numeric output column to its aggregate; the keys must match the aliases in
        /// GetSqlString and GetSumSqlString.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary() {
            Dictionary<string, SumExpression> sumFieldExpDic = new Dictionary<string, SumExpression>();
            sumFieldExpDic.Add("qty", new SumExpression("SUM(qty)"));
            sumFieldExpDic.Add("sub_amt", new SumExpression("SUM(sub_amt)"));
            sumFieldExpDic.Add("qty2", new SumExpression("SUM(qty2)"));
            sumFieldExpDic.Add("sub_amt2", new SumExpression("SUM(sub_amt2)"));
            sumFieldExpDic.Add("remain_qty", new SumExpression("SUM(remain_qty)"));
            sumFieldExpDic.Add("remain_amt", new SumExpression("SUM(remain_amt)"));
            // return_rate is built from the summed quantities, not from row rates, and is 1 when
            // nothing was requested; e.g. qty 10 and qty2 4 give 0.4.
            sumFieldExpDic.Add("return_rate", new SumExpression(SumType.Avg, "iif(SUM(qty)=0,1,SUM(qty2)/SUM(qty))"));
            return sumFieldExpDic;
        }

        /// <summary>
        /// Summary aggregates mirroring GetSumDictionary; return_rate repeats the zero-quantity
        /// rule so an empty request reads as 1.0 rather than dividing by zero.
        /// </summary>
        protected override string GetSumSqlString() {
            return @"SUM(qty) AS qty,
SUM(sub_amt) AS sub_amt,
SUM(qty2) AS qty2,
SUM(sub_amt2) AS sub_amt2,
SUM(remain_qty) AS remain_qty,
SUM(remain_amt) AS remain_amt,
CASE WHEN SUM(qty) = 0 THEN 1.0 ELSE SUM(qty2) / SUM(qty) END AS return_rate";
        }

        /// <summary>
        /// 已审核退货申请单（RT）按条码逐行：申请数量 qty，已退数量 qty2（条码数量表），未退与退货率
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo) {
            // Inner joins through WHERE, so a line appears only if it has a barcode-quantity row
            // whose barcode resolves to both a color and a size. Amounts are quantity times the
            // line's valid_price; e.g. qty 5, qty2 2, price 10 give sub_amt 50, sub_amt2 20,
            // remain_qty 3, remain_amt 30, return_rate 0.4. The {0} slot takes the whole filter.
            string sql = @"SELECT m.branch_no, branch_name = (select branch_name from t_bd_branch_info where branch_no = m.branch_no),
        m.sheet_no, m.order_status, m.supcust_no, dbo.fn_get_sup_name(m.supcust_no,'S') AS sup_name,
        a.item_no, a.item_name, bq.item_barcode, cc.color_name, sc.size_name, a.item_clsno,
        item_clsname = (select item_clsname from t_bd_item_cls where item_clsno = a.item_clsno),
        a.item_brand, item_brandname = (select top 1 item_brandname from t_bd_item_brand where item_brand = a.item_brand),
        isnull(bq.qty,0) AS qty, isnull(bq.qty,0)*d.valid_price AS sub_amt,
        isnull(bq.qty2,0) AS qty2, isnull(bq.qty2,0)*d.valid_price AS sub_amt2,
        isnull(bq.qty,0)-isnull(bq.qty2,0) AS remain_qty, (isnull(bq.qty,0)-isnull(bq.qty2,0))*d.valid_price AS remain_amt,
        CASE WHEN isnull(bq.qty,0) = 0 THEN 1.0 ELSE isnull(bq.qty2,0)/bq.qty END AS return_rate
FROM    t_bd_item_info a, t_pm_sheet_detail d, t_pm_sheet_master m, t_im_sheet_barcode_qty bq, t_bd_item_barcode bc, t_bd_color_code cc, t_bd_size_code sc
WHERE   d.sheet_no = m.sheet_no AND a.item_no = d.item_no AND bq.sheet_no = d.sheet_no AND bq.item_no = d.item_no
        AND bc.item_no = bq.item_no AND bc.item_barcode = bq.item_barcode AND cc.color_id = bc.color_id AND sc.size_id = bc.size_id {0}";
            // These filters are always present, so GetParams must always add @begin_date and
            // @end_date.
            StringBuilder sqlWhere = new StringBuilder(" AND m.trans_no = 'RT' AND m.approve_flag='1' AND m.work_date BETWEEN @begin_date AND @end_date");
            // A condition counts only when its key exists and its trimmed text is non-empty; a
            // null token value counts as absent. GetParams applies the same test, which keeps
            // every LIKE here matched by a parameter.
            Func<string, bool> has = key => conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>()?.Trim());
            if (has("branch_no")) sqlWhere.Append(" AND m.branch_no LIKE @branch_no");
            if (has("supcust_no")) sqlWhere.Append(" AND m.supcust_no LIKE @supcust_no");
            if (has("sheet_no")) sqlWhere.Append(" AND m.sheet_no LIKE @sheet_no");
            if (has("item_no")) sqlWhere.Append(" AND a.item_no LIKE @item_no");
            if (has("item_clsno")) sqlWhere.Append(" AND a.item_clsno LIKE @item_clsno");
            if (has("item_brand")) sqlWhere.Append(" AND a.item_brand LIKE @item_brand");
            if (has("item_barcode")) sqlWhere.Append(" AND bq.item_barcode LIKE @item_barcode");
            // Any operator id other than "1001" is limited to granted branches.
            if (currentOperId != "1001")
            {
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                // An empty grant list adds 1=2, so the query returns no rows; otherwise the first
                // four characters of branch_no must appear in the list, which is spliced in as SQL
                // text.
                sqlWhere.Append(string.IsNullOrEmpty(grantBranch) ? " AND 1=2" : " AND left(m.branch_no,4) IN(" + grantBranch + ")");
            }
            // The SQL text must hold no other literal braces, since string.Format would read them
            // as format items.
            return string.Format(sql, sqlWhere.ToString());
        }

        /// <summary>
        /// Same fields as GetGroupByFields, so the default order follows the grouping.
        /// </summary>
        protected override string GetDefaultSort() {
            return "branch_no, sheet_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time) {
            List<SqlParameter> sParams = new List<SqlParameter>();

            // With no beginDate the range opens at 1900-01-01. An unparsable value also falls back
            // to 1900-01-01, which still filters nothing out.
            DateTime beginDate = new DateTime(1900, 1, 1);
            if(conditions.ContainsKey("beginDate")) {
                string str = conditions["beginDate"].ToString().Trim();
                if(!DateTime.TryParse(str, out beginDate)) beginDate = new DateTime(1900, 1, 1);
            }
            sParams.Add(new SqlParameter("@begin_date", beginDate));

            // Parallels beginDate: a missing or unparsable endDate leaves the range open at
            // 9000-01-01.
            DateTime endDate = new DateTime(9000, 1, 1);
            if(conditions.ContainsKey("endDate")) {
                string str = conditions["endDate"].ToString().Trim();
                if(!DateTime.TryParse(str, out endDate)) endDate = new DateTime(9000, 1, 1);
            }
            // The end bound is moved to 23:59:59 of its day, dropping any input time, so BETWEEN
            // includes the whole final day.
            sParams.Add(new SqlParameter("@end_date", new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59)));

            // Prefix match: the trimmed value gets a trailing %, so "01" matches every branch
            // number starting with 01.
            if(conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim())) {
                sParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if(conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim())) {
                sParams.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }

            if(conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>()?.Trim())) {
                // sheet_no alone gets a leading % as well, matching the text anywhere in the sheet
                // number.
                sParams.Add(new SqlParameter("@sheet_no", "%" + conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            if(conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim())) {
                sParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if(conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim())) {
                sParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if(conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim())) {
                sParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>()?.Trim()))
            {
                sParams.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            return sParams;
        }
    }
}
