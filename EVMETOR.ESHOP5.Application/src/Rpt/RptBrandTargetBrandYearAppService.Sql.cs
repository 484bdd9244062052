/*
 * Builds the SQL for a yearly brand report that compares each brand's sales and gross-profit
 * targets with actual figures. GetSqlString fills a fixed query template with filter fragments
 * chosen from the request conditions and the operator's data rights. RowSql hands that same text
 * to other classes in the assembly, and GetSumSqlString gives the list of columns to total. The
 * returned SQL names @code_id and @year_month but binds no values for them, so whatever runs it
 * must supply matching parameters when those conditions are set.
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
    public partial class RptBrandTargetBrandYearAppService : BaseReportAppService<RptBrandTargetBrandYearDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions,string currentOperId,string currentBranchNo ,string currentBranchTradeType,  bool isAreaLogin,string currentAreaNo)
        {
            // Targets come from t_da_sale_target rows with plan_type 2 and time_type 1. Actual
            // sales and profit are pre-summed per brand and per first four characters of
            // oper_date. They are joined when the brand code starts with the target's code_id and
            // those four characters equal year_month. The left join keeps targets with no sales,
            // showing them as zero. A completion rate is actual over target times 100, turned to
            // text with a % sign: 150 against 200 gives text starting with 75. A zero target
            // yields the text 0.00 instead of dividing. {0} receives the extra filters.
            string sql = @"select t.year_month,t.code_id,c.item_brandname as code_name,t.sale_amt as target_sale_amt,t.profit_amt as target_profit_amt,t.plan_type,
		                            sum(isnull(b.sale_amt,0.00)) as sale_amt,--销售金额
		                            case when t.sale_amt=0 then '0.00' else CONVERT(varchar(50),sum(isnull(b.sale_amt,0.00))/t.sale_amt*100)+'%'  end as target_sale_per,--销售完成率
		                            sum(isnull(b.profit_amt,0.00))as profit_amt,--毛利金额
		                            case when t.profit_amt=0 then '0.00' else CONVERT(varchar(50),sum(isnull(b.profit_amt,0.00))/t.profit_amt*100)+'%'  end as target_profit_per--毛利完成率
                            from t_da_sale_target t
                            left join 
                            (Select left(d.oper_date,4)as oper_date,i.item_brand, sum(so_amt + pos_amt-pos_ret_amt+pos_send_amt)as sale_amt,SUM(avg_profit_amt)as profit_amt 
                            from t_da_jxc_daysum d
                            inner join t_bd_item_info i on d.item_no=i.item_no
                            group by i.item_brand,left(d.oper_date,4)
                            )b 
                            on b.item_brand like t.code_id+'%' and t.year_month=b.oper_date
                            inner join t_bd_item_brand c on t.code_id=c.item_brand
                            where t.plan_type='2'
                            and t.time_type='1' {0}
                            group by t.year_month,t.code_id,t.plan_type,t.sale_amt,c.item_brandname,t.profit_amt";

            StringBuilder sbSqlWhere = new StringBuilder();

            // Filters are appended only for non-blank conditions. Each fragment begins with and,
            // so it can follow the fixed where clause at the {0} slot.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbSqlWhere.Append(" and t.code_id like @code_id ");
            }
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                sbSqlWhere.Append(" and t.year_month like @year_month ");
            }

            //数据权限
            DataRightType dataRightType;
            string dataRightTypeVals;
            bool isUsePriceData = UsePriceDataAuthorization();
            // Brand restrictions apply only when the system uses price-data authorization,
            // CheckDataGrant reports a grant for this operator, and the grant is brand-type. Any
            // other combination adds no condition, so the operator sees all brands.
            bool usePriceData = CheckDataGrant(currentOperId, out dataRightType, out dataRightTypeVals);

            if (isUsePriceData)
            {
                if (usePriceData)
                {
                    if (dataRightType == DataRightType.BrandRight)
                    {
                        var brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");//是否开启6位商品品牌
                        
                        // dataRightTypeVals is pasted into IN(...) as it stands, so it must
                        // already be a SQL value list. With the six-digit brand setting at 1,
                        // codes must match exactly. Otherwise a target code passes when its first
                        // one or two characters are in the list.
                        if (brand_one_level_6bit == "1")
                        {
                            sbSqlWhere.AppendFormat(" AND (t.code_id IN({0})) ", dataRightTypeVals);
                        }
                        else
                        {
                            sbSqlWhere.AppendFormat(" AND (left(t.code_id,2) IN({0}) OR  left(t.code_id,1) IN({0})) ", dataRightTypeVals);
                        }
                    }
                }

            }

            string where_str = sbSqlWhere.ToString();
            string sqlString = string.Format(sql, where_str);
            return sqlString;
        }

        /// <summary>
        /// 本报表的行查询，月度品牌目标报表（RptBrandTargetBrandMonth）按月取同一查询
        /// </summary>
        internal string RowSql(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Passes every argument through unchanged, so the text equals what GetSqlString
            // returns for this yearly report, including the same data-right filter.
            return GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
        }

        protected override string GetSumSqlString()
        {
            // Only the four amount columns are totalled; the completion rates are text with a %
            // sign and cannot be summed.
            return "sum(target_sale_amt) as target_sale_amt,sum(sale_amt) as sale_amt" +
                ",sum(target_profit_amt) as target_profit_amt,sum(profit_amt) as profit_amt ";
        }

    }

}
