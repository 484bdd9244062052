/*
 * Configures a line-level wholesale report by item class. It sets the columns that are totalled,
 * the order by sheet and then item, and the SQL parameters built from a dictionary of JSON filter
 * conditions plus an optional cut-off time. Dates become a begin and end bound with wide
 * fallbacks, and each text filter becomes a trimmed prefix pattern. After rows are loaded,
 * DtbHanddler recalculates profit_per from the amount columns for display, and HandleExportDatas
 * does the same for exported rows. HandleExportSumDatas turns the totals row's profit value into a
 * percentage string.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.DAL;
using EVMETOR.ISHOP4.MODEL;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RptWholesaleItemClsQueryDetailAppService : BaseReportAppService<RptWholesaleItemClsQueryDetailDTO>
    {
        /// <summary>
        /// Only quantities and amounts are summed; profit_per is a string, so it is not in this
        /// list, and HandleExportSumDatas reformats whatever value the totals row holds.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(real_qty) AS real_qty,SUM(large_qty) AS large_qty,
                     SUM(sub_amt) AS sub_amt,SUM(send_qty) AS send_qty,
                     SUM(send_amt) AS send_amt,
                     SUM(cost_amt) AS cost_amt,
                     SUM(avg_amt) AS avg_amt";
        }
        protected override string GetDefaultSort()
        {
            // In an SQL ORDER BY, a column with no direction is ascending too, so rows go by sheet
            // and then by item within each sheet.
            return "sheet_no,item_no asc";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // A parameter is added only when its key is present and its text is non-blank, so the
            // list may be empty; each parameter name is the key with an @ prefix.
            List<SqlParameter> ret = new List<SqlParameter>();
            //单据日期(开始)
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the date converts to null, the year-1900 midnight set below stays as an open
                // lower bound; otherwise the given value is used as it is, including any time part
                // it carries.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    beginTime = beginDate.Value;
                }
                ret.Add(new SqlParameter("@beginDate", beginTime));
            }
            //结束日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // The upper bound works the same way, with a fallback at the start of year 9999,
                // beyond any ordinary document date.
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An end date of today or later is replaced by the passed-in cut-off time when
                    // one is given, so the range stops at that moment rather than at the end of
                    // the day. DateTime.Now.Date is local midnight, so any hour today counts as
                    // today.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)//查询截止时间为当天
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        // Otherwise the bound moves to the last whole second of that day: an end
                        // date at midnight becomes 23:59:59 on the same day, so the whole day is
                        // included. A future end date with no cut-off time also lands here.
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                ret.Add(new SqlParameter("@endDate", endTime));
            }
            //对应分店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing % is appended to each text filter; for example " 01 " trims to "01"
                // and is sent as "01%", which matches codes that start with 01 when it is compared
                // with LIKE.
                ret.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //供应商
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            //供应商类别
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@supcust_clsno", conditions["supcust_clsno"].ToObject<string>().Trim() + "%"));
            }
            //地区
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            //商品类别
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            //商品编号
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            //单据号
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            //品牌
            if (conditions.ContainsKey("brand_no") && !string.IsNullOrEmpty(conditions["brand_no"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@brand_no", conditions["brand_no"].ToObject<string>().Trim() + "%"));
            }
            //单据性质
            if (conditions.ContainsKey("ddlSheetType") && !string.IsNullOrEmpty(conditions["ddlSheetType"].ToObject<string>().Trim()))
            {
                // The sheet type filter is also sent as a prefix pattern, not as an exact value.
                ret.Add(new SqlParameter("@ddlSheetType", conditions["ddlSheetType"].ToObject<string>().Trim() + "%"));
            }
            //季节
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim() + "%"));
            }
            //年份
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            //条码
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            return ret;
        }
        /// <summary>
        /// 对后台提示的数据进行再加工
        /// </summary>
        /// <param name="ret"></param>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        public override void DtbHanddler(List<RptWholesaleItemClsQueryDetailDTO> ret, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The base handler runs first, so the loop below sees, and may overwrite, the
            // profit_per value it leaves behind.
            base.DtbHanddler(ret, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            foreach (var item in ret)
            {
                // Only rows that already carry a profit_per value are recalculated; blank ones
                // stay blank.
                if (!string.IsNullOrEmpty(item.profit_per))
                {
                    // TryDec receives 1 as its second argument for sub_amt and 0 for avg_amt. The
                    // ratio is avg_amt over sub_amt, times 100, formatted to two decimals with a
                    // percent sign.
                    var sub_amt = SIConverter.TryDec(item.sub_amt, 1);
                    var avg_amt = SIConverter.TryDec(item.avg_amt, 0);
                    if (sub_amt != 0)
                    {
                        // Example: avg_amt 25 and sub_amt 200 give 25 / 200 * 100 = 12.5, shown as
                        // "12.50%". When sub_amt is 0 the division is skipped and the row keeps
                        // its earlier value.
                        item.profit_per = ((avg_amt / sub_amt) * 100).ToString("f2") + "%";
                    }
                }

            }
        }
        /// <summary>
        /// 对导出数据的处理
        /// </summary>
        /// <param name="lst"></param>
        protected override void HandleExportDatas(List<RptWholesaleItemClsQueryDetailDTO> lst)
        {
            // Export rows get the same recalculation as the display handler, after the base export
            // handling has run.
            base.HandleExportDatas(lst);
            foreach (var item in lst)
            {
                if (!string.IsNullOrEmpty(item.profit_per))
                {
                    var sub_amt = SIConverter.TryDec(item.sub_amt, 1);
                    var avg_amt = SIConverter.TryDec(item.avg_amt, 0);
                    if (sub_amt != 0)
                    {
                        item.profit_per = ((avg_amt / sub_amt) * 100).ToString("f2") + "%";
                    }
                    else
                    {
                        // Unlike DtbHanddler, a zero sub_amt on export writes a fixed "0.00%"
                        // instead of keeping the earlier value.
                        item.profit_per = "0.00%";
                    }
                }
            }
        }
        /// <summary>
        /// 对导出统计数据的处理
        /// </summary>
        /// <param name="sum"></param>
        protected override void HandleExportSumDatas(RptWholesaleItemClsQueryDetailDTO sum)
        {
            // Only a null profit_per is skipped; an empty or non-numeric string makes
            // decimal.Parse throw.
            if (sum.profit_per == null)
            {
                return;
            }
            // The totals value is read as a fraction, and the "p" format multiplies it by 100:
            // "0.125" becomes 12.50 with a percent sign. Parsing, decimal separator and sign
            // placement all follow the current culture.
            var percent = decimal.Parse(sum.profit_per).ToString("p");
            sum.profit_per = percent;
        }
    }
    /// <summary>
    /// One report row: text codes and names, nullable quantities and amounts, and two dates
    /// serialised through EvmetorDateTimeConverter. profit_per is held as a string so it can carry
    /// the formatted percent sign.
    /// </summary>
    public class RptWholesaleItemClsQueryDetailDTO : BaseReportDTO
    {
        /// <summary>
        /// 单据单号
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 单据类型
        /// </summary>
        public string trans_name { get; set; }
        /// <summary>
        /// 供方/客户编号
        /// </summary>
        public string supcust_no { get; set; }
        /// <summary>
        /// 供方/客户名称
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// 供方/客户类别
        /// </summary>
        public string supcust_clsno { get; set; }
        /// <summary>
        /// 供方/客户类别名称
        /// </summary>
        public string supclsno_name { get; set; }
        /// <summary>
        /// 商品类别
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 商品类别名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 分店
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 商品编号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 商品货号
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        /// 商品规格
        /// </summary>
        public string item_size { get; set; }
        /// <summary>
        /// 商品单位
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal? real_qty { get; set; }
        /// <summary>
        /// 小单数量
        /// </summary>
        public decimal? large_qty { get; set; }
        /// <summary>
        /// 进货单价
        /// </summary>
        public decimal? valid_price { get; set; }
        /// <summary>
        /// 单据日期(查询条件日期)
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 单据日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }
        /// <summary>
        /// 销售单价
        /// </summary>
        public decimal? sale_price { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? sub_amt { get; set; }
        /// <summary>
        /// 派单数量
        /// </summary>
        public decimal? send_qty { get; set; }
        /// <summary>
        /// 派单金额
        /// </summary>
        public decimal? send_amt { get; set; }
        /// <summary>
        /// 成本金额
        /// </summary>
        public decimal? cost_amt { get; set; }
        /// <summary>
        /// 平均金额
        /// </summary>
        public decimal? avg_amt { get; set; }
        /// <summary>
        /// 单据备注
        /// </summary>
        public string master_memo { get; set; }
        /// <summary>
        /// 商品备注
        /// </summary>
        public string detail_memo { get; set; }
        /// <summary>
        /// 往来单位
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 制单人
        /// </summary>
        public string order_man { get; set; }
        /// <summary>
        /// 毛利率
        /// </summary>
        public string profit_per { get; set; }
        /// <summary>
        /// 条码
        /// </summary>
        public string item_barcode { get; set; }
        /// <summary>
        /// 颜色编号
        /// </summary>
        public string color_id { get; set; }
        /// <summary>
        /// 颜色名称
        /// </summary>
        public string color_name { get; set; }
        /// <summary>
        /// 尺码编号
        /// </summary>
        public string size_id { get; set; }
        /// <summary>
        /// 尺码名称
        /// </summary>
        public string size_name { get; set; }
        /// <summary>
        /// 季节名称
        /// </summary>
        public string season_name { get; set; }
        /// <summary>
        /// 年份名称
        /// </summary>
        public string year_no { get; set; }
    }
}
