/*
 * Builds the SQL, parameters and total expressions for a per-item report of salesman sales: signed
 * quantity, signed amount and a rate-weighted amount for each branch, salesman, item and effective
 * rate. The template has two placeholders, {0} inside the derived table over t_rm_saleflow and {1}
 * after the joins. GetSqlString fills the first with sale-row filters and the second with item,
 * branch-grant and data-grant filters. GetParams builds a single parameter list covering
 * placeholders in both places, using the same key tests as GetSqlString.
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
    public class RptSalemanCommissionsItemAppService : BaseReportAppService<RptSalemanCommissionsItemDTO>
    {

        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            // The derived table sets db_flag to -1 for 'B' rows and picks an effective rate. A
            // positive sale_rate wins and is reported as type '0'. Otherwise, type '1' divides
            // item_rate by sale_price, giving 0 when the price is 0, and any other type uses
            // item_rate as-is. Example: sale_rate 0, type '1', item_rate 2 and price 20 give rate
            // 0.1, so sale_money 40 yields dpfm_amt 4. Because sale_rate is grouped on, one item
            // sold at two rates produces two rows. Only branches with trade_type '0', '3' or '8'
            // are joined.
            string sqlTemple = @"
SELECT  b.branch_no ,
        b.branch_name ,
        a.sale_man ,
        sale_name = ISNULL(sm.sale_name, '默认营业员') ,
        a.item_no ,
        c.item_name ,
        SUM(a.sale_qnty * a.db_flag) AS sale_qty ,
        SUM(a.sale_money * a.db_flag) AS sale_money ,
        CONVERT(NUMERIC(16, 4), SUM(a.sale_money * a.sale_rate * a.db_flag)) AS dpfm_amt ,
        a.sale_rate AS rate ,
        ( CASE a.dpfm_type WHEN '0' THEN '按比率' ELSE '按金额' END ) AS dpfm_type ,
        c.sale_price ,
        c.item_clsno ,
        c.item_brand ,
        d.item_clsname ,
        e.item_brandname
FROM    ( SELECT    branch_no ,
                    item_no ,
                    sale_man ,
                    ( CASE sell_way WHEN 'B' THEN -1 ELSE 1 END ) AS db_flag ,
                    sale_qnty ,
                    sale_money ,
                    ( CASE WHEN sale_rate > 0 THEN sale_rate
                           WHEN dpfm_type = '1' THEN ( CASE sale_price WHEN 0 THEN 0 ELSE item_rate / sale_price END )
                           ELSE item_rate
                      END ) AS sale_rate ,
                    ( CASE WHEN sale_rate > 0 THEN '0' ELSE dpfm_type END ) AS dpfm_type
          FROM      t_rm_saleflow      
          {0}    
        ) a
        INNER JOIN t_bd_branch_info b ON b.trade_type IN ( '0', '3', '8' ) AND SUBSTRING(a.branch_no,1,4)= b.branch_no                                        
        INNER JOIN t_bd_item_info c ON a.item_no = c.item_no
        LEFT JOIN t_bd_item_cls d ON d.item_clsno = c.item_clsno
        LEFT JOIN t_bd_item_brand e ON e.item_brand = c.item_brand
        LEFT JOIN t_rm_saleman sm ON sm.sale_id=a.sale_man
       {1}
GROUP BY b.branch_no ,
        b.branch_name ,
        a.sale_man ,
        sm.sale_name,
        a.item_no ,
        c.item_name ,
        a.sale_rate ,
        a.dpfm_type ,
        c.sale_price ,
        c.item_clsno ,
        c.item_brand ,
        d.item_clsname ,
        e.item_brandname";

            StringBuilder subSqlBuilder = new StringBuilder();
            // These fragments run inside the derived table, where t_rm_saleflow is the only
            // source, so column names are left unqualified.
            subSqlBuilder.Append(" AND ( sell_way = 'A' or sell_way = 'B')");
            // A condition applies only when its key exists with non-blank trimmed text, the same
            // test GetParams uses to add the parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                subSqlBuilder.Append(" AND oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                subSqlBuilder.Append(" AND oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                subSqlBuilder.Append(" AND branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                subSqlBuilder.Append(" AND sale_man LIKE @sale_man");
            }

            // The outer filters apply after the joins, so they need the c. and a. aliases of the
            // outer query.
            StringBuilder exSqlBuilder = new StringBuilder();

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                exSqlBuilder.Append(" AND c.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                exSqlBuilder.Append(" AND c.item_brand LIKE @item_brand");
            }
            string branchfilter = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // The branch grant is skipped only for operator "1001" and for branch "0000" without
            // area login. Otherwise, the first four characters of a.branch_no must be in
            // branchfilter, which is inserted as-is into IN(...).
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
                {
                    if (!string.IsNullOrEmpty(branchfilter))
                    {
                        //是否按门店限制数据查询权限
                        exSqlBuilder.Append(" AND left(a.branch_no,4) IN(" + branchfilter + ")");
                    }
                    else
                    {
                        // No granted branches yields a false predicate, giving an empty report
                        // instead of an unrestricted one.
                        exSqlBuilder.Append(" AND 1=2");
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
            // The data grant only filters when price-band authorization is enabled. Then a failed
            // CheckDataGrant empties the report, brand and class rights narrow it, and other right
            // types add nothing.
            if (useDataGrant)
            {
                if (dataGrant)
                {
                    if (rightType == DataRightType.brand)
                    {
                        // A setting of "1" requires c.item_brand to be listed exactly. Otherwise a
                        // two- or one-character brand prefix suffices, so "0312" passes with "03"
                        // or "0" granted.
                        brandFilter = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandFilter == "1")
                        {
                            exSqlBuilder.AppendFormat(" AND (c.item_brand IN({0})) ", dataRightCode);
                        }
                        else
                        {
                            exSqlBuilder.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", dataRightCode);
                        }
                    }
                    else if (rightType == DataRightType.cls)
                    {
                        // Class rights are checked by one- or two-character prefix, so a grant of
                        // "2" admits class "2105".
                        exSqlBuilder.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", dataRightCode);
                    }
                }
                else
                {
                    exSqlBuilder.Append(" AND 1=2");
                }
            }

            // The inner WHERE always exists because the sell_way clause is always appended.
            string widthSql = subSqlBuilder.Length > 0 ? $" WHERE 1=1 {subSqlBuilder.ToString()}" : "";
            // Unlike the inner builder, this one can be empty, e.g. for operator "1001" with no
            // class or brand condition and authorization off. In that case {1} becomes an empty
            // string and the outer query has no WHERE.
            string exWidthSql = exSqlBuilder.Length > 0 ? $" WHERE 1=1 {exSqlBuilder.ToString()}" : "";
            // Format fills {0} with the sale-row filters and {1} with the outer filters, in that
            // order.
            string sqlString = string.Format(sqlTemple, widthSql, exWidthSql);
            return sqlString;
        }

        protected override string GetDefaultSort()
        {
            // The default sort is the branch_no output column.
            return "branch_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParamList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {

                // A value that converts to null falls back to the fixed early date, which leaves
                // the lower bound effectively open.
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
                    // An end date on or after today, together with a supplied time, uses that time
                    // as the bound. Any other non-null end date is extended to 23:59:59 of the
                    // same day. A null end date keeps the far-future default.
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
                // Each text filter gets a trailing %, so "01" matches every branch code starting
                // with "01".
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
        /// These totals read the aliases sale_qty, sale_money and dpfm_amt, so they depend on those
        /// names staying unchanged in the SELECT.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(dpfm_amt) AS dpfm_amt";
        }
    }
}
