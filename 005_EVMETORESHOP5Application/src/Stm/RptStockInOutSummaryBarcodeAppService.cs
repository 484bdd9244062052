using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 进销存汇总表（条码-前台计算）
    /// </summary>
    public class RptStockInOutSummaryBarcodeAppService : BaseReportAppService<RptStockInOutSummaryBarcodeDTO>
    {
        /// <summary>
        /// Not read by any member of this class; creating an instance of this service builds a
        /// SysSettingService as a side effect.
        /// </summary>
        ISysSettingService sysSetSrv = new SysSettingService();
        protected override string GetSumSqlString()
        {
            // Aggregate list for the total row; only these four columns are summed, so the
            // average-price columns are never summed and come from elsewhere.
            string sql = "SUM(in_qty) AS in_qty,SUM(out_qty) AS out_qty,SUM(out_amt) AS out_amt,SUM(in_amt) AS in_amt";
            return sql;
        }
        /// <summary>
        /// Each filter becomes a parameter only when its key is present and its trimmed text is
        /// non-empty, so an omitted filter adds no parameter at all.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlparamlist = new List<SqlParameter>();
            // ToObject<string> on a JSON null gives null, and Trim on that throws, so an explicit
            // null value here fails instead of being skipped.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback lower bound used when the text is non-empty but converts to a null
                // DateTime.
                DateTime date = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    date = (DateTime)beginDate;
                }
                sqlparamlist.Add(new SqlParameter("@beginDate", date));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // Fallback upper bound used when the text is non-empty but converts to a null
                // DateTime.
                DateTime date = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // When the end date is today or later and a cut-off time is given, the report
                    // stops at that time instead of the end of the day.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        date = (DateTime)time;
                    }
                    else
                    {
                        // Widens a plain date to the last whole second of that day, e.g.
                        // 2020-03-05 becomes 2020-03-05 23:59:59; anything after 23:59:59.000 is
                        // left out.
                        date = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlparamlist.Add(new SqlParameter("@endDate", date));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes this a prefix match, e.g. "01" becomes "01%", so it only
                // works where the SQL compares with LIKE.
                sqlparamlist.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlparamlist.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlparamlist.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlparamlist.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Unlike most filters, season, colour, size and trans_no get no % and are passed
                // as exact values.
                sqlparamlist.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sqlparamlist.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("barcode") && !string.IsNullOrEmpty(conditions["barcode"].ToObject<string>().Trim()))
            {
                sqlparamlist.Add(new SqlParameter("@barcode", conditions["barcode"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                sqlparamlist.Add(new SqlParameter("@color_id", conditions["color_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                sqlparamlist.Add(new SqlParameter("@size_id", conditions["size_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                // A value starting with "[" and holding a "]" is read as an exact code, e.g.
                // "[S001]Shop" gives "S001"; any other text gets a trailing % as a prefix.
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains("[") && supcust_no.Contains("]"))
                {
                    // Takes the text between the leading "[" and the first "]"; for "[]" this
                    // gives an empty string.
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    sqlparamlist.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    sqlparamlist.Add(new SqlParameter("@supcust_no", supcust_no + '%'));
                }
            }
            if (conditions.ContainsKey("trans_no") && !string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim()))
            {
                sqlparamlist.Add(new SqlParameter("@trans_no", conditions["trans_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                // Written with a string "%" instead of a char; the resulting parameter value is
                // the same.
                sqlparamlist.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlparamlist.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + '%'));
            }
            return sqlparamlist;
        }
        protected override string GetDefaultSort()
        {
            // Barcode rows are sorted by branch, then item, colour and size.
            string strOrderColumn = "branch_no,item_no,color_id,size_id";
            return strOrderColumn;
        }
    }
    /// <summary>
    /// Adds the cost and average-price columns to the grid only for operators with one of the two
    /// cost-visibility rights.
    /// </summary>
    public class RptStockInOutSummaryBarcodeGridColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // orderIndex leaves gaps at 19 between the in and out groups, so the columns in
            // between keep their place.
            var in_avg_price = new t_sys_grid_column_setting() { flag = "RptStockInOutSummaryBarcode", field = "in_avg_price", title = "进项均价", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 17, operId = "" };
            var in_amt = new t_sys_grid_column_setting() { flag = "RptStockInOutSummaryBarcode", field = "in_amt", title = "进项金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 18, operId = "" };
            var out_avg_price = new t_sys_grid_column_setting() { flag = "RptStockInOutSummaryBarcode", field = "out_avg_price", title = "出项均价", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 20, operId = "" };
            var out_amt = new t_sys_grid_column_setting() { flag = "RptStockInOutSummaryBarcode", field = "out_amt", title = "出项金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 21, operId = "" };
            OperGrantService operGrantService = new OperGrantService();
            List<PriceGrantType> priceRights = operGrantService.GetPriceRights(operId);
            // Both rights add the same four columns in the same order; the else-if means an
            // operator with both gets them once, not twice.
            if (priceRights.Contains(PriceGrantType.A成本金额可见))
            {
                cols.Add(in_avg_price);
                cols.Add(in_amt);
                cols.Add(out_avg_price);
                cols.Add(out_amt);
            }
            else if (priceRights.Contains(PriceGrantType.B成本金额可见不可改))
            {
                cols.Add(in_avg_price);
                cols.Add(in_amt);
                cols.Add(out_avg_price);
                cols.Add(out_amt);
            }
        }
    }
}
