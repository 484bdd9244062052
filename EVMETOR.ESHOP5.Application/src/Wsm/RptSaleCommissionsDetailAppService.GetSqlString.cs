/*
 * Builds the query for a detailed salesperson commission report, over stock flow rows joined to
 * item info. It yields one row per salesperson, voucher, transaction type, branch, item, day, item
 * name, size, supplier and price. GetSqlString gathers fixed filters, optional date and
 * salesperson clauses, branch permissions and data rights into a WHERE 1=1 clause, appends the
 * GROUP BY, and fills the {0} slot. The clauses reference @beginDate, @endDate and @operId, which
 * must be supplied as parameters under those names.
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
    /// 业务员提成明细报表
    /// </summary>
    public partial class RptSaleCommissionsDetailAppService : BaseReportAppService<RptSaleCommissionsDetailDTO>
    {
        /// <summary>
        /// Returns the full detail query; the optional clauses depend on non-blank conditions
        /// values.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {
            // trans_no is shown as a label for SO and RI, and as empty otherwise. real_qty and
            // sum_money use the same db_no sign rule. Commission depends on dpfm_type. Type '1'
            // uses quantity: 3 units at return_rate 2 gives 6. Any other type uses amount: 150 at
            // return_rate 0.1 gives 15. Both are negated when db_no is not '-'. work_date keeps
            // the first 10 characters of style 121, the yyyy-mm-dd part.
            string sqlStr = @" 
              SELECT oper_name = dbo.fn_get_oper_name(a.order_man), --业务员名称  
                 a.order_man, --业务员编码  
                 sheet_no = a.voucher_no,---单号   
         (case a.trans_no 
                  when 'SO' then '销售'  
                 when 'RI' then '退货'  else '' end) as trans_no, 
                 a.branch_no,  ---仓库编码 
        (select branch_name from t_bd_branch_info 
        where t_bd_branch_info.branch_no = a.branch_no) as branch_name,---仓库名称  
                 a.item_no, ---款号  
                 sum_money = sum(case a.db_no when '-' then a.sheet_amt else -a.sheet_amt end),  ---销售金额
                 sum(case a.db_no when '-' then a.real_qty else -a.real_qty end) as real_qty,
			     sum(case a.dpfm_type when '1' then (case a.db_no when '-' then a.real_qty else -a.real_qty end)*isnull(a.return_rate,0) else (case a.db_no when '-' then a.sheet_amt else -a.sheet_amt end)*isnull(a.return_rate,0) end)  as dpfm_amt,--提成金额
                 SUM(a.profit_amt) as profit_amt,                 
                 work_date = convert(varchar(10),a.oper_date,121), ---操作日期  
                 b.item_name, --品名  
                 b.item_size,   
                 b.main_supcust,
                 a.price 
            FROM t_im_flow a,   
                 t_bd_item_info b 
            {0}";
            // Fragments begin with AND to follow WHERE 1=1.
            StringBuilder sbSqlWhere = new StringBuilder();
            sbSqlWhere.Append(" AND a.item_no = b.item_no ");
            sbSqlWhere.Append(" AND  isnull(a.order_man,'') <> ''");
            // This limits rows to the same two types that the trans_no label covers.
            sbSqlWhere.Append(" AND ( a.trans_no = 'SO' or a.trans_no = 'RI')");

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
                // This is a LIKE on @operId; whether it acts as a prefix match depends on the
                // parameter value.
                sbSqlWhere.Append(" AND isnull(a.order_man,'') like @operId");
            }
            //机构权限处理
            var branchNos = GetGrantBranch(currentOperId, currentBranchNo,isAreaLogin,currentAreaNo, true);
            // Operator "1001" is not branch-filtered. All others fall into one branch below, and
            // an empty grant list gives 1=2.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchNos))
                    {
                        if(IsBranchHeader(currentBranchNo))
                        {
                            // branchNos is concatenated as SQL text and must be one value here; it
                            // is an IN list in the area-login clause.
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
                        sbSqlWhere.Append(" AND left(a.branch_no,4) IN(" + branchNos + ")");
                        // Area-login rows must be in the granted list and not at trade_type '1'
                        // branches.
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
                        // branchNos only gates this clause and is not used inside it.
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

            // With the setting on, no grant means no rows. SalesCost filters brands, Market
            // filters classes, and other types add nothing.
            if (isUsePriceDataAuthorization)
            {
                if (isGrant)
                {
                    if (dataRightType == DataRightType.SalesCost)
                    {
                        //品牌一级编码 0一位 1两位
                        var item_brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");

                        // "1" compares full brand codes. Other values match the first one or two
                        // characters against the list.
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

            // Every non-aggregated select column is listed here, and the convert expression must
            // match work_date's exactly. Grouping is on raw trans_no, so rows of one type share a
            // label.
            sbSqlWhere.Append(@" group by a.order_man,  
                 a.voucher_no,
                 a.trans_no,
                 a.branch_no,
                 a.item_no,
                 convert(varchar(10),a.oper_date,121),  
                 b.item_name, 
                 b.item_size,   
                 b.main_supcust,
                 a.price
              ");

            // The builder is never empty, so WHERE 1=1 always precedes the clauses and the GROUP
            // BY.
            var whereStr = sbSqlWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbSqlWhere.ToString()) : "";
            var sql = string.Format(sqlStr, whereStr);
            return sql;
        }

    }
}
