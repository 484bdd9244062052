/*
 * Builds the SQL and parameters for a commission report with one row per salesperson and brand,
 * over stock flow rows joined to item info. GetSqlString puts fixed filters, optional date and
 * salesperson clauses, branch permissions and data rights into a WHERE 1=1 clause, adds the GROUP
 * BY, and fills the {0} slot of the select template. GetParams supplies @beginDate, @endDate and
 * @operId under the same non-blank tests, so the two methods must stay in step. GetSumSqlString
 * totals the grouped result's columns.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 品牌业务员提成报表
    /// </summary>
    public partial class RptSaleCommissionsBrandAppService : BaseReportAppService<RptSaleCommissionsBrandDTO>
    {
        /// <summary>
        /// Returns the full report query: the select template followed by the WHERE clause and
        /// GROUP BY built below.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {
            // A row's amount counts as positive when db_no is '-' and negative otherwise.
            // Commission is that signed amount times brand_rate, with a null rate read as 0. For
            // example, sheet_amt 200 at rate 0.03 gives 200 and 6, or -200 and -6 when db_no is
            // not '-'. brand_name falls back to the brand code when no brand row matches. {0}
            // receives the WHERE and GROUP BY text.
            string sqlStr = @" 
              SELECT oper_name = dbo.fn_get_oper_name(a.order_man), --业务员名称  
                        a.order_man, ---业务员编码  
                        sum_money = sum(case a.db_no when '-' then a.sheet_amt else -a.sheet_amt end),  ---销售金额 
                        sum((case a.db_no when '-' then a.sheet_amt else -a.sheet_amt end)* isnull(a.brand_rate,0))  as dpfm_amt,   ---提成金额
                        SUM(a.profit_amt) as profit_amt,
                        b.item_brand ,---品牌
                        isnull((select item_brandname from t_bd_item_brand e where e.item_brand=b.item_brand),b.item_brand) as brand_name--品牌名称 
                        FROM t_im_flow a,t_bd_item_info b
            {0}";
            // Every fragment starts with AND so it can follow the WHERE 1=1 added at the end. The
            // join between a and b is made here rather than in FROM.
            StringBuilder sbSqlWhere = new StringBuilder();
            sbSqlWhere.Append(" AND a.trans_no in('SO','RI') ");
            sbSqlWhere.Append(" AND a.item_no = b.item_no");
            // Both NULL and empty order_man are left out.
            sbSqlWhere.Append(" AND ( isnull(a.order_man,'') <> '' )");

            //开始日期
            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Each optional clause is added under the same test GetParams uses to add its
                // parameter. Changing one test without the other leaves a referenced parameter
                // undeclared.
                sbSqlWhere.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbSqlWhere.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("operId")
                && !string.IsNullOrEmpty(conditions["operId"].ToObject<string>().Trim()))
            {
                // This is a prefix match, because GetParams appends % to the trimmed operId.
                sbSqlWhere.Append(" AND isnull(a.order_man,'') like @operId");
            }
            //机构权限处理
            var branchNos = GetGrantBranch(currentOperId, currentBranchNo,isAreaLogin,currentAreaNo, true);
            // Operator "1001" gets no branch restriction. Every other operator falls into exactly
            // one branch below, and each branch adds 1=2, so no rows, when GetGrantBranch returns
            // nothing.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchNos))
                    {
                        if(IsBranchHeader(currentBranchNo))
                        {
                            // branchNos is spliced in as SQL text and must be a single value here.
                            // A row is kept when its four-character branch prefix is a branch
                            // whose branch_header is branchNos, or is branchNos itself with
                            // trade_type '1'.
                            sbSqlWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "+ branchNos + " or (trade_type = '1' and branch_no ="+ branchNos + ") )");
                        }
                        else
                        {
                            // For a branch that is not a header, only rows whose first four branch
                            // characters equal branchNos are kept.
                            sbSqlWhere.Append(" AND left(a.branch_no,4)=" + branchNos);
                        }
                    }
                    else
                    {
                        sbSqlWhere.Append(" AND 1=2");
                    }
                }
                //如果直属部是专营店时
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // For an area login at "0000", branchNos is read as an IN list, and branches
                    // with trade_type '1' are then excluded.
                    if (!string.IsNullOrEmpty(branchNos))
                    {
                        sbSqlWhere.Append(" AND left(a.branch_no,4) IN(" + branchNos + ")");
                        sbSqlWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbSqlWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(branchNos))
                    {
                        // In this branch branchNos only chooses between this clause and 1=2. The
                        // clause keeps prefixes that are not branches with a header other than
                        // "0000" or with trade_type '1'.
                        sbSqlWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbSqlWhere.Append(" AND 1=2");
                    }
                }
            }

            //数据权限
            DataRightType dataRightType = DataRightType.Market;
            string dataRightVal = "";

            //文件配置里使用数据权限
            var isUsePriceDataAuthorization = UsePriceDataAuthorization();

            //并且登录人有数据权限
            var isGrant = CheckDataGrant(currentOperId, out dataRightType, out dataRightVal);

            // With the setting off, no data-rights clause is added. With it on, an operator
            // without a grant sees no rows.
            if (isUsePriceDataAuthorization)
            {
                if (isGrant)
                {
                    // SalesCost restricts by brand and Market restricts by class; any other type
                    // adds nothing. dataRightVal is placed inside IN(...) as literal SQL list
                    // text.
                    if (dataRightType == DataRightType.SalesCost)
                    {
                        //品牌一级编码 0一位 1两位
                        var item_brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");

                        // Setting "1" compares whole brand codes. Any other value, including the
                        // default "0", keeps brands whose first one or two characters are in the
                        // list.
                        if (item_brand_one_level_6bit == "1")
                        {
                            sbSqlWhere.AppendFormat(" AND (b.item_brand IN({0})) ", dataRightVal);
                        }
                        else
                        {
                            sbSqlWhere.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ",
                                dataRightVal);
                        }
                    }
                    else if (dataRightType == DataRightType.Market)
                    {
                        sbSqlWhere.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ",
                            dataRightVal);
                    }
                }
                else
                {
                    sbSqlWhere.Append(" AND 1=2");
                }
            }

            // GROUP BY goes into the same builder as the WHERE text, so it must stay the last
            // fragment appended.
            sbSqlWhere.Append(@" Group by a.order_man,   
                   b.item_brand ");

            // The builder is never empty here, so the WHERE branch is always taken.
            var whereStr = sbSqlWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbSqlWhere.ToString()) : "";
            var sql = string.Format(sqlStr, whereStr);
            return sql;
        }

        /// <summary>
        /// The names here must match the column aliases in GetSqlString's SELECT.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sum_money) AS sum_money,SUM(dpfm_amt) AS dpfm_amt,
                     SUM(profit_amt) AS profit_amt";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,
            DateTime? time)
        {
            // Only conditions that pass the non-blank test get a parameter, which matches the
            // clauses GetSqlString adds.
            List<SqlParameter> para = new List<SqlParameter>();

            //开始日期
            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // This fallback start applies when the value deserializes to null.
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);

                if (beginDate != null)
                {
                    beginTime = beginDate.Value;
                }

                para.Add(new SqlParameter("@beginDate", beginTime));
            }

            //结束日期
            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);

                // An end date of today or later, with time supplied, uses that moment as the
                // bound. Otherwise the bound is 23:59:59 on the given day, so a date-only value
                // covers the whole day.
                if (endDate != null)
                {
                    //当日实时
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                para.Add(new SqlParameter("@endDate", endTime));
            }

            //操作员ID
            if (conditions.ContainsKey("operId")
                && !string.IsNullOrEmpty(conditions["operId"].ToObject<string>().Trim()))
            {
                // The trailing % makes a prefix match: "12" matches both "12" and "1234".
                para.Add(new SqlParameter("@operId",
                    conditions["operId"].ToObject<string>().Trim() + "%"));
            }

            return para;
        }
    }
}
