/*
 * Backs the per-sheet breakage report whose rows are RptBreakageQueryTopDTO. It names the summed
 * columns and default sort for the report base class and turns request conditions into SQL
 * parameters. The DTO defined alongside carries item identity, branch, sheet, person, reason, unit
 * price, dates, quantity, amount and six additional codes. Both of its dates serialize as
 * year-month-day. Compared with the summary services, GetParams also accepts reason_no and
 * sheet_no prefix filters.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
namespace EVMETOR.ESHOP5.Application.Stm
{
    #region Implementation of MVC
    /// <summary>
    /// 供应商报损单报表
    /// </summary>
    public partial class RptBreakageQueryTopAppService : EVMETOR.ESHOP5.Application.Core.BaseReportAppService<RptBreakageQueryTopDTO>
    {
        protected override string GetSumSqlString()
        {
            // Only real_qty and sub_amt are summed; valid_price and the text fields are not.
            return "SUM(real_qty) AS real_qty,SUM(sub_amt) AS sub_amt";
        }

        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        /// <summary>
        /// 后台获取sql语句
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> Params = new List<SqlParameter>();
            // The defaults of year 1900 and year 9999 keep the range open when a bound is missing,
            // blank or null after conversion. Both parameters are added in every case.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            //从这里取日志流水里面的日期区间
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                // A whitespace-only value is rejected by the string check first and never reaches
                // the date conversion, so the default stays.
                DateTime? conditionBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (conditionBeginDate != null)
                {
                    beginDate = conditionBeginDate.Value;
                }
            }
            Params.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                DateTime? conditionEndDate = conditions["endDate"].ToObject<DateTime?>(); ;
                if (conditionEndDate != null)
                {
                    //判断如果用户选择的日期是今天,则需要重新赋值,根据系统服务获取最新日志数据
                    if (DateTime.Compare(conditionEndDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        // If the end day is today or later and a time is supplied, the query stops
                        // at that time. Without a time, even today's date takes the end-of-day
                        // branch below.
                        endDate = time.Value;
                    }
                    else
                    {
                        // For example, midnight of day D yields D 23:59:59, covering the whole
                        // day. A value carrying 10:00 would become 09:59:59 of the next day.
                        endDate = conditionEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
            }
            Params.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // Each text filter is trimmed and given a trailing %, so item_no "690" becomes
                // "690%". Missing or blank filters add no parameter, so the list length varies.
                Params.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                Params.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>()?.Trim()))
            {
                Params.Add(new SqlParameter("@order_man", conditions["order_man"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("reason_no") && !string.IsNullOrEmpty(conditions["reason_no"].ToObject<string>()?.Trim()))
            {
                // The reason_no and sheet_no filters are accepted here beyond the filters the
                // summary reports take.
                Params.Add(new SqlParameter("@reason_no", conditions["reason_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>()?.Trim()))
            {
                Params.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                Params.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            // The dates always come first, followed by whichever filters were present, in the
            // order branch, item, order person, reason, sheet and class.
            return Params;
        }
    }
    #region DTO of MVC

    /// <summary>
    /// 供应商报损单
    /// </summary>
    public class RptBreakageQueryTopDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品子编码
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 商品规格
        /// </summary>
        public string item_size { get; set; }
        /// <summary>
        /// 计量单位
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 报损门店
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 报损单号
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 报损人
        /// </summary>
        public string order_name { get; set; }
        /// <summary>
        /// 报损原因
        /// </summary>
        public string reason { get; set; }
    
        /// <summary>
        /// 单价
        /// </summary>
        public decimal? valid_price { get; set; }
        /// <summary>
        /// 报损编号
        /// </summary>
        public string db_no { get; set; }
         /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// 条形码
        /// </summary>
        public string item_barcode { get; set; }
        /// <summary>
        /// 生产日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? produce_date { get; set; }
        /// <summary>
        /// 有效日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { get; set; }

        /// <summary>
        /// 报损数量
        /// </summary>
        public decimal? real_qty{ get; set; }
        /// <summary>
        /// 报损金额
        /// </summary>
        public decimal? sub_amt { get; set; }

        /// <summary>
        /// 附加编码1
        /// </summary>
        public string pro_code1 { get; set; }
        /// <summary>
        /// 附加编码2
        /// </summary>
        public string pro_code2 { get; set; }
        /// <summary>
        /// 附加编码3
        /// </summary>
        public string pro_code3 { get; set; }
        /// <summary>
        /// 附加编码4
        /// </summary>
        public string pro_code4 { get; set; }
        /// <summary>
        /// 附加编码5
        /// </summary>
        public string pro_code5 { get; set; }
        /// <summary>
        /// 附加编码6
        /// </summary>
        public string pro_code6 { get; set; }
    }
    #endregion
    #endregion
}
