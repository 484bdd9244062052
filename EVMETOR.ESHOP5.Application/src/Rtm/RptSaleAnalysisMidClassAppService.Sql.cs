/*
 * Builds the SQL text and parameters for a sales analysis report that totals sales per branch and
 * per four-character item class prefix. GetSqlString gathers optional filters, branch data
 * permissions and price, brand or class data permissions into one WHERE clause. It then formats
 * that clause into the template at {0} and the prefix length at {1}. GetParams reads the same
 * condition keys under the same checks, so every @name the clause uses gets a value.
 * GetGroupByFields gives the base report its grouping columns.
 */
using System.Collections.Generic;
namespace EVMETOR.ESHOP5.Application.Rtm
{
    using Core;
    using Domain.Admin.Contract;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Data.SqlClient;
    using System.Text;

    //中类销售分析报表
    public partial class RptSaleAnalysisMidClassAppService : BaseGroupReportAppService<RptSaleAnalysisClassDTO>
    {
        #region 返回报表查询SQL
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0} takes the WHERE clause and {1} the class prefix length. Literal braces added
            // here must be doubled because string.Format processes this text. The inner query sums
            // daysum rows per branch and class prefix. The outer query derives sum_qty as sale
            // minus return plus give, and real_amt as sale minus return minus rounding. For
            // example, sale_amt 113, ret_amt 0 and sale_tax 0.13 give not_tax_amt 100 and tax_amt
            // 13. The chg subquery totals fn_get_chg over CHG payments per branch, item, barcode
            // and day, with the day formatted by style 120 for the oper_date join.
            string strSQL = @"select 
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
	                           cls.tax_amt,                 --税额    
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

            // Each filter starts with " AND " so it can follow the "WHERE 1=1" prefix added at the
            // end.
            StringBuilder stbSQL = new StringBuilder();


            // A key counts only when it is present and not blank after trimming. GetParams uses
            // the same test to add @beginDate, so the two checks must change together or the
            // command will lack a parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                stbSQL.Append(" AND t_rm_daysum.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                stbSQL.Append(" AND t_rm_daysum.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends "%", so this is a prefix match: branch_no "01" matches "0101".
                stbSQL.Append(" AND t_rm_daysum.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                stbSQL.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                stbSQL.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }

            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Keeps rows whose branch number's first four characters appear among the branch
                // numbers with the requested trade_type.
                stbSQL.Append(@" AND LEFT(ISNULL(t_bd_branch_info.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            }

            //数据权限
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" skips every branch permission filter below.
            if (currentOperId != "1001")
            {
                //如果当前是总店，则将数据权限设定移除（既总店账户不受影响）
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // For a branch header, the allowed branches are those whose branch_header
                        // equals grantBranch, plus grantBranch itself when its trade_type is '1'.
                        // grantBranch is pasted into the SQL as text, so it must already be in SQL
                        // literal form.
                        if (IsBranchHeader(currentBranchNo))//帐套主管
                        {
                            stbSQL.Append(" AND left(t_rm_daysum.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            stbSQL.Append(" AND left(t_rm_daysum.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        // "1=2" makes the query return no rows when the operator has no granted
                        // branches.
                        stbSQL.Append(" AND 1=2");
                    }

                }
                else if (currentBranchNo == "0000" && isAreaLogin != false) //区域中心
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        stbSQL.Append(" AND left(t_rm_daysum.branch_no,4) IN(" + grantBranch + ")");
                        //剔除平台支撑总店的数据
                        stbSQL.Append(" AND left(t_rm_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        stbSQL.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        //剔除平台支撑总店的数据
                        stbSQL.Append(" AND left(t_rm_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        stbSQL.Append(" AND 1=2");
                    }
                }
            }

            DataRightType dataRightType;
            string grantData;
            // When price data authorization is on, an operator without a data grant sees nothing.
            // With a grant, the item filter depends on the grant type: brand or class.
            bool bPriceDataAuthorization = this.UsePriceDataAuthorization();
            bool bDataGrant = this.CheckDataGrant(currentOperId, out dataRightType, out grantData);
            if(bPriceDataAuthorization){
                if (bDataGrant)
                {
                    string order_by_classorbrand;
                    if (dataRightType == DataRightType.Brand)
                    {
                        // With system value "brand_one_level_6bit" set to "1", the full brand code
                        // must be in grantData. Otherwise (the default is "0") a one- or
                        // two-character brand prefix is enough.
                        order_by_classorbrand = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (order_by_classorbrand == "1")
                        {
                            stbSQL.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ",grantData);
                        }
                        else
                        {
                            stbSQL.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", grantData);
                        }
                    }
                    else if (dataRightType == DataRightType.Class)
                    {
                        // A class grant matches the first one or two characters of the item class
                        // code against the grantData list. The list is inserted as text into
                        // IN(...).
                        stbSQL.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", grantData);
                    }
                }
                else
                {
                    stbSQL.Append(" AND 1=2");
                }
            }
            // A WHERE clause is built only when some filter was appended. It also requires class
            // codes of at least four characters, so every left(...,4) prefix is complete. With no
            // filters, {0} is empty and the length check is not applied either. An example is
            // operator 1001 with no conditions and price authorization off.
            string resultSql = stbSQL.Length > 0 ? string.Format(" WHERE 1=1 AND LEN(t_bd_item_info.item_clsno) >= {1} {0}", stbSQL.ToString(),"4") : "";

            // "4" fills {1}, the class prefix length. It must match the "4" used for the length
            // check above.
            string retSql = string.Format(strSQL, resultSql, "4");

            return retSql;

        }
        #endregion

        #region 返回合计SQL SELECT INFO

        #endregion

        #region 返回分组列表
        /// <summary>
        /// Grouping columns for the base report. Both are output columns of the outer select.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            return new List<string>() { "branch_clsno", "branch_no" };
        }
        #endregion

        #region 返回排序列
        #endregion

        #region 返回 SQLParams列表
        /// <summary>
        /// Builds only the parameters whose clauses GetSqlString appended for the same conditions.
        /// time, when given, caps the end of the range.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> lstParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // If beginDate is present but does not parse to a value, a fixed early default is
                // used.
                var startDay = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    startDay = beginDate.Value;
                }
                lstParams.Add(new SqlParameter("@beginDate", startDay));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // If endDate does not parse to a value, a fixed far-future default is used.
                var earlyDay = new DateTime(9999, 01, 01, 0, 0, 0);
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                if (endDate != null)
                {
                    // An end date of today or later uses time as the bound when time is given.
                    // Otherwise the bound is the end of that day: a midnight end date becomes
                    // 23:59:59 the same day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0
                        && time != null)
                    {
                        earlyDay = time.Value;
                    }
                    else
                    {
                        DateTime dt = (DateTime)endDate;
                        earlyDay = dt.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                lstParams.Add(new SqlParameter("@endDate", earlyDay));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" turns the LIKE clauses into prefix matches. The same applies to
                // item_clsno and branch_clsno below.
                lstParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // The divOrganizationType value feeds @trade_type in the trade type subquery.
                lstParams.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }


            return lstParams;
        }
        #endregion

        #region 默认排序列表
        #endregion

        #region 查询报表数据
        #endregion
    }

}
