/*
 * Produces the SQL, parameters and total expressions for a report of signed sales quantity, sales
 * amount and rate-weighted amount per branch, salesman and item class. GetSqlString fills the
 * single WHERE placeholder of a fixed template from three sources: the caller's conditions, the
 * operator's branch grants and an optional brand or class data grant. GetParams supplies one
 * SqlParameter for each placeholder GetSqlString emitted, using the same key tests. A filter added
 * to one method must therefore be added to the other in the same form.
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
    public class RptSalemanCommissionsClassAppService : BaseReportAppService<RptSalemanCommissionsClassDTO>
    {

        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            // Rows with sell_way 'B' are negated before summing, so they reduce the totals.
            // dpfm_amt multiplies each signed amount by cls_rate, with a null rate counted as 0:
            // an 'A' row of 100 at 0.05 adds 5, and a 'B' row of 40 at 0.05 subtracts 2. Branches
            // match on the first four characters of a.branch_no. The inner join to t_bd_item_cls
            // drops items whose class has no row there.
            string sqlTemple = @"
SELECT br.branch_no,br.branch_name,
       sale_man = a.sale_man,
       sale_name = isnull(sm.sale_name,'默认营业员'),
       b.item_clsno,cls.item_clsname,
       sum((case a.sell_way  when 'B' then ((-1)*a.sale_money) else a.sale_money end)* isnull(a.cls_rate,0)) as dpfm_amt,
       sum(case a.sell_way  when 'B' then ((-1)*a.sale_money) else a.sale_money end) as sale_money,
       sum(case a.sell_way when 'B' then ((-1)*a.sale_qnty) else a.sale_qnty end) as sale_qty            
FROM t_rm_saleflow a
INNER JOIN t_bd_item_info b ON b.item_no=a.item_no
INNER JOIN t_bd_branch_info br ON br.branch_no= SUBSTRING(a.branch_no,1,4)
INNER JOIN t_bd_item_cls cls ON cls.item_clsno=b.item_clsno 
LEFT JOIN t_rm_saleman sm ON sm.sale_id= a.sale_man      
{0}         
GROUP BY br.branch_no,br.branch_name,a.sale_man,sm.sale_name,b.item_clsno,cls.item_clsname ";

            StringBuilder subSqlBuilder = new StringBuilder();
            // Appended first and unconditionally, so only sell_way A and B rows are read and the
            // builder is never empty.
            subSqlBuilder.Append(" AND ( a.sell_way = 'A' or a.sell_way = 'B')");
            // A key counts only if it is present and its trimmed text is non-blank. GetParams uses
            // the identical test, so each placeholder added here gets a parameter.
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
            // Operator "1001" is not branch-restricted, and neither is anyone on branch "0000"
            // without area login. All others are limited to branchfilter, which is inserted as-is
            // and so has to be a ready SQL value list.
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
                        // With no granted branches the condition is false for every row, so the
                        // report comes back empty rather than unrestricted.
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
            // The grant check only matters when UsePriceDataAuthorization is on. Then a failed
            // check empties the report, a brand or class grant narrows it, and any other right
            // type adds no filter.
            if (useDataGrant)
            {
                if (dataGrant)
                {
                    if (rightType == DataRightType.brand)
                    {
                        // When brand_one_level_6bit is "1", a brand must appear in dataRightCode
                        // exactly. Otherwise its first two or first one characters must appear, so
                        // brand "0312" passes with "03" or "0" granted.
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
                        // The same one- or two-character prefix test is applied to the class code,
                        // e.g. a grant of "1" admits class "1203".
                        subSqlBuilder.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataRightCode);
                    }
                }
                else
                {
                    subSqlBuilder.Append(" AND 1=2");
                }
            }

            // The builder always holds the sell_way clause, so a WHERE is always produced; "1=1"
            // lets every fragment start with AND.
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

                // A value that converts to null leaves the lower bound at the fixed early default
                // below.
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
                    // An end date of today or later uses the caller's time when one is given. An
                    // earlier end date, or no time, becomes 23:59:59 on that day so the whole day
                    // counts. A null conversion keeps the far-future default above.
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
                // The appended % makes LIKE a prefix match: branch "01" finds "0101" and "0102".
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
        /// Totals over the SELECT aliases sale_qty, sale_money and dpfm_amt, which must keep those
        /// names.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(dpfm_amt) AS dpfm_amt";
        }
    }
}
