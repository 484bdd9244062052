/*
 * Builds the SQL and parameters for a brand target-versus-actual report. GetSqlString picks one of
 * four query templates: target_type selects a yearly or monthly period, and target_category
 * selects sales or profit. It then fills the {0} slot with extra AND filters, and GetParams
 * supplies the values for the @names those filters use. The two overrides must stay in step, so
 * every @name inserted into the SQL needs a parameter from GetParams. Each result row compares a
 * brand's target for a period with amounts summed from t_da_jxc_daysum and maps to
 * ChartBandTargetAnalysisDTO.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Data;
using Newtonsoft.Json.Linq;


namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 品牌销售分析服务
    /// </summary>
    public class ChartBandTargetAnalysisAppService : BasePhoneReportAppService<ChartBandTargetAnalysisDTO>
    {
        /// <summary>
        /// 拼接sql语句（因为条件过多独立拼接）
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Stays empty when target_type is missing or blank, so the method then returns an
            // empty string; GetParams throws in that same case.
            var sql = "";
            StringBuilder strSql = new StringBuilder();

            sql = "";
            string targetType;
            string yearOrMonth;
            #region 目标类型
            // Only target_type is checked here, but target_category is read too. If that key is
            // missing, the dictionary indexer throws KeyNotFoundException.
            if (conditions.ContainsKey("target_type") && !string.IsNullOrEmpty(conditions["target_type"].ToObject<string>().Trim()))
            {
                targetType = conditions["target_category"].ToObject<string>().Trim();
                yearOrMonth = conditions["target_type"].ToObject<string>().Trim();
                // Yearly targets use time_type '1'. They group daily rows by CONVERT(VARCHAR(4),
                // oper_date, 120), which keeps only the year from the style-120 yyyy-mm-dd text so
                // it can match t.year_month.
                if (yearOrMonth == "target_year")
                {
                    // Sales actuals are so_amt + pos_amt - pos_ret_amt + pos_send_amt. target_per
                    // is actual divided by target, '0.00' when the target is zero and divided by 1
                    // when it is null. For example, a 200000 target with 50000 sold gives 0.2500.
                    // The LIKE join sums every brand whose code starts with code_id, so code_id
                    // '01' also collects brand '0102'. Targets without a row in t_bd_item_brand
                    // are dropped by the inner join.
                    sql = @"select t.year_month,t.code_id,c.item_brandname as code_name,t.sale_amt as target_amt,t.plan_type,sum(isnull(b.sale_amt,0.00)) as sale_amt,
                                    case when t.sale_amt=0 then '0.00' else CONVERT(decimal(16,4),sum(isnull(b.sale_amt,0.00))/isnull(t.sale_amt,1))  end as target_per
                                     from t_da_sale_target t
                                    left join 
                                    (select f.item_brand,CONVERT(VARCHAR(4),e.oper_date,120)as oper_date,
                                     sum(so_amt + pos_amt-pos_ret_amt+pos_send_amt)as sale_amt
                                     from t_da_jxc_daysum e
                                    inner join t_bd_item_info f on e.item_no=f.item_no
                                    group by f.item_brand,CONVERT(VARCHAR(4),e.oper_date,120)
                                    )b 
                                    on b.item_brand like t.code_id+'%' and t.year_month=b.oper_date
                                    inner join t_bd_item_brand c on t.code_id=c.item_brand
                                    where t.plan_type='2'
                                    and t.time_type='1' {0}
                                    group by t.year_month,t.code_id,t.plan_type,t.sale_amt,c.item_brandname";
                    // Category "2" switches to profit. The target becomes profit_amt and the
                    // actual is the sum of avg_profit_amt, still aliased sale_amt so it fills the
                    // same DTO property.
                    if (targetType == "2")
                    {
                        sql = @"select t.year_month,t.code_id,c.item_brandname as code_name,t.profit_amt as target_amt,t.plan_type,sum(isnull(b.sale_amt,0.00)) as sale_amt,
                                    case when t.profit_amt=0 then '0.00' else CONVERT(decimal(16,4),sum(isnull(b.sale_amt,0.00))/isnull(t.profit_amt,1))  end as target_per
                                     from t_da_sale_target t
                                    left join 
                                    (select f.item_brand,CONVERT(VARCHAR(4),e.oper_date,120)as oper_date,
                                    SUM(avg_profit_amt) as sale_amt
                                    from t_da_jxc_daysum e
                                    inner join t_bd_item_info f on e.item_no=f.item_no
                                    group by f.item_brand,CONVERT(VARCHAR(4),e.oper_date,120)
                                    )b 
                                    on b.item_brand like t.code_id+'%' and t.year_month=b.oper_date
                                    inner join t_bd_item_brand c on t.code_id=c.item_brand
                                    where t.plan_type='2'
                                    and t.time_type='1' {0}
                                    group by t.year_month,t.code_id,t.plan_type,t.profit_amt,c.item_brandname";
                    }

                }
                else
                {
                    // Any target_type other than target_year is treated as monthly: time_type '0',
                    // with VARCHAR(7) keeping yyyy-mm from the date text.
                    sql = @"select t.year_month,t.code_id,c.item_brandname as code_name,t.sale_amt as target_amt,t.plan_type,sum(isnull(b.sale_amt,0.00)) as sale_amt,
                                    case when t.sale_amt=0 then '0.00' else CONVERT(decimal(16,4),sum(isnull(b.sale_amt,0.00))/isnull(t.sale_amt,1))  end as target_per
                                     from t_da_sale_target t
                                    left join 
                                    (select f.item_brand,CONVERT(VARCHAR(7),e.oper_date,120)as oper_date,
                                    sum(so_amt + pos_amt-pos_ret_amt+pos_send_amt)as sale_amt
                                     from t_da_jxc_daysum e
                                    inner join t_bd_item_info f on e.item_no=f.item_no
                                    group by f.item_brand,CONVERT(VARCHAR(7),e.oper_date,120)
                                    )b 
                                    on b.item_brand like t.code_id+'%' and t.year_month=b.oper_date
                                    inner join t_bd_item_brand c on t.code_id=c.item_brand
                                    where t.plan_type='2'
                                    and t.time_type='0' {0}
                                    group by t.year_month,t.code_id,t.plan_type,t.sale_amt,c.item_brandname";
                    if (targetType == "2")
                    {
                        sql = @"select t.year_month,t.code_id,c.item_brandname as code_name,t.profit_amt as target_amt,t.plan_type,sum(isnull(b.sale_amt,0.00)) as sale_amt,
                                    case when t.profit_amt=0 then '0.00' else CONVERT(decimal(16,4),sum(isnull(b.sale_amt,0.00))/isnull(t.profit_amt,1))  end as target_per
                                     from t_da_sale_target t
                                    left join 
                                    (select f.item_brand,CONVERT(VARCHAR(7),e.oper_date,120)as oper_date,
                                    sum( avg_profit_amt ) as sale_amt
                                    from t_da_jxc_daysum e
                                    inner join t_bd_item_info f on e.item_no=f.item_no
                                    group by f.item_brand,CONVERT(VARCHAR(7),e.oper_date,120)
                                    )b 
                                    on b.item_brand like t.code_id+'%' and t.year_month=b.oper_date
                                    inner join t_bd_item_brand c on t.code_id=c.item_brand
                                    where t.plan_type='2'
                                    and t.time_type='0' {0}
                                    group by t.year_month,t.code_id,t.plan_type,t.profit_amt,c.item_brandname";
                    }
                }




            }
            #endregion

            #region 查询条件
            #region 品牌
            // This clause must match the @band_id parameter that GetParams adds under the same
            // condition.
            if (conditions.ContainsKey("band_id") && !string.IsNullOrEmpty(conditions["band_id"].ToObject<string>().Trim()))
            {
                strSql.Append(" AND t.code_id like @band_id ");
            }
            #endregion

            #endregion

            // The period filter is always added; GetParams always supplies @year_month or throws.
            strSql.Append(" AND t.year_month=@year_month ");
            // strSql fills the {0} placeholder that sits just before GROUP BY in each template.
            // When no template was chosen, the result stays empty.
            var sqlResult = string.Format(sql, strSql);
            return sqlResult;
        }

        /// <summary>
        /// 组装SqlParameters
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            #region 时间类型
            if (conditions.ContainsKey("target_type") && !string.IsNullOrEmpty(conditions["target_type"].ToObject<string>().Trim()))
            {
                string timeType = conditions["target_type"].ToObject<string>().Trim();
                if (timeType == "target_year")
                {
                    // The value must use the same text form as t.year_month: four characters for a
                    // year and yyyy-mm for a month. The year or month key must be present,
                    // otherwise the indexer throws.
                    list.Add(new SqlParameter("@year_month", conditions["year"].ToObject<string>().Trim()) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });

                }
                else
                {
                    list.Add(new SqlParameter("@year_month", conditions["month"].ToObject<string>().Trim()) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
                }
            }
            else
            {
                // Without a target type neither a template nor a period parameter can be chosen,
                // so the request fails here.
                throw new Exception("请选择要查询的目标类型！");
            }

            #endregion

            #region 查询条件
            #region 营业员
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // A trailing % turns the value into a prefix pattern for LIKE.
                list.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + '%') { SqlDbType = System.Data.SqlDbType.VarChar, Size = 6 });
            }
            #endregion

            #region 品牌
            if (conditions.ContainsKey("band_id") && !string.IsNullOrEmpty(conditions["band_id"].ToObject<string>().Trim()))
            {
                // Brand codes match by prefix: "01" becomes "01%", which also matches "0102".
                list.Add(new SqlParameter("@band_id", conditions["band_id"].ToObject<string>().Trim() + '%') { SqlDbType = System.Data.SqlDbType.VarChar });
            }
            #endregion
            #endregion
            return list;
        }

        /// <summary>
        /// 返回默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // No default sort column is given, and the SQL templates have no ORDER BY either.
            return String.Empty;
        }

    }

    /// <summary>
    /// Property names match the SQL column aliases so rows map by name. sale_amt holds either sales
    /// or profit, depending on target_category.
    /// </summary>
    public class ChartBandTargetAnalysisDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 目标金额
        /// </summary>
        public decimal? target_amt { get; set; }

        /// <summary>
        /// 品牌名
        /// </summary>
        public string code_name { get; set; }

        /// <summary>
        /// 目标完成率
        /// </summary>
        public decimal? target_per { get; set; }
    }

}
