/*
 * Builds the SQL and parameters for a phone chart that compares item-category sales or
 * gross-profit targets with achieved amounts for a year or a month. GetSqlString picks one of four
 * templates from target_type and target_category. It fills {0} with an optional category prefix
 * filter and the period filter. GetParams supplies the matching @itemcls_id and @year_month
 * values. No operator or branch restriction is added, so sales from every branch count toward a
 * category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 商品类别目标分析图表查询服务类
    /// </summary>
    public class ChartItemClsTargetAnalysisAppService : BasePhoneReportAppService<ChartItemClsTargetAnalysisDTO>
    {
        /// <summary>
        /// Targets here are plan_type '1' rows whose code_id is an item category. Daily summary
        /// rows reach a category through t_bd_item_info and are grouped by each item's item_clsno.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sqlString = "";
            StringBuilder sbSql = new StringBuilder();
            sqlString = "";
            if (conditions.ContainsKey("target_type") && !string.IsNullOrEmpty(conditions["target_type"].ToObject<string>().Trim()))
            {
                // target_category is read without a key check and must be present whenever
                // target_type is filled; "2" picks the gross-profit templates.
                string queryType = conditions["target_category"].ToObject<string>().Trim();
                string targetType = conditions["target_type"].ToObject<string>().Trim();
                // Year templates cut oper_date to its four-character year with style 120 and keep
                // time_type '1' targets; the month templates below keep seven characters (yyyy-mm)
                // and time_type '0'. In every template a zero target gives target_per '0.00',
                // converted to decimal by the CASE.
                if (targetType == "target_year")
                {
                    //查询年目标
                    sqlString = @"select t.year_month,t.code_id,c.item_clsname as code_name,t.sale_amt as target_amt,t.plan_type,sum(isnull(b.sale_amt,0.00)) as sale_amt,
                                    case when t.sale_amt=0 then '0.00' else CONVERT(decimal(16,4),sum(isnull(b.sale_amt,0.00))/isnull(t.sale_amt,1))  end as target_per
                                     from t_da_sale_target t
                                    left join 
                                    (select f.item_clsno,CONVERT(VARCHAR(4),e.oper_date,120)as oper_date,
                                    sum(so_amt + pos_amt-pos_ret_amt+pos_send_amt)as sale_amt
                                     from t_da_jxc_daysum e
                                    inner join t_bd_item_info f on e.item_no=f.item_no
                                    group by f.item_clsno,CONVERT(VARCHAR(4),e.oper_date,120)
                                    )b 
                                    on b.item_clsno like t.code_id+'%' and t.year_month=b.oper_date
                                    inner join t_bd_item_cls c on t.code_id=c.item_clsno
                                    where t.plan_type='1'
                                    and t.time_type='1' {0}
                                    group by t.year_month,t.code_id,t.plan_type,t.sale_amt,c.item_clsname";
                    // The profit variant sums avg_profit_amt under the sale_amt alias and divides
                    // by t.profit_amt. Example: target on category 01 with profit target 800, and
                    // 200 achieved across 0101 and 0102 (both matched by LIKE '01%'), gives
                    // target_per 0.2500.
                    if (queryType == "2")
                    {
                        //查询年毛利目标
                        sqlString = @"select t.year_month,t.code_id,c.item_clsname as code_name,t.profit_amt as target_amt,t.plan_type,sum(isnull(b.sale_amt,0.00)) as sale_amt,
                                    case when t.profit_amt=0 then '0.00' else CONVERT(decimal(16,4),sum(isnull(b.sale_amt,0.00))/isnull(t.profit_amt,1))  end as target_per
                                     from t_da_sale_target t
                                    left join 
                                    (select f.item_clsno,CONVERT(VARCHAR(4),e.oper_date,120)as oper_date,
                                    SUM(avg_profit_amt)as sale_amt
                                    from t_da_jxc_daysum e
                                    inner join t_bd_item_info f on e.item_no=f.item_no
                                    group by f.item_clsno,CONVERT(VARCHAR(4),e.oper_date,120)
                                    )b 
                                    on b.item_clsno like t.code_id+'%' and t.year_month=b.oper_date
                                    inner join t_bd_item_cls c on t.code_id=c.item_clsno
                                    where t.plan_type='1'
                                    and t.time_type='1' {0}
                                    group by t.year_month,t.code_id,t.plan_type,t.profit_amt,c.item_clsname";
                    }
                }
                else
                {
                    //查询月目标
                    sqlString = @"select t.year_month,t.code_id,c.item_clsname as code_name,t.sale_amt as target_amt,t.plan_type,sum(isnull(b.sale_amt,0.00)) as sale_amt,
                                    case when t.sale_amt=0 then '0.00' else CONVERT(decimal(16,4),sum(isnull(b.sale_amt,0.00))/isnull(t.sale_amt,1))  end as target_per
                                     from t_da_sale_target t
                                    left join 
                                    (select f.item_clsno,CONVERT(VARCHAR(7),e.oper_date,120)as oper_date,
                                    sum(so_amt + pos_amt-pos_ret_amt+pos_send_amt)as sale_amt
                                     from t_da_jxc_daysum e
                                    inner join t_bd_item_info f on e.item_no=f.item_no
                                    group by f.item_clsno,CONVERT(VARCHAR(7),e.oper_date,120)
                                    )b 
                                    on b.item_clsno like t.code_id+'%' and t.year_month=b.oper_date
                                    inner join t_bd_item_cls c on t.code_id=c.item_clsno
                                    where t.plan_type='1'
                                    and t.time_type='0' {0}
                                    group by t.year_month,t.code_id,t.plan_type,t.sale_amt,c.item_clsname";
                    // Same shape as the year profit template, with the seven-character period key.
                    if (queryType == "2")
                    {
                        //查询月毛利目标
                        sqlString = @"select t.year_month,t.code_id,c.item_clsname as code_name,t.profit_amt as target_amt,t.plan_type,sum(isnull(b.sale_amt,0.00)) as sale_amt,
                                    case when t.profit_amt=0 then '0.00' else CONVERT(decimal(16,4),sum(isnull(b.sale_amt,0.00))/isnull(t.profit_amt,1))  end as target_per
                                     from t_da_sale_target t
                                    left join 
                                    (select f.item_clsno,CONVERT(VARCHAR(7),e.oper_date,120)as oper_date,
                                    SUM(avg_profit_amt)as sale_amt
                                    from t_da_jxc_daysum e
                                    inner join t_bd_item_info f on e.item_no=f.item_no
                                    group by f.item_clsno,CONVERT(VARCHAR(7),e.oper_date,120)
                                    )b 
                                    on b.item_clsno like t.code_id+'%' and t.year_month=b.oper_date
                                    inner join t_bd_item_cls c on t.code_id=c.item_clsno
                                    where t.plan_type='1'
                                    and t.time_type='0' {0}
                                    group by t.year_month,t.code_id,t.plan_type,t.profit_amt,c.item_clsname";
                    }
                }
            }
            // Prefix filter on the target category; GetParams appends %, so a parent code also
            // returns its subcategory targets.
            if (conditions.ContainsKey("itemcls_id") && !string.IsNullOrEmpty(conditions["itemcls_id"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND t.code_id like @itemcls_id ");
            }
            // Always appended because GetParams either adds @year_month or throws.
            sbSql.Append(" AND t.year_month=@year_month ");
            // With no target_type the template stays empty and the result is an empty string.
            string returnValue = string.Format(sqlString, sbSql);
            return returnValue;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> paraList = new List<SqlParameter>();
            if (conditions.ContainsKey("target_type") && !string.IsNullOrEmpty(conditions["target_type"].ToObject<string>().Trim()))
            {
                string targetType = conditions["target_type"].ToObject<string>().Trim();
                if (targetType == "target_year")
                {
                    paraList.Add(new SqlParameter("@year_month", conditions["year"].ToObject<string>().Trim()) { SqlDbType = SqlDbType.VarChar, Size = 8 });
                }
                else
                {
                    paraList.Add(new SqlParameter("@year_month", conditions["month"].ToObject<string>().Trim()) { SqlDbType = SqlDbType.VarChar, Size = 8 });
                }
            }
            else
            {
                throw new Exception("请选择要查询的目标类型！");
            }
            if (conditions.ContainsKey("itemcls_id") && !string.IsNullOrEmpty(conditions["itemcls_id"].ToObject<string>().Trim()))
            {
                // Prefix value with a trailing %, sent as varchar of size 8.
                paraList.Add(new SqlParameter("@itemcls_id", conditions["itemcls_id"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 8 });
            }
            return paraList;
        }

        /// <summary>
        /// No default sort column is supplied.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// 商品类别目标分析图表查询服务类DTO
    /// </summary>
    public class ChartItemClsTargetAnalysisDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// Names match the SELECT aliases; sale_amt carries achieved profit when target_category is
        /// "2".
        /// </summary>
        public decimal? sale_amt { get; set; }
        public decimal? target_amt { get; set; }
        public string code_name { get; set; }
        public decimal? target_per { get; set; }
    }

}
