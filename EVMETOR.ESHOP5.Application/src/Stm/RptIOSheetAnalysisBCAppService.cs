/*
 * Supplies the summary columns, default sort and SqlParameter list for an in/out sheet analysis
 * report, overriding the base report service only in part. Each parameter is added only when its
 * condition is present and non-blank, so the list varies in length from call to call. Text fields
 * become trimmed prefix patterns, season_id is matched exactly, and the two business dates are
 * turned into a DateTime range.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.PublicComponent;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 商品分析表
    /// </summary>
    public class RptIOSheetAnalysisBCAppService : BaseReportAppService<RptIOSheetAnalysisBCDTO>
    {



        /// <summary>
        /// Sums the quantity and amount columns of both directions, aliased to the DTO property
        /// names. SQL SUM skips null values without needing isnull.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return " SUM(stock_out_num) AS stock_out_num,SUM(stock_out_amt) AS stock_out_amt,SUM(stock_in_num) AS stock_in_num,SUM(stock_in_amt) AS stock_in_amt,SUM(out_all_sale_amt) AS out_all_sale_amt,SUM(in_all_sale_amt) AS in_all_sale_amt";
        }



        /// <summary>
        /// 用于暂时存储需要排序的临时表的默认order by 条件子句（不是sql字符串）
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Has no direction of its own.
            return "item_no";
        }


        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {

            List<SqlParameter> list = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))//业务开始日期
            {

                // If the condition parses to a date, that date is used as is, starting at
                // midnight. Otherwise the start falls back to 1900-01-01.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                var bDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    bDate = beginDate.Value;
                }
                list.Add(new SqlParameter("@beginDate", bDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))//业务结束日期
            {

                // With no parsed end date the range stays open-ended at 9999-01-01.
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                var eDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later, with a time supplied, ends the range at that
                    // supplied moment. Otherwise the range runs to 23:59:59 of the end date. For
                    // example, an end date of yesterday ends at yesterday 23:59:59. Today with
                    // time 14:30 ends at 14:30. Today with no time ends at 23:59:59 today.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        eDate = time.Value;//如果大于等于当前日期使用传入时间，否则使用加结束日期
                    }
                    else
                    {
                        var end = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        eDate = end;
                    }
                }

                list.Add(new SqlParameter("@endDate", eDate));
            }


            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))//上级店铺代码
            {
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%"));
            }

            // d_branch_no filters the target branch and uses the same prefix form as branch_no.
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))//目标店铺
            {
                list.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim()+"%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))//款号代码
            {
                list.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim()+"%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))//分类
            {
                list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()+"%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))//品牌代码
            {
                list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()+"%"));
            }
          

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))//条码
            {
                list.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim()+"%"));
            }

            //年份
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim()+"%"));
            }

            //季节
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Unlike the other text fields, the season code gets no "%" and is passed exactly
                // as trimmed.
                list.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            return list;
        }



        /// <summary>
        /// Returns the system value for the variable id "item_batch", with "0" as the default.
        /// </summary>
        public string getsetting()
        {
            return _sysSetSrv.GetSystemValByVarId("item_batch", "0");
        }
    }
}
