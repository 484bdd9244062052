/*
 * Builds the SQL, parameters and total expressions for a report of signed sales quantity, sales
 * amount and rate-weighted amount per branch and salesman, across all item classes. GetSqlString
 * fills the one WHERE placeholder of the template with the caller's filters, the operator's branch
 * grant and an optional brand or class data grant. GetParams must produce a parameter for exactly
 * the placeholders GetSqlString wrote, so the two methods repeat identical key checks.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSalemanCommissionsClassSumAppService : BaseReportAppService<RptSalemanCommissionsClassSumDTO>
    {

        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            // Grouping is by branch and salesman only, so every item a salesman sold in a branch
            // collapses into one row. There is no join to the class table: items with a class code
            // missing from t_bd_item_cls still count, and the item_clsno filter reads b.item_clsno
            // directly. 'B' rows are negated, and dpfm_amt is the signed amount times cls_rate,
            // with null as 0; e.g. 200 at 0.1 gives 20, or -20 for a 'B' row.
            string sqlTemple = @"
 SELECT br.branch_no ,
        br.branch_name ,
        sale_man = a.sale_man ,
        sale_name = ISNULL(sm.sale_name, '默认营业员') ,
        SUM(( CASE a.sell_way WHEN 'B' THEN ( ( -1 ) * a.sale_money ) ELSE a.sale_money END ) * ISNULL(a.cls_rate, 0)) AS dpfm_amt ,
        SUM(( CASE a.sell_way WHEN 'B' THEN ( ( -1 ) * a.sale_money ) ELSE a.sale_money END )) AS sale_money ,
        SUM(( CASE a.sell_way WHEN 'B' THEN ( ( -1 ) * a.sale_qnty ) ELSE a.sale_qnty END )) AS sale_qty
 FROM   t_rm_saleflow a
        INNER JOIN t_bd_item_info b ON b.item_no = a.item_no
        INNER JOIN t_bd_branch_info br ON br.branch_no = SUBSTRING(a.branch_no,1, 4)
        LEFT JOIN t_rm_saleman sm ON sm.sale_id = a.sale_man
{0}
GROUP BY br.branch_no,a.sale_man,sm.sale_name,br.branch_name";

            StringBuilder subSqlBuilder = new StringBuilder();
            // This clause is always present, which keeps the builder non-empty and limits rows to
            // sell_way A or B.
            subSqlBuilder.Append(" AND ( a.sell_way = 'A' or a.sell_way = 'B')");
            // A missing key or a whitespace-only value adds no filter. Keep these tests aligned
            // with GetParams, or a placeholder will lack its parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                subSqlBuilder.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                subSqlBuilder.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                subSqlBuilder.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                subSqlBuilder.Append(" AND a.sale_man LIKE @sale_man");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                subSqlBuilder.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                subSqlBuilder.Append(" AND b.item_brand LIKE @item_brand");
            }

            string branchfilter = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Only operator "1001" and operators on branch "0000" without area login skip the
            // branch grant. For everyone else, branchfilter is placed verbatim inside IN(...),
            // matched against the first four characters of the branch code.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
                {
                    if (!string.IsNullOrEmpty(branchfilter))
                    {
                        //是否按门店限制数据查询权限
                        subSqlBuilder.Append(" AND left(a.branch_no,4) IN(" + branchfilter + ")");
                    }
                    else
                    {
                        // A false predicate is used so that an operator with no granted branches
                        // sees no rows at all.
                        subSqlBuilder.Append(" AND 1=2");
                    }
                }
            }

            DataRightType rightType;
            string dataRightCode;
            string brandFilter;
            //是否启用按价格带数据权限查询
            bool useDataGrant = UsePriceDataAuthorization();
            //进销存权限及是否启用价格带数据权限查询
            bool dataGrant = CheckDataGrant(currentOperId, out rightType, out dataRightCode);
            // With price-band authorization off, the CheckDataGrant result is ignored. With it on,
            // a failed check adds a false predicate, and only brand or class right types add a
            // narrowing filter.
            if (useDataGrant)
            {
                if (dataGrant)
                {
                    if (rightType == DataRightType.brand)
                    {
                        // A setting of "1" means an exact brand match against dataRightCode. Any
                        // other value accepts a match on the brand's first two or first one
                        // characters, e.g. "0507" passes if "05" or "0" is granted.
                        brandFilter = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandFilter == "1")
                        {
                            subSqlBuilder.AppendFormat(" AND (b.item_brand IN({0})) ", dataRightCode);
                        }
                        else
                        {
                            subSqlBuilder.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataRightCode);
                        }
                    }
                    else if (rightType == DataRightType.cls)
                    {
                        // Class rights use the same prefix rule: a grant of "12" admits classes
                        // "1201" and "1299".
                        subSqlBuilder.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataRightCode);
                    }
                }
                else
                {
                    subSqlBuilder.Append(" AND 1=2");
                }
            }

            // The WHERE is always emitted because the sell_way clause is always there; "1=1" lets
            // every appended fragment begin with AND.
            string widthSql = subSqlBuilder.Length > 0 ? $" WHERE 1=1 {subSqlBuilder.ToString()}" : "";
            string sqlString = string.Format(sqlTemple, widthSql);
            return sqlString;
        }

        protected override string GetDefaultSort()
        {
            return "sale_man";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParamList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {

                // If the value converts to null, the lower bound stays at the fixed early date,
                // which lets every earlier row through.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                var date = new DateTime(1900, 01, 01, 00, 00, 00);
                if (beginDate != null)
                {
                    date = beginDate.Value;
                }
                sqlParamList.Add(new SqlParameter("@beginDate", date));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                var date = new DateTime(9999, 01, 01, 00, 00, 00);
                if (endDate != null)
                {
                    // For an end date of today or later with a caller-supplied time, the bound is
                    // that time. Otherwise it is the end date plus 23:59:59, covering the whole
                    // last day. A null end date keeps the far-future default.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        date = time.Value;
                    }
                    else
                    {
                        date = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParamList.Add(new SqlParameter("@endDate", date));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes each LIKE a prefix search, so salesman "10" matches "101"
                // and "1099".
                sqlParamList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            return sqlParamList;
        }
        /// <summary>
        /// Total expressions over the output aliases sale_qty, sale_money and dpfm_amt, so those
        /// aliases in the SELECT must not be renamed.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(dpfm_amt) AS dpfm_amt";
        }
    }
}
