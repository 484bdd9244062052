/*
 * Builds the query for a commission summary with one row per salesperson, over stock flow rows
 * joined to item info. GetSqlString gathers fixed filters, optional date and salesperson clauses,
 * branch permissions and data rights into a WHERE 1=1 clause, appends GROUP BY order_man, and
 * fills the {0} slot of the select template. The clauses reference @beginDate, @endDate and
 * @operId, which must be supplied as parameters under those names.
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
    /// 业务员提成汇总报表
    /// </summary>
    public partial class RptSaleCommissionsSummaryAppService : BaseReportAppService<RptSaleCommissionsSummaryDTO>
    {
        /// <summary>
        /// Returns the summary query; the optional clauses follow non-blank conditions values.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {
            // Commission uses quantity times return_rate when dpfm_type is '1', and signed amount
            // times return_rate otherwise, with null rates read as 0. For example, 4 units at rate
            // 1.5 gives 6. No item column is selected, but the join to b is still needed for the
            // data-rights filters on item_brand and item_clsno.
            string sqlStr = @" 
              SELECT a.order_man, ---业务员编码  
                     oper_name = dbo.fn_get_oper_name(a.order_man), --业务员名称  
                     sum(case a.db_no when '-' then a.sheet_amt else -a.sheet_amt end) as sum_money,
			         sum(case a.dpfm_type when '1' then (case a.db_no when '-' then a.real_qty else -a.real_qty end)*isnull(a.return_rate,0) else (case a.db_no when '-' then a.sheet_amt else -a.sheet_amt end)*isnull(a.return_rate,0) end)  as dpfm_amt ---提成金额
               ,SUM(a.profit_amt) as profit_amt
               FROM t_im_flow a,t_bd_item_info b
            {0}";
            // Fragments begin with AND and follow WHERE 1=1.
            StringBuilder sbSqlWhere = new StringBuilder();
            sbSqlWhere.Append(" AND a.item_no = b.item_no ");
            sbSqlWhere.Append(" AND ( a.trans_no = 'SO' or a.trans_no='RI')");
            sbSqlWhere.Append(" AND ( isnull(a.order_man,'') <> '' )");

            //开始日期
            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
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
                // This is a LIKE against @operId, so the parameter value decides whether it acts
                // as a prefix match.
                sbSqlWhere.Append(" AND ( isnull(a.order_man,'') like @operId  )");
            }
            //机构权限处理
            var branchNos = GetGrantBranch(currentOperId, currentBranchNo,isAreaLogin,currentAreaNo, true);
            // Operator "1001" is unfiltered by branch. Any other operator reaches one branch
            // below, and an empty grant list gives 1=2.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchNos))
                    {
                        if(IsBranchHeader(currentBranchNo))
                        {
                            // branchNos is inserted as SQL text: one value here, and a list in the
                            // area-login IN clause.
                            sbSqlWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "+ branchNos + " or (trade_type = '1' and branch_no ="+ branchNos + ") )");
                        }
                        else
                        {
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
                    if (!string.IsNullOrEmpty(branchNos))
                    {
                        // Area-login rows must be in the granted list, excluding trade_type '1'
                        // branches.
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
                        // branchNos only gates this clause and is not part of its text.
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

            // With the setting on, a missing grant empties the summary.
            if (isUsePriceDataAuthorization)
            {
                if (isGrant)
                {
                    if (dataRightType == DataRightType.SalesCost)
                    {
                        //品牌一级编码 0一位 1两位
                        var item_brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");

                        // "1" compares full brand codes; otherwise the first one or two characters
                        // are matched.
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
                        // Market rights filter on the first one or two characters of the class
                        // code.
                        sbSqlWhere.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ",
                            dataRightVal);
                    }
                }
                else
                {
                    sbSqlWhere.Append(" AND 1=2");
                }
            }

            // This must stay the last fragment appended, since it follows the WHERE clauses.
            sbSqlWhere.Append(" GROUP by a.order_man");

            // The builder always holds text here, so WHERE 1=1 is always emitted.
            var whereStr = sbSqlWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbSqlWhere.ToString()) : "";
            var sql = string.Format(sqlStr, whereStr);
            return sql;
        }

    }
}
