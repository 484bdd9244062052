/*
 * Builds the SQL text and matching parameters for a sales report that totals daily sales, returns,
 * gifts, discounts, tax and change amounts per branch and per item class prefix. GetSqlString
 * fills a fixed query template with a WHERE clause built from the caller's conditions, the
 * operator's branch scope and their data rights. GetParams reads the same conditions dictionary to
 * supply each named placeholder, so a key tested in one must be tested the same way in the other.
 * Query hands everything to the base report and then optionally strips rows marked 小计 from its
 * result.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 商品销售分析（统计条码明细，可按门店，大类分组）
    /// </summary>
    public partial class RptSaleAnalysisBigClassAppService : BaseGroupReportAppService<RptSaleAnalysisClassDTO>
    {
        /// <summary>
        /// Returns the finished SQL. {0} receives either " WHERE 1=1 ..." or an empty string, and
        /// {1} receives "2", so classes are grouped by the first two characters of item_clsno; for
        /// example "010305" and "0109" both roll up into class "01". Conditions from user input
        /// become @ placeholders, while the branch scope and data-right values are written into the
        /// text directly.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Tax is backed out per daysum row as (sale_amt - ret_amt) / (1 + sale_tax), then
            // summed and rounded to 4 places. A net of 113 at sale_tax 0.13 gives not_tax_amt 100
            // and tax_amt 13. A null sale_tax counts as 0, so no tax is backed out.
            var baseSql = @"select 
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
                               (cls.sale_amt - cls.ret_amt-cls.chg_amt) as real_amt       --实收金额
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
                               round(isnull(sum((isnull(t_rm_daysum.sale_amt,0) - isnull(t_rm_daysum.ret_amt,0))/(1 + isnull(t_bd_item_info.sale_tax,0))),0),4) as not_tax_amt,
                               round(isnull(sum((ISNULL(t_rm_daysum.sale_amt,0) - ISNULL(t_rm_daysum.ret_amt,0)) - ((isnull(t_rm_daysum.sale_amt,0) - isnull(t_rm_daysum.ret_amt,0))/(1 + isnull(t_bd_item_info.sale_tax,0)))),0),4) as tax_amt,
                               isnull(sum(isnull(chg.chg_amt,0.00)),0.00) as chg_amt                           
                          FROM t_rm_daysum 
                            left join t_bd_item_info on t_rm_daysum.item_no = t_bd_item_info.item_no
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
            // Every clause appended below starts with " AND", and the "1=1" prefix added at the
            // end lets any combination of them chain correctly.
            var sbWhere = new StringBuilder();
            // GetParams repeats this key-and-blank test. If the two tests ever differed, the query
            // would name @beginDate without supplying a value for it.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_rm_daysum.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_rm_daysum.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends % to the trimmed value, so this is a prefix match; for
                // example, "01" matches every branch number starting with 01.
                sbWhere.Append(" AND t_rm_daysum.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The filter runs on the full item_clsno before grouping, so a longer prefix
                // narrows which items feed each two-character class row.
                sbWhere.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }
            //部门类型
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Compares the first four characters of the branch number with branches whose
                // trade_type equals @trade_type. A null branch number is compared as an empty
                // string.
                sbWhere.Append(" AND LEFT(ISNULL(t_bd_branch_info.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            }
            //继承所辖部门条件
            var branch_no_str = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 gets no branch-scope clause at all. Every other operator is restricted
            // according to currentBranchNo and isAreaLogin.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {//门店登录
                    // The grant string returned by GetGrantBranch is pasted into the SQL as is, so
                    // it must already be valid SQL literal text.
                    if (!string.IsNullOrEmpty(branch_no_str))
                    {
                        //判断是否属于当前门店是否是门店经理
                        bool isHeader = IsBranchHeader(currentBranchNo);
                        if (isHeader)
                        {//如果是管理门店则显示所属门店的数据
                            // A header branch sees rows whose four-character branch prefix is
                            // either a branch with branch_header equal to the grant value, or the
                            // grant branch itself when its trade_type is '1'.
                            sbWhere.Append(" AND left(t_rm_daysum.branch_no,4) IN( select branch_no from t_bd_branch_info where" + " branch_header = "
                                + branch_no_str + " or (trade_type = '1' and branch_no =" + branch_no_str + ") )");
                        }
                        else
                        {
                            // A branch that is not a header sees only rows whose first four
                            // characters equal its own granted value.
                            sbWhere.Append(" AND left(t_rm_daysum.branch_no,4)=" + branch_no_str);
                        }
                    }
                    else
                    {
                        // "1=2" is false for every row, so an operator with no granted branch gets
                        // an empty report instead of an unfiltered one.
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {//区域经理登录
                    if (!string.IsNullOrEmpty(branch_no_str))
                    {
                        // Here the grant string is used as an IN list, so it must be
                        // comma-separated SQL values. The next clause then removes branches whose
                        // trade_type is '1'.
                        sbWhere.Append(" AND left(t_rm_daysum.branch_no,4) IN(" + branch_no_str + ")");
                        sbWhere.Append(" AND left(t_rm_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        // The same empty-report rule applies to an area login with no grants.
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    //总部登录
                    if (!string.IsNullOrEmpty(branch_no_str))
                    {
                        // At headquarters the grant string only decides whether this clause
                        // applies; its content is not used. Rows are dropped when their prefix
                        // belongs to a branch with a different header or with trade_type '1'.
                        sbWhere.Append(" AND left(t_rm_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
            }
            //数据权限
            var brand_one_level_6bit = String.Empty;
            // CheckDataGrant overwrites both out values, so these initial values are never read.
            DataRightType dataRight = DataRightType.Class;
            string dataValue = string.Empty;
            //是否包含进价数据权限
            bool usePriceDataAuthorization = UsePriceDataAuthorization();
            //得到登录人的数据权限 dataRight：品牌或品类 dataValue:登陆人有数据权限的主键
            var checkGrantFinished = CheckDataGrant(currentOperId, out dataRight, out dataValue);//检查是否使用数据权限
            // Item-level data rights apply only when UsePriceDataAuthorization is on. Otherwise no
            // brand or class restriction is added.
            if (usePriceDataAuthorization)
            {
                // When the setting is on but CheckDataGrant returns false, the "1=2" in the else
                // branch empties the report.
                if (checkGrantFinished)
                {
                    if (dataRight == DataRightType.Brand)
                    {
                        // The setting defaults to "0" when it is absent, which selects the prefix
                        // form of brand matching.
                        brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            // dataValue is inserted into IN(...) as text, so it must already be a
                            // comma-separated SQL list of brand codes.
                            sbWhere.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", dataValue);
                        }
                        else
                        {
                            // {0} is used twice, so one list is tested against both the
                            // one-character and two-character brand prefixes; a granted value '1'
                            // matches brands "1", "12" and "105".
                            sbWhere.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", dataValue);
                        }
                    }
                    else if (dataRight == DataRightType.Class)
                    {
                        // Class rights match the same way: a granted code passes any item whose
                        // class code starts with that one- or two-character value.
                        sbWhere.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", dataValue);
                    }
                }
                else
                {
                    sbWhere.Append(" AND 1=2");
                }

            }

            // If no clause was appended, {0} becomes empty and the query has no WHERE at all.
            var condition = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            var result = string.Format(baseSql, condition, "2");
            return result;
        }



        /// <summary>
        /// Builds one SqlParameter for each placeholder that GetSqlString emits. time is the cutoff
        /// used to cap an end date of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // If the token converts to null, the lower bound falls back to a far-past date, so
                // no rows are excluded.
                var tempBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    tempBeginDate = beginDate.Value;
                }
                parameters.Add(new SqlParameter("@beginDate", tempBeginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // The fallback upper bound is a far-future date, so a null conversion leaves every
                // row in range.
                var tempEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // When endDate is today or later and a cutoff is supplied, the cutoff becomes
                    // the bound. For example, with endDate today and time 15:30 today, rows up to
                    // 15:30 are counted.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        //如果查询当天之后的时间 则以截取时间为准
                        tempEndDate = time.Value;
                    }

                    else
                    {
                        // A plain date arrives at midnight, so adding 23:59:59 makes the bound
                        // cover the whole of that day.
                        tempEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", tempEndDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Trimming the value and adding % makes the branch_no LIKE clause match on a
                // prefix.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // The divOrganizationType key fills @trade_type, which the trade type subquery
                // compares against.
                parameters.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }
            return parameters;
        }

        protected override string GetDefaultSort()
        {
            // When no sort is given, rows are ordered by branch class and then by branch number.
            return "branch_clsno,branch_no";
        }

        public override List<RptSaleAnalysisClassDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            var result = base.Query(mapping, pageIndex, pageSize, sort, asc,
                conditions,
                currentOperId,
                currentBranchNo,
                currentBranchTradeType,
                isAreaLogin,
                currentAreaNo,
                time);
            // A missing or null hasSum keeps the subtotals. Any value other than "1" (for example
            // "0") removes them.
            var hasSum = conditions.ContainsKey("hasSum") && conditions["hasSum"] != null ? conditions["hasSum"].ToObject<string>() == "1" : true;
            if(hasSum == false)
            {
                // Removes matching rows from the returned list. A null branch_no or branch_clsno
                // is never treated as a subtotal.
                result.RemoveAll(t=>t.branch_no != null && t.branch_no.Contains("小计"));
                result.RemoveAll(t => t.branch_clsno != null && t.branch_clsno.Contains("小计"));
            }
            return result;
        }
    }
}
