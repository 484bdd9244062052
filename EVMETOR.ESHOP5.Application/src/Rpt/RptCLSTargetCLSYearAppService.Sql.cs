/*
 * Builds the SQL for a yearly report of item-class sales and gross-profit targets against actual
 * results. GetSqlString puts filter fragments from the request and the operator's class data
 * rights into a fixed template, and GetSumSqlString names the amount columns to total. @code_id
 * and @year_month appear in the filters but get no values here, so they have to be bound where the
 * query runs.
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
    public partial class RptCLSTargetCLSYearAppService : BaseReportAppService<RptCLSTargetCLSYearDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions,string currentOperId,string currentBranchNo ,string currentBranchTradeType,  bool isAreaLogin,string currentAreaNo)
        {
            // Yearly targets are rows with plan_type 1 and time_type 1. Daily sales are summed per
            // class code and the first four characters of oper_date, and that four-character key
            // must equal year_month, so year_month is expected to hold just the year. Each target
            // collects sales from all class codes beginning with its code_id. A target of 0 gives
            // the text 0.00 rather than a division by zero.
            string sql = @"select t.year_month,t.code_id,c.item_clsname as code_name,t.sale_amt as target_sale_amt,t.profit_amt as target_profit_amt,t.plan_type,
		                            sum(isnull(b.sale_amt,0.00)) as sale_amt,--销售金额
		                            case when t.sale_amt=0 then '0.00' else CONVERT(varchar(50),sum(isnull(b.sale_amt,0.00))/t.sale_amt*100)+'%'  end as target_sale_per,--销售完成率
		                            sum(isnull(b.profit_amt,0.00))as profit_amt,--毛利金额
		                            case when t.profit_amt=0 then '0.00' else CONVERT(varchar(50),sum(isnull(b.profit_amt,0.00))/t.profit_amt*100)+'%'  end as target_profit_per--毛利完成率
                            from t_da_sale_target t
                            left join 
                            (Select left(d.oper_date,4)as oper_date,i.item_clsno, sum(so_amt + pos_amt-pos_ret_amt+pos_send_amt)as sale_amt,SUM(avg_profit_amt)as profit_amt 
                            from t_da_jxc_daysum d
                            inner join t_bd_item_info i on d.item_no=i.item_no
                            group by i.item_clsno,left(d.oper_date,4)
                            )b 
                            on b.item_clsno like t.code_id+'%' and t.year_month=b.oper_date
                            inner join t_bd_item_cls c on t.code_id=c.item_clsno
                            where t.plan_type='1'
                            and t.time_type='1' {0}
                            group by t.year_month,t.code_id,t.plan_type,t.sale_amt,c.item_clsname,t.profit_amt";

            StringBuilder sbSqlWhere = new StringBuilder();

            // Each optional filter is added only when its condition is present and not blank after
            // trimming. year_month is compared with LIKE, so a value holding % widens the match.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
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
            bool usePriceData = CheckDataGrant(currentOperId, out dataRightType, out dataRightTypeVals);

            if (isUsePriceData)
            {
                if (usePriceData)
                {
                    // Only class-type grants narrow the rows: the first one or two characters of
                    // code_id must be in dataRightTypeVals, a list pasted into IN(...) verbatim.
                    // Brand grants, no grant, or authorization turned off leave the rows
                    // unrestricted.
                    if (dataRightType == DataRightType.BrandRight)
                    {
                    }
                    else if (dataRightType == DataRightType.ClsRight)
                    {
                        sbSqlWhere.AppendFormat(" AND (left(t.code_id,2) IN({0}) OR left(t.code_id,1) IN({0})) ", dataRightTypeVals);
                    }
                }

            }

            string where_str = sbSqlWhere.ToString();
            string sqlString = string.Format(sql, where_str);
            return sqlString;
        }

        protected override string GetSumSqlString()
        {
            // Totals cover the target and actual amounts; the completion rates are text and are
            // left out.
            return "sum(target_sale_amt) as target_sale_amt,sum(sale_amt) as sale_amt" +
                ",sum(target_profit_amt) as target_profit_amt,sum(profit_amt) as profit_amt ";
        }

    }

}
