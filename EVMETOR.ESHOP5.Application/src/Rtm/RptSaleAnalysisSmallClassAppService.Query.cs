/*
 * Builds the SQL, parameters, totals and grouping for a sales report summed per branch and item
 * class, limited to item class numbers of at least six characters. GetSqlString sums t_rm_daysum
 * inside a subquery, adds a per-day rounding-off amount taken from the sale and pay flows, and
 * puts in a WHERE clause built from the request conditions, the operator's branch grants and
 * optional brand or class data rights. GetParams must get the same conditions, because each @name
 * in the SQL text is added only under the same key-and-non-blank test. These overrides feed the
 * base report class, and Query calls its Query and then drops rows marked 小计 when the caller asks
 * for no subtotals.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class RptSaleAnalysisSmallClassAppService : BaseGroupReportAppService<RptSaleAnalysisClassDTO>
    {
        /// <summary>
        /// Returns the full report SQL with the filter text placed inside the inner subquery before
        /// its GROUP BY, so every condition narrows t_rm_daysum rows before they are summed. Each
        /// appended fragment starts with " AND", which is why the WHERE that is finally built
        /// begins with "1=1".
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            // The outer select derives totals from the inner sums: sum_qty is sales minus returns
            // plus gifts, so 10, 2 and 1 give 9, and real_amt also subtracts chg_amt, so 113 sold,
            // none returned and 0.5 rounded off give 112.5. Tax is split per day-sum row by the
            // item's sale_tax, and a missing rate counts as 0: a net 113 at 0.13 gives not_tax_amt
            // 100 and tax_amt 13. The chg subquery reads only pay_way 'CHG' payments and sums them
            // per branch, item, barcode and day (style 120 keeps yyyy-mm-dd). It is left-joined,
            // so rows without such payments get 0.
            string sqlFormat = @"select 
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
                               cls.chg_amt ,                --抹零金额
                               (cls.sale_amt - cls.ret_amt-cls.chg_amt) as real_amt       --实收金额
                        FROM
                        ( SELECT 
                               t_bd_branch_info.branch_clsno,
                               ba.branch_clsname,
                               t_rm_daysum.branch_no,
	                           t_bd_branch_info.branch_name,	                           
                               t_bd_item_info.item_clsno, 
                               t_bd_item_cls.item_clsname,                          
	                           isnull(sum(t_rm_daysum.sale_qty),0) as sale_qty,
	                           isnull(sum(t_rm_daysum.sale_amt),0) as sale_amt,                             
	                           isnull(sum(t_rm_daysum.ret_qty),0) as ret_qty,   
	                           isnull(sum(t_rm_daysum.ret_amt),0) as ret_amt,                      
	                           isnull(sum(t_rm_daysum.giv_qty),0) as giv_qty,
                               isnull(sum(t_rm_daysum.giv_amt),0) as giv_amt,
                               isnull(sum(t_rm_daysum.dct_amount),0) as pre_amt  ,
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
                                t_bd_item_info.item_clsno,
                                t_bd_item_cls.item_clsname 
                        ) cls";

            // Collects the filter fragments; it stays empty only when no condition is given and no
            // permission or data-right branch below appends text.
            StringBuilder sb = new StringBuilder();
            // A condition is added only when its key exists and holds a non-blank string;
            // GetParams repeats this test so each @ parameter named here is supplied.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_rm_daysum.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_rm_daysum.oper_date <= @endDate ");
            }
            // The branch, class and branch-class filters use LIKE with values that GetParams ends
            // with "%", so they are prefix matches: branch_no "01" matches "0101".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_rm_daysum.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }
            //经营方式
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Keeps rows whose first four branch characters are the number of a branch with
                // the requested trade_type.
                sb.Append(" AND LEFT(ISNULL(t_bd_branch_info.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            }
            //权限
            string branchStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // The grant filter is skipped entirely when the operator id equals "1001"; otherwise
            // the login branch picks one of three forms, and an empty grant string in any of them
            // appends "1=2", which returns no rows.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchStr))
                    {
                        // branchStr is spliced into the SQL text as a value: rows qualify when
                        // their four-character branch prefix names a branch whose branch_header
                        // equals it, or the trade_type '1' branch with that number.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            //登录机构是位品牌管理机构时,可查询所属机构
                            sb.Append(" AND left(t_rm_daysum.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchStr + " or (trade_type = '1' and branch_no ="+branchStr+") )");
                        }
                        else
                        {
                            // Otherwise only rows whose first four branch characters equal
                            // branchStr remain.
                            sb.Append(" AND left(t_rm_daysum.branch_no,4)=" + branchStr);
                        }
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(branchStr))
                    {
                        // Here branchStr is spliced in as an IN list, and the next fragment then
                        // drops branches whose trade_type is '1'.
                        sb.Append(" AND left(t_rm_daysum.branch_no,4) IN(" + branchStr + ")");
                        //总部包括 组织的取法
                        sb.Append(" AND left(t_rm_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(branchStr))
                    {
                        // Here branchStr only decides between showing and hiding data; rows are
                        // excluded when their prefix names a branch with trade_type '1' or a
                        // branch_header other than "0000".
                        sb.Append(" AND left(t_rm_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }                    
                }
            }
            //数据权限 按品牌（大类）
            DataRightType dataRightType;
            string selectIds;
            // Data rights apply only when this is true: a failed CheckDataGrant then appends
            // "1=2", and a successful one filters by brand or class with selectIds put directly
            // into IN(...) lists.
            bool isValid = UsePriceDataAuthorization();
            bool res = CheckDataGrant(currentOperId, out dataRightType, out selectIds);
            if (true == isValid)
            {
                if (res == true)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        string brandCname = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // Any other value takes the prefix form below, matching the first two or
                        // the first character of item_brand against selectIds.
                        if (brandCname == "1")
                        {
                            //brand_one_level_6bit 选择根据一级品牌
                            sb.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", selectIds);
                        }
                        else
                        {
                            //brand_one_level_6bit 选择根据二级品牌
                            sb.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", selectIds);
                        }
                    }
                    else if (dataRightType == DataRightType.Class)
                    {
                        // A granted class "01" admits item class "010203", since its first two
                        // characters match.
                        sb.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", selectIds);
                    }
                }
                else
                {
                    //没有用户关联数据权限，不显示数据
                    sb.Append(" AND 1=2");
                }
            }
            //查询小类
            string whereString = sb.Length > 0 ? string.Format(" WHERE 1=1 AND LEN(t_bd_item_info.item_clsno) >= {1} {0}", sb.ToString(), "6") : "";
            // whereString holds text only when sb does; with an empty builder {0} becomes empty,
            // leaving neither a WHERE clause nor the six-character class length test.
            string sqlString = string.Format(sqlFormat, whereString, "6");

            return sqlString;
        }

        /// <summary>
        /// Each key is an alias of the outer select and each expression sums that same alias, so a
        /// new report column needs a matching entry here to get a total.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            Dictionary<string, SumExpression> sumExpressionDict = new Dictionary<string, SumExpression>()
            {
                {"sale_qty",new SumExpression("SUM(sale_qty)")},
                {"sale_amt",new SumExpression("SUM(sale_amt)")},
                {"ret_qty",new SumExpression("SUM(ret_qty)")},
                {"ret_amt",new SumExpression("SUM(ret_amt)")},
                {"giv_qty",new SumExpression("SUM(giv_qty)")},
                {"giv_amt",new SumExpression("SUM(giv_amt)")},
                {"pre_amt",new SumExpression("SUM(pre_amt)")},
                {"sum_qty",new SumExpression("SUM(sum_qty)")},
                {"sum_amt",new SumExpression("SUM(sum_amt)")},
                {"real_amt",new SumExpression("SUM(real_amt)")},
                {"not_tax_amt",new SumExpression("SUM(not_tax_amt)")},
                {"tax_amt",new SumExpression("SUM(tax_amt)")},
                {"chg_amt",new SumExpression("SUM(chg_amt)")}
            };
            return sumExpressionDict;
        }

        protected override List<string> GetGroupByFields()
        {
            // Query later removes rows whose value in either of these two fields contains 小计.
            List<string> groupByFields = new List<string>() { "branch_clsno", "branch_no" };
            return groupByFields;
        }

        /// <summary>
        /// Adds one parameter per condition that passes the same non-blank test used in
        /// GetSqlString.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime dateTimeAfterToSecond = new DateTime(1900, 1, 1, 0, 0, 0);
                // If conversion yields null, the fallback set just above stays as the lower bound.
                if (beginDate != null)
                {
                    dateTimeAfterToSecond = (DateTime)beginDate;
                }
                sqlParams.Add(new SqlParameter("@beginDate", dateTimeAfterToSecond));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime dateTimeBeforeFromSecond = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An end date of today or later, with a time passed in, is replaced by that
                    // time; a past end date becomes that day at 23:59:59, so a midnight value
                    // covers the whole day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        //操作时间包含 毫秒  防止查不到数据
                        dateTimeBeforeFromSecond = (DateTime)time;

                    }
                    else
                    {
                        DateTime endDateTime = ((DateTime)endDate);
                        dateTimeBeforeFromSecond = endDateTime.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", dateTimeBeforeFromSecond));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Trims the value and appends "%" to turn the LIKE into a prefix match.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // trade_type is compared with equality, so it takes the trimmed value without a
                // wildcard.
                sqlParams.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }

            return sqlParams;
        }

        public override List<RptSaleAnalysisClassDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            List<RptSaleAnalysisClassDTO> salesRank = base.Query(mapping, pageIndex, pageSize, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);

            // hasSum is true when the key is missing or null; otherwise only the string "1" keeps
            // it true, so "0", an empty string or any other value removes subtotals.
            bool hasSum = conditions.ContainsKey("hasSum") && conditions["hasSum"] != null ? conditions["hasSum"].ToObject<string>() == "1" : true;
            if (!hasSum)
            {
                // A row is removed when either branch_no or branch_clsno contains 小计; null values
                // are skipped rather than matched.
                salesRank.RemoveAll(t => t.branch_no != null && t.branch_no.Contains("小计"));
                salesRank.RemoveAll(t => t.branch_clsno != null && t.branch_clsno.Contains("小计"));
            }
            return salesRank;
        }
    }
}
