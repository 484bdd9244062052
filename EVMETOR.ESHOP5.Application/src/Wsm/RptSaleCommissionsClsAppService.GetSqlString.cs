/*
 * Builds the query for a commission report with one row per salesperson and item class, over stock
 * flow rows joined to item info. GetSqlString puts fixed filters (SO and RI transactions, the item
 * join, a non-blank salesperson), optional date and salesperson clauses, branch permissions and
 * data rights into a WHERE 1=1 clause. It then appends the GROUP BY and fills the {0} slot of the
 * select template. The clauses reference @beginDate, @endDate and @operId, which must be supplied
 * as parameters under those names.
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
    /// 大类业务员提成报表
    /// </summary>
    public partial class RptSaleCommissionsClsAppService : BaseReportAppService<RptSaleCommissionsClsDTO>
    {
        /// <summary>
        /// Returns the full report text. The WHERE is built only when the matching conditions keys
        /// hold non-blank values.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {
            // Commission is the signed amount times cls_rate, with null read as 0. For example,
            // sheet_amt 80 at 0.05 gives 80 and 4 when db_no is '-', otherwise -80 and -4.
            // item_clsname falls back to the class code when no class row matches.
            string sqlStr = @" 
              SELECT oper_name = dbo.fn_get_oper_name(a.order_man), --业务员名称  
                        a.order_man, ---业务员编码  
                        sum_money = sum(case a.db_no when '-' then a.sheet_amt else -a.sheet_amt end),  ---销售金额 
                        sum((case a.db_no when '-' then a.sheet_amt else -a.sheet_amt end)*isnull(a.cls_rate,0))  as dpfm_amt,   ---提成金额
                        SUM(a.profit_amt) as profit_amt,
                        b.item_clsno ,---类别
                        isnull((select item_clsname from t_bd_item_cls e where e.item_clsno=b.item_clsno),b.item_clsno) as item_clsname--类别名称 
                        FROM t_im_flow a,t_bd_item_info b
            {0}";
            // Fragments begin with AND because they are appended after WHERE 1=1.
            StringBuilder sbSqlWhere = new StringBuilder();
            sbSqlWhere.Append(" AND a.trans_no in('SO','RI') ");
            sbSqlWhere.Append(" AND a.item_no = b.item_no");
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
                // This is a LIKE against @operId, so any wildcard in the parameter value applies.
                sbSqlWhere.Append(" AND ( isnull(a.order_man,'') like @operId)");
            }
            //机构权限处理
            var branchNos = GetGrantBranch(currentOperId, currentBranchNo,isAreaLogin,currentAreaNo, true);
            // Operator "1001" skips branch filtering. Every other operator reaches one branch
            // below, and an empty branchNos gives 1=2.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchNos))
                    {
                        if(IsBranchHeader(currentBranchNo))
                        {
                            // branchNos is inserted as SQL text: a single value in this clause,
                            // and an IN list in the area-login clause.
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
                    // For an area login at "0000", the granted list is used and trade_type '1'
                    // branches are dropped.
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
                        // In this branch branchNos is only tested for emptiness and does not
                        // appear in the clause.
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

            // With the setting on, a missing grant empties the report.
            if (isUsePriceDataAuthorization)
            {
                if (isGrant)
                {
                    if (dataRightType == DataRightType.SalesCost)
                    {
                        //品牌一级编码 0一位 1两位
                        var item_brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");

                        // "1" matches whole brand codes; otherwise the first one or two characters
                        // are matched against dataRightVal.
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

            // Appended last so it follows the whole WHERE text.
            sbSqlWhere.Append(@" Group by a.order_man,   
                               b.item_clsno ");

            // The builder always holds text by now, so WHERE 1=1 is always emitted.
            var whereStr = sbSqlWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbSqlWhere.ToString()) : "";
            var sql = string.Format(sqlStr, whereStr);
            return sql;
        }

    }
}
