/*
 * Builds the SQL text and parameters for a sales report that totals daily sales per store
 * category, store and two-character item class prefix, and can strip subtotal rows from the
 * result. GetSqlString and GetParams test each optional filter key with the same non-blank check,
 * so every placeholder the SQL gains has a matching SqlParameter, and the two must be changed
 * together. GetSqlString also narrows rows by the operator's branch grants and, when price data
 * authorization is on, by brand or category rights. GetSumDictionary and GetGroupByFields name
 * output columns of the SQL, so their keys must match its aliases.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 销售分析分类汇总表(四级门店分类) 应用服务类。
    /// </summary>
    public partial class RptSaleAnalysisClassLAppService : BaseGroupReportAppService<RptSaleAnalysisClassLDTO>
    {
        /// <summary>
        /// 获取sql语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId">当前操作员Id</param>
        /// <param name="currentBranchNo">当前所属门店编码</param>
        /// <param name="currentBranchTradeType">当前门店经营类型.0总部1门店</param>
        /// <param name="isAreaLogin">是否区域登录用户</param>
        /// <param name="currentAreaNo">区域编码，如果当前Login用户的门店不是区域时，则为自身门店编码</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Placeholder {0} takes the whole WHERE clause and {1} the item class prefix length.
            // Rows roll up by the first {1} characters of item_clsno, so with 2 the class 010203
            // is reported as 01. sum_qty adds gift quantity back (sale 10, returns 2, gifts 1
            // gives 9), but sum_amt is sales minus returns only. Net-of-tax is computed per row
            // before summing: a net 113 with sale_tax 0.13 gives not_tax_amt 100 and tax_amt 13; a
            // null rate counts as 0.
            const string _sql = @"select 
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
	                           cls.tax_amt                 --税额    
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
                               isnull(sum((ISNULL(t_rm_daysum.sale_amt,0) - ISNULL(t_rm_daysum.ret_amt,0)) - ((isnull(t_rm_daysum.sale_amt,0) - isnull(t_rm_daysum.ret_amt,0))/(1 + isnull(t_bd_item_info.sale_tax,0)))),0) as tax_amt
                                                                      
                          FROM t_rm_daysum left join t_bd_item_info on t_rm_daysum.item_no = t_bd_item_info.item_no
                            left join t_bd_item_cls on t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno
                            left join t_bd_branch_info on t_bd_branch_info.branch_no = t_rm_daysum.branch_no
                            left join t_bd_branch_area ba on ba.branch_clsno = t_bd_branch_info.branch_clsno
                            {0}
                               GROUP BY 
                                t_bd_branch_info.branch_clsno,
                                ba.branch_clsname,
                                t_rm_daysum.branch_no,
                                t_bd_branch_info.branch_name,                                
                                left(t_bd_item_info.item_clsno,{1}) 
                        ) cls";
            // Collects " AND ..." fragments; they become a WHERE clause only if at least one is
            // added.
            StringBuilder builder = new StringBuilder();
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Both date bounds are inclusive; GetParams sets the upper bound to a time of day,
                // not to midnight.
                builder.Append(" AND t_rm_daysum.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_daysum.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") &&
                !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The bound value has a trailing % added in GetParams, so this and the two LIKE
                // filters below are prefix matches.
                builder.Append(" AND t_rm_daysum.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") &&
                !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("branch_clsno") &&
                !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("divOrganizationType") &&
                !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // The first four characters of a store code are compared with codes of branches
                // whose trade_type equals the requested organization type.
                builder.Append(" AND LEFT(ISNULL(t_bd_branch_info.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            }

            // The grant value is placed into the SQL text as it stands, so its form must fit each
            // use below: a single comparable value after "=" and inside the branch_header test, a
            // comma list inside IN(...).
            string sGrantBranch = GetGrantBranch(currentOperId, currentBranchNo,
                    isAreaLogin, currentAreaNo, true);
            bool isSupperDoAnything = GetIsSupperDoAnything(
                    currentOperId, currentBranchNo, isAreaLogin,
                    currentAreaNo);
            // Operators with the unrestricted right skip all branch visibility filters.
            if (!isSupperDoAnything)
            {
                // Non-0000 logins: a branch header sees its own sales plus those of branches it
                // heads; any other branch sees only codes whose first four characters equal the
                // grant.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(sGrantBranch))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            builder.Append(" AND left(t_rm_daysum.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + sGrantBranch + " or (trade_type = '1' and branch_no =" + sGrantBranch + ") )");
                        }
                        else
                        {
                            builder.Append(" AND left(t_rm_daysum.branch_no,4)=" + sGrantBranch);
                        }
                    }
                    else
                    {
                        // An empty grant adds a condition that is never true, so the report
                        // returns no rows instead of all rows.
                        builder.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(sGrantBranch))
                    {
                        builder.Append(" AND left(t_rm_daysum.branch_no,4) IN(" + sGrantBranch + ")");
                        builder.Append(" AND left(t_rm_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        builder.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(sGrantBranch))
                    {
                        builder.Append(" AND left(t_rm_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        builder.Append(" AND 1=2");
                    }
                }
            }
            // Item data rights apply only when price data authorization is enabled; then a failed
            // grant check yields no rows, and data types other than Brand and Category add no
            // filter.
            DataRightType dataType = default(DataRightType);
            string sysNo = string.Empty;
            bool hasPriceGrant = UsePriceDataAuthorization();
            bool isSupperDataGrant = CheckDataGrant(currentOperId, out dataType, out sysNo);
            if (hasPriceGrant)
            {
                if (isSupperDataGrant)
                {
                    if (dataType == DataRightType.Brand)
                    {
                        // The setting defaults to "0" when unset.
                        var brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            // With the setting at "1", whole brand codes are matched against the
                            // granted list; otherwise the first one or two characters of the brand
                            // code are.
                            builder.AppendFormat(@" AND (t_bd_item_info.item_brand IN({0})) ", sysNo);
                        }
                        else
                        {
                            builder.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", sysNo);
                        }
                    }
                    else if (dataType == DataRightType.Category)
                    {
                        // Category rights match the first one or two characters of the item class
                        // code, so a grant of 01 covers 0101 and 010203.
                        builder.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", sysNo);
                    }
                }
                else
                {
                    builder.Append(" AND 1=2");
                }
            }
            // The leading 1=1 lets every fragment start with AND; e.g. only a begin date gives "
            // WHERE 1=1  AND t_rm_daysum.oper_date >= @beginDate ".
            string sWhere = builder.Length > 0
                                ? string.Format(" WHERE 1=1 {0}", builder)
                                : "";
            // "2" fills {1}, fixing the item class roll-up at two characters in the select list
            // and the GROUP BY alike.
            string sql = string.Format(_sql, sWhere, "2");
            return sql;
        }
        /// <summary>
        /// 获取查询字段SQL字典
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // Keys are column aliases from GetSqlString; not_tax_amt and tax_amt have no entry
            // here.
            return new Dictionary<string, SumExpression>{
                { "sale_qty",new SumExpression("SUM(sale_qty)")},
                { "sale_amt",new SumExpression("SUM(sale_amt)")},
                { "ret_qty",new SumExpression("SUM(ret_qty)")},
                { "ret_amt",new SumExpression("SUM(ret_amt)")},
                { "giv_qty",new SumExpression("SUM(giv_qty)")},
                { "giv_amt",new SumExpression("SUM(giv_amt)")},
                { "pre_amt",new SumExpression("SUM(pre_amt)")},
                { "sum_qty",new SumExpression("SUM(sum_qty)")},
                { "sum_amt",new SumExpression("SUM(sum_amt)")},
            };
        }
        /// <summary>
        /// 获取groupby可选字段集合
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            // Only the store category and the store code are offered as grouping levels.
            return new List<string>() { "branch_clsno", "branch_no" };
        }
        /// <summary>
        /// 获取orderby可选字段集合
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            // No order-by fields are offered.
            var arrList = new List<string>() { };
            return arrList;
        }
        /// <summary>
        /// Mirrors GetSqlString's filters, adding a parameter only for keys whose string value is
        /// non-blank after trimming.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var arrList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A token that converts to a null DateTime falls back to the 1900-01-01 lower
                // bound.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null) beginTime = beginDate.Value;
                arrList.Add(new SqlParameter("@beginDate", beginTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // Fallback upper bound used when the token converts to null.
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An end date of today or later, with a query time given, uses that exact time
                    // as the upper bound; an earlier date, or no time, becomes that day at
                    // 23:59:59. The hours are added to the date as given, so it should carry no
                    // time part.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endTime = (DateTime)time;
                    }
                    else
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                arrList.Add(new SqlParameter("@endDate", endTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A branch filter of "01" becomes "01%" and matches 0101 as well.
                arrList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                arrList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                arrList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Feeds the trade_type subquery in GetSqlString's organization type filter.
                arrList.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }
            return arrList;
        }

        /// <summary>
        /// 根据请求条件查询单据信息
        /// </summary>
        /// <param name="mapping">分页mapping const src Query parm</param>
        /// <param name="pageIndex">页索引</param>
        /// <param name="pageSize">每页大小</param>
        /// <param name="sort">排序</param>
        /// <param name="asc">是否升序</param>
        /// <param name="conditions">请求参数</param>
        /// <param name="currentOperId">当前操作员Id</param>
        /// <param name="currentBranchNo">当前所属门店编码</param>
        /// <param name="currentBranchTradeType">当前门店经营类型.0总部1门店</param>
        /// <param name="isAreaLogin">是否区域登录用户</param>
        /// <param name="currentAreaNo">区域编码，如果当前Login用户的门店不是区域时，则为自身门店编码</param>
        /// <param name="time">查询时间取决时分秒（格式 yyyy-MM-dd HH:mm:ss),不给则为空</param>
        /// <returns>单据列表</returns>
        public override List<RptSaleAnalysisClassLDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // Filtering happens after the base query builds and pages the list.
            var list = base.Query(mapping, pageIndex, pageSize, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
            // hasSum defaults to true when the key is missing or null; only the value "1" keeps
            // subtotals, and any other value removes them.
            var hasSum = conditions.ContainsKey("hasSum") && conditions["hasSum"] != null ? conditions["hasSum"].ToObject<string>() == "1" : true;
            if (!hasSum)
            {
                // Rows whose store code or store category code contains the subtotal marker are
                // dropped; rows with null codes are kept.
                list.RemoveAll(t => t.branch_no != null && t.branch_no.Contains("小计"));
                list.RemoveAll(t => t.branch_clsno != null && t.branch_clsno.Contains("小计"));
            }
            return list;
        }
    }
}
