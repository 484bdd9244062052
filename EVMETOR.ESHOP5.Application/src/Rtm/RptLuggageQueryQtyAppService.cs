/*
 * Supplies the totals expression, default sort and SQL parameters for a luggage detail report
 * listed per item, as overrides of BaseReportAppService. GetParams turns each present, non-blank
 * filter into a parameter. The two dates become bounds, with the end date widened to the end of
 * the day or cut at the supplied time, and every other filter gets a trailing % for prefix
 * matching. Each parameter name is the condition key with @ prefixed, so the query text using
 * these parameters must use the same names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    ///　行李管理明细查询-按商品打印AppService
    /// </summary>
    public partial class RptLuggageQueryQtyAppService : BaseReportAppService<RptLuggageQueryQtyDTO>
    {

        /// <summary>
        /// 获取需要统计的列
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Only limit_qty is totalled across the report's rows.
            return "SUM(limit_qty) AS limit_qty";
        }

        protected override string GetDefaultSort()
        {
            // Rows are ordered by luggage flow number unless another sort is requested.
            return "flow_no";
        }

        /// <summary>
        /// 获取Sql参数列表
        /// </summary>
        /// <param name="conditions">参数</param>
        /// <returns>返回sql</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // The ?.Trim() in each test makes a JSON null count as blank, so that filter is
            // skipped rather than throwing.
            List<SqlParameter> sqlParam = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback floor used when the token yields no date, so @beginDate still has a
                // value.
                DateTime beginDate = new DateTime(1900, 01, 01, 00, 00, 00);
                if (date.HasValue)
                {
                    beginDate = date.Value;
                }

                sqlParam.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                // Fallback upper bound used when the token yields no date.
                DateTime endDate = new DateTime(9999, 01, 01, 00, 00, 00);
                if (date.HasValue)
                {
                    // Example: an end date of yesterday becomes yesterday 23:59:59; an end date of
                    // today or later uses time when supplied, so rows after that moment are
                    // excluded; with time null it gets 23:59:59.
                    if (DateTime.Compare(date.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                sqlParam.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>()?.Trim()))
            {
                // A flow_no of "L12" becomes "L12%", matching "L120" and "L1234"; the filters
                // after this one are turned into prefix parameters the same way.
                sqlParam.Add(new SqlParameter("@flow_no", conditions["flow_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                sqlParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>()?.Trim()))
            {
                sqlParam.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                sqlParam.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                sqlParam.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                sqlParam.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("other2") && !string.IsNullOrEmpty(conditions["other2"].ToObject<string>()?.Trim()))
            {
                sqlParam.Add(new SqlParameter("@other2", conditions["other2"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>()?.Trim()))
            {
                sqlParam.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("cust_tel") && !string.IsNullOrEmpty(conditions["cust_tel"].ToObject<string>()?.Trim()))
            {
                sqlParam.Add(new SqlParameter("@cust_tel", conditions["cust_tel"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>()?.Trim()))
            {
                // sell_way also gets a trailing %, so a short code matches every longer code that
                // starts with it.
                sqlParam.Add(new SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>()?.Trim()))
            {
                sqlParam.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }

            // List order follows the checks above; an empty conditions dictionary yields an empty
            // list.
            return sqlParam;
        }
    }
    /// <summary>
    /// 行李管理明细查询DTO
    /// </summary>
    public partial class RptLuggageQueryQtyDTO : BaseReportDTO
    {
        // 门店
        public string branch_no { get; set; }
        // 行李编码
        public string flow_no { get; set; }
        //商品代码
        public string item_no { get; set; }
        // 商品名称
        public string item_name { get; set; }
        // 商品子码
        public string item_subno { get; set; }
        // 数量
        public decimal? limit_qty { get; set; }
        // 单位  
        public string unit_no { get; set; }
        //针对行李需求 增加行李 复核控台后台销售人员  复核员  保管人  客户编号/卡号  姓名 电话
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        // 商品类型
        public string item_clsno { get; set; }
        // 品牌
        public string item_brand { get; set; }
    }
}
