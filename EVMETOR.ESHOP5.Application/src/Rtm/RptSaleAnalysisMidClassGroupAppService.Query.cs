/*
 * Builds the SQL for a sales report that groups sales by branch and by the first four characters
 * of the item class code, and post-processes the rows that report returns. GetSqlString joins
 * daily sales summaries with item, class, branch and branch-area data. It also joins rounding
 * amounts taken from sale and payment flows, then adds WHERE conditions from the request filters,
 * the operator's branch scope and the operator's data rights. GetGroupByFields and Query are
 * overrides of BaseGroupReportAppService. Query calls the base Query first and can then drop the
 * subtotal rows.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm {
    public partial class RptSaleAnalysisMidClassGroupAppService : BaseGroupReportAppService<RptSaleAnalysisClassDTO> {
        #region Sql查询条件

        /// <summary>
        /// In the SQL text, {0} receives the whole WHERE clause and {1} receives the class prefix
        /// length. The outer select derives totals from the inner sums: sale_qty 10, ret_qty 2 and
        /// giv_qty 1 give sum_qty 9. sale_amt 200, ret_amt 20 and chg_amt 0.5 give sum_amt 180 and
        /// real_amt 179.5. The chg subquery sums fn_get_chg over 'CHG' payment lines per branch,
        /// item, barcode and yyyy-mm-dd date string. It is left-joined, so days with no such lines
        /// add 0.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo) {
            // not_tax_amt divides net sales by (1 + sale_tax), and a null tax counts as 0. For
            // example, net 113 at tax 0.13 gives not_tax_amt 100 and tax_amt 13, while net 113
            // with a null tax gives 113. tax_amt is always net minus not_tax_amt.
            string sql = @"select 
                               cls.branch_clsno,
                               cls.branch_clsname,
                               cls.branch_no,
	                           cls.branch_name,	                           
	                           cls.item_clsno,
                               cls.item_clsname,
	                           cls.sale_qty,
	                           cls.sale_amt,
	                           cls.ret_qty,
	                           cls.ret_amt,
                               cls.giv_qty,
	                           cls.giv_amt,       
                               cls.pre_amt,                        
                               (cls.sale_qty - cls.ret_qty + cls.giv_qty) as sum_qty,
                               (cls.sale_amt - cls.ret_amt ) as sum_amt,
                               cls.not_tax_amt,            --不含税金额 
	                           cls.tax_amt ,                --税额    
                               cls.chg_amt,                 --抹零金额
                               (cls.sale_amt - cls.ret_amt-cls.chg_amt ) as real_amt --实收金额
                        FROM
                        ( SELECT 
                               t_bd_branch_info.branch_clsno,
                               ba.branch_clsname,
                               t_rm_daysum.branch_no,
	                           t_bd_branch_info.branch_name,	                           
                               left(t_bd_item_info.item_clsno,{1}) as item_clsno, 
                               item_clsname = dbo.fn_get_cls_name(left(t_bd_item_info.item_clsno,{1})),                          
	                           isnull(sum(t_rm_daysum.sale_qty),0) as sale_qty,
	                           isnull(sum(t_rm_daysum.sale_amt),0) as sale_amt,                             
	                           isnull(sum(t_rm_daysum.ret_qty),0) as ret_qty,   
	                           isnull(sum(t_rm_daysum.ret_amt),0) as ret_amt,                      
	                           isnull(sum(t_rm_daysum.giv_qty),0) as giv_qty,
                               isnull(sum(t_rm_daysum.giv_amt),0) as giv_amt,
                               isnull(sum(t_rm_daysum.dct_amount),0) as pre_amt,
  isnull(sum((isnull(t_rm_daysum.sale_amt,0) - isnull(t_rm_daysum.ret_amt,0))/(1 + isnull(t_bd_item_info.sale_tax,0))),0) as not_tax_amt,
                               isnull(sum((ISNULL(t_rm_daysum.sale_amt,0) - ISNULL(t_rm_daysum.ret_amt,0)) - ((isnull(t_rm_daysum.sale_amt,0) - isnull(t_rm_daysum.ret_amt,0))/(1 + isnull(t_bd_item_info.sale_tax,0)))),0) as tax_amt,
                                isnull(sum(isnull(chg.chg_amt,0.00)),0.00) as chg_amt  
                          FROM t_rm_daysum left join t_bd_item_info on t_rm_daysum.item_no = t_bd_item_info.item_no
                            left join t_bd_item_cls on t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno
                            left join t_bd_branch_info on t_bd_branch_info.branch_no = t_rm_daysum.branch_no
                            left join t_bd_branch_area ba on ba.branch_clsno = t_bd_branch_info.branch_clsno
                            left join (
SELECT saleflow.branch_no,saleflow.item_no,saleflow.item_barcode,CONVERT(VARCHAR(10),saleflow.oper_date,120) oper_date,
sum(dbo.fn_get_chg(saleflow.flow_no, payflow.sale_amount, payflow.pay_amount, payflow.sell_way, saleflow.sell_way, payflow.voucher_no, saleflow.sale_money)) AS chg_amt
FROM t_rm_saleflow saleflow
INNER JOIN t_rm_payflow payflow ON saleflow.flow_no = payflow.flow_no
WHERE payflow.pay_way = 'CHG'
group by saleflow.branch_no,saleflow.item_no,saleflow.item_barcode,CONVERT(VARCHAR(10),saleflow.oper_date,120)
) chg on t_rm_daysum.branch_no = chg.branch_no and t_rm_daysum.item_no = chg.item_no and t_rm_daysum.item_barcode = chg.item_barcode and t_rm_daysum.oper_date = chg.oper_date
                            {0}
                               GROUP BY 
                                t_bd_branch_info.branch_clsno,
                                ba.branch_clsname,
                                t_rm_daysum.branch_no,
                                t_bd_branch_info.branch_name,                                
                                left(t_bd_item_info.item_clsno,{1}) 
                        ) cls";

            // Every fragment appended here begins with AND, because it is chained after the fixed
            // "WHERE 1=1" prefix built at the end.
            var filter = new StringBuilder();
            // 日期筛选
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())) {
                // Request values go in as named parameters, not as literal text, and both date
                // bounds are inclusive.
                filter.Append(" AND t_rm_daysum.oper_date >= @beginDate ");
            }
            // 日期筛选
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())) {
                filter.Append(" AND t_rm_daysum.oper_date <= @endDate ");
            }
            // 门店筛选
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) {
                // LIKE is used for branch, item class and branch class, so wildcard characters in
                // the parameter value widen the match.
                filter.Append(" AND t_rm_daysum.branch_no LIKE @branch_no");
            }
            // 商品类别筛选
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())) {
                filter.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            // 门店类别筛选
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim())) {
                filter.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }
            // 组织类型筛选
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim())) {
                // Keeps rows whose branch number's first four characters match a branch with the
                // requested trade type. A null branch number becomes '' and never matches.
                filter.Append(" AND LEFT(ISNULL(t_bd_branch_info.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            }
          

            // 查询用户所属门店（连锁、门店）
            string currentBranchHeader = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 gets no branch restriction at all, and only the data-right filters
            // below can limit its rows.
            if (currentOperId != "1001") {

                if (currentBranchNo != "0000") {
                    //  !isAreaLogin 为单店授权及管理员用户；
                    if (!string.IsNullOrEmpty(currentBranchHeader)) {
                        // For a branch header, the scope is the branches whose branch_header
                        // equals currentBranchHeader. It also includes the header branch itself
                        // when its trade_type is '1'.
                        if (IsBranchHeader(currentBranchNo)) {
                            filter.Append(" AND left(t_rm_daysum.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + currentBranchHeader + " or (trade_type = '1' and branch_no =" + currentBranchHeader + ") )");
                        } else {
                            // Otherwise only rows whose branch number starts with
                            // currentBranchHeader are kept.
                            filter.Append(" AND left(t_rm_daysum.branch_no,4)=" + currentBranchHeader);
                        }
                    }
                    else {
                        // Appending 1=2 makes the query return no rows, so an operator without a
                        // resolved branch sees nothing rather than everything.
                        filter.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false) {
                    //  总部授权时，市场授权报表（统计市场可管理的门店数据和总部数据）；
                    if (!string.IsNullOrEmpty(currentBranchHeader)) {
                        // currentBranchHeader is placed inside IN(...) here, so it holds a list.
                        // The next line removes branches with trade_type '1' from that list.
                        filter.Append(" AND left(t_rm_daysum.branch_no,4) IN(" + currentBranchHeader + ")");
                        filter.Append(" AND left(t_rm_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else {
                        filter.Append(" AND 1=2");
                    }
                }// 总部按区域授权（区域管理权限），只统计门店数据；
                else if (currentBranchNo == "0000") {
                    if (!string.IsNullOrEmpty(currentBranchHeader)) {
                        // Only the emptiness of currentBranchHeader matters here. The filter keeps
                        // branches whose header is '0000' and whose trade_type is not '1'.
                        filter.Append(" AND left(t_rm_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else {
                        filter.Append(" AND 1=2");
                    }
                }
            }
            DataRightType dataRightType;
            string grantNodeIds;

            // 检查是否开启数据权限控制
            var usePriceDataAuthorization = UsePriceDataAuthorization();
            // 检查当前用户是否被授于数据权限
            bool hasDataGrant = CheckDataGrant(currentOperId, out dataRightType, out grantNodeIds);
            // CheckDataGrant runs in every case, but its result only matters when data
            // authorization is switched on. When authorization is on and the user has no grant,
            // 1=2 empties the report.
            if (usePriceDataAuthorization) {
                if (hasDataGrant) {
                    if (dataRightType == DataRightType.Brand) { // 按品牌
                        // When the brand_one_level_6bit setting is "1", brands must match a
                        // granted id exactly. Otherwise a brand matches when its first two or
                        // first one characters are in the granted list. The setting defaults to
                        // "0".
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1") {
                            filter.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", grantNodeIds);
                        }
                        else {
                            filter.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", grantNodeIds);
                        }

                    }
                    else if (dataRightType == DataRightType.ItemClass) { // 按小类
                        // Item class rights match the first two or first one characters of
                        // item_clsno against the granted ids. Data right types other than brand
                        // and item class add no filter.
                        filter.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", grantNodeIds);
                    }
                }
                else {
                    filter.Append(" AND 1=2");
                }
            }
            //新增中类按层级判断
            var strFilter = filter.Length > 0 ? string.Format(" WHERE 1=1 AND LEN(t_bd_item_info.item_clsno) >= {1} {0}", filter.ToString(), "4") : "";
            // The same "4" fills {1} in the SQL, so the grouping prefix and the length check use
            // the same number.
            var sqlString = string.Format(sql, strFilter, "4");
            return sqlString;
        }

        /// <summary>
        /// Returns the grouping columns for the base group report, with branch class before branch.
        /// </summary>
        protected override List<string> GetGroupByFields() {
            return new List<string>() {
                "branch_clsno","branch_no"
            };
        }



        #endregion

        public override List<RptSaleAnalysisClassDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time) {
            var dtos = base.Query(mapping, pageIndex, pageSize, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);

            // A missing or null hasSum key defaults to true. Any value other than "1" turns
            // subtotal rows off.
            bool hasSum = (conditions.ContainsKey("hasSum") && conditions["hasSum"] != null) ? (conditions["hasSum"].ToObject<string>() == "1") : true;
            if (!hasSum) {
                // Subtotal rows carry the 小计 marker in branch_no or branch_clsno. Both removals
                // run, so a row marked in either column is dropped.
                dtos.RemoveAll(t => t.branch_no != null && t.branch_no.Contains("小计"));
                dtos.RemoveAll(t => t.branch_clsno != null && t.branch_clsno.Contains("小计"));
            }

            return dtos;
        }
    }
}
