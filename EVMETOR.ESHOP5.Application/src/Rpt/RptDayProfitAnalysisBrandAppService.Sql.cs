/*
 * Builds the SQL and its parameters for a daily profit analysis by brand, with one row per branch,
 * day, brand, branch class and supply mode. GetSqlString fills a fixed template with a where
 * clause made of a date range, optional filters, the operator's branch scope and the operator's
 * data rights. GetParams produces the matching SqlParameter list from the same conditions. The two
 * must stay in step: every @name a filter adds is supplied by GetParams under the same non-blank
 * test. GetSumSqlString gives the totals for the quantity and amount columns.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptDayProfitAnalysisBrandAppService : BaseReportAppService<RptDayProfitAnalysisBrandDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions,string currentOperId,string currentBranchNo ,string currentBranchTradeType,  bool isAreaLogin,string currentAreaNo)
        {
            // Sub-queries label each row with the first four characters of branch_no and that
            // branch's name, while grouping still uses the full branch_no. A missing supply flag
            // counts as A. For A items, cost and profit are the stored average figures. For any
            // other flag they are derived from net sales amount and the item's sup_rate: 1000 sold
            // at rate 0.2 gives cost 800 and profit 200. avg_percent is profit over net sales, or
            // 0 when net sales sum to 0. Quantity includes delivery quantity; amount does not.
            string sql = @"select left(d.branch_no,4) as branch_no,branch_name = 
                    (select top 1 branch_name from t_bd_branch_info where branch_no = left(d.branch_no,4)),d.oper_date,
                            i.branch_clsno,max(b.item_brand) as item_brand,
                             dbo.fn_get_brand_name(max(b.item_brand)) as item_brandname,
                            ( select top 1 branch_clsname from t_bd_branch_area where i.branch_clsno = t_bd_branch_area.branch_clsno) as branch_clsname, 
                    (case isnull(d.item_sup_flag,'A') when 'A' then '购销' when 'C' then '联营' else '扣率代销' end) as item_sup_flag, 
                    sum(isnull(d.so_qty,0)+isnull(d.pos_qty,0)+isnull(d.pos_send_qty,0)-isnull(d.pos_ret_qty,0)) as sale_qty,
                    sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) as sale_amt,
                 --   sum(d.avg_cost_amt) as avg_cost_amt,sum(d.avg_profit_amt) as avg_profit_amt,
                 --   (case sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) when 0 then 0 else sum(d.avg_profit_amt)/sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) end) as avg_percent
                
           sum((case isnull(d.item_sup_flag,'A') 
                    when 'A' then d.avg_cost_amt
                    else (isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0))*(1-isnull(b.sup_rate,0)) end )) as avg_cost_amt,---销售成本 
                    
                    sum((case isnull(d.item_sup_flag,'A') when 'A' then d.avg_profit_amt 
                    else ( isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0))*isnull(b.sup_rate,0)  end ))  as avg_profit_amt,  ---毛利 

                    (case sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) when 0 then 0 else  
                    sum((case isnull(d.item_sup_flag,'A') when 'A' then d.avg_profit_amt 
                    else ( isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0))*isnull(b.sup_rate,0)  end ))/sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) end) as avg_percent

from t_da_jxc_daysum d left join t_bd_branch_info i on d.branch_no=i.branch_no
                    left join t_bd_item_info b on  b.item_no=d.item_no {0} 
                     GROUP BY d.branch_no,
                                  i.branch_name,d.oper_date,
                                  b.item_brand,   
                                  i.branch_clsno,
                                  isnull(d.item_sup_flag,'A')";
            StringBuilder sbSqlWhere = new StringBuilder();
            // The builder opens with the where keyword because {0} sits right after the item join
            // and ahead of GROUP BY; every later fragment must start with AND.
            sbSqlWhere.Append(" where d.oper_date between @beginDate and @endDate ");
            // Drops rows whose sales, delivery, POS and return quantities are all zero.
            sbSqlWhere.Append(" AND (d.so_qty<>0 or  d.pos_qty<>0 or d.pos_send_qty<>0 or d.pos_ret_qty<>0)");

            // branch_no and item_brand are prefix matches because GetParams appends %. sale_way
            // compares the raw supply flag, so it takes codes such as A or C rather than the
            // labels shown.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbSqlWhere.Append("AND d.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbSqlWhere.Append(" AND b.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                sbSqlWhere.Append(" AND d.item_sup_flag = @sale_way");
            }
            
            // The granted branch text is pasted into the SQL below rather than bound as a
            // parameter, so it must already form valid SQL values.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator 1001 skips branch scoping entirely. For everyone else, an empty grant turns
            // into AND 1=2, which returns no rows.
            if (currentOperId != "1001")
            {
                if (currentBranchNo !=  "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // A branch header sees branches whose branch_header equals the grant, plus
                        // the granted branch itself when its trade_type is 1. Any other branch
                        // sees only rows whose branch_no equals the grant.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sbSqlWhere.Append(" AND left(d.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            sbSqlWhere.AppendFormat(" AND d.branch_no={0}", grantBranch);
                        }
                    }
                    else
                    {
                        sbSqlWhere.Append(" AND 1=2");
                    }
                }
                else if(currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // Area login at head office: rows must be in the granted list, and branches
                    // with trade_type 1 are excluded by their four-character code.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        sbSqlWhere.AppendFormat(" AND d.branch_no IN({0})", grantBranch);
                        sbSqlWhere.Append(" AND left(d.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbSqlWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // Head office without area login: the grant is only checked for being
                    // non-empty. Rows of branches whose header is not 0000, or whose trade_type is
                    // 1, are then removed.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        sbSqlWhere.Append(" AND left(d.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbSqlWhere.Append(" AND 1=2");
                    }

                }

            }

            //数据权限
            DataRightType dataRightType;
            string dataRightTypeVals;
            bool isUsePriceData = UsePriceDataAuthorization();
            // When price-data authorization is on but no grant is found, the report is emptied
            // with AND 1=2. When authorization is off, no data restriction is added.
            bool usePriceData = CheckDataGrant(currentOperId, out dataRightType, out dataRightTypeVals);

            if (isUsePriceData)
            {
                if (usePriceData)
                {
                    if (dataRightType == DataRightType.BrandRight)
                    {
                        var brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");//是否开启6位商品品牌
                        
                        // Brand grants match the whole brand code when the six-digit brand setting
                        // is 1, and otherwise its first one or two characters. Class grants do the
                        // same prefix test on the item's class code.
                        if (brand_one_level_6bit == "1")
                        {
                            sbSqlWhere.AppendFormat(" AND (b.item_brand IN({0})) ", dataRightTypeVals);
                        }
                        else
                        {
                            sbSqlWhere.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left( b.item_brand,1) IN({0})) ", dataRightTypeVals);
                        }
                    }
                    else if (dataRightType == DataRightType.ClsRight)
                    {
                        sbSqlWhere.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataRightTypeVals);
                    }
                }
                else
                {
                    sbSqlWhere.Append(" AND 1=2");
                }

            }

            string where_str = sbSqlWhere.ToString();
            string sqlString = string.Format(sql, where_str);
            return sqlString;
        }

        protected override string GetSumSqlString()
        {
            // Totals the quantity, sales, cost and profit columns; avg_percent is a ratio and is
            // not summed.
            return "SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();
            #region 时间
            //开始时间不为空
            DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
            // Without dates, the range defaults to these extreme values and covers all rows.
            DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (beginDate != null)
                    beginTime = Convert.ToDateTime(beginDate);
            }
            sqlParameterList.Add(new SqlParameter("@beginDate", beginTime));
            //结束时间不为空
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                if (endDate != null)
                {
                    // An end date of today or later is replaced by the passed-in time when one is
                    // given, which caps the range at that moment. Otherwise the end date is
                    // stretched to 23:59:59 of that day so the whole day is included.
                    if (DateTime.Compare(Convert.ToDateTime(endDate), DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endTime = Convert.ToDateTime(time);
                    }
                    else
                    {
                        endTime = Convert.ToDateTime(endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            sqlParameterList.Add(new SqlParameter("@endDate", endTime));
            #endregion

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing % turns these into prefix matches: branch 0001 also picks up 000101
                // and any other code starting with 0001.
                sqlParameterList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlParameterList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                // sale_way is bound without a wildcard, matching the = comparison in the SQL.
                sqlParameterList.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }
            return sqlParameterList;
        }
    }

}
