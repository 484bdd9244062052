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
    /// 进销存汇总表（大类-前台计算）
    /// </summary>
    public class RptStockInOutSummaryBigClassAppService : BaseReportAppService<RptStockInOutSummaryBigClassDTO>
    {
        /// <summary>
        /// Not read by any member of this class; creating an instance of this service builds a
        /// SysSettingService as a side effect.
        /// </summary>
        ISysSettingService sysSetSrv = new SysSettingService();
        protected override string GetSumSqlString()
        {
            // Only quantity and amount are summed for the total row; average prices are not part
            // of this list.
            string sql = "SUM(in_qty) AS in_qty,SUM(out_qty) AS out_qty,SUM(out_amt) AS out_amt,SUM(in_amt) AS in_amt";
            return sql;
        }
        /// <summary>
        /// A filter becomes a parameter only when its key exists and its trimmed text is non-empty;
        /// a JSON null value makes Trim throw.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlparamlist = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback lower bound used when the text is non-empty but does not convert to a
                // date.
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
                // Fallback upper bound used when the text is non-empty but does not convert to a
                // date.
                DateTime date = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // For an end date of today or later with a cut-off time supplied, that time is
                    // the upper bound instead of the end of the day.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        date = (DateTime)time;
                    }
                    else
                    {
                        // A plain date becomes its last whole second, e.g. 2020-03-05 becomes
                        // 2020-03-05 23:59:59.
                        date = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlparamlist.Add(new SqlParameter("@endDate", date));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The appended % makes this a prefix match for a LIKE comparison, e.g. "01"
                // becomes "01%".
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
                // season_id and trans_no are passed without %, as exact values.
                sqlparamlist.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sqlparamlist.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                // "[code]name" form, e.g. "[S001]Shop", yields the exact code "S001"; other text
                // becomes a prefix with %.
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains("[") && supcust_no.Contains("]"))
                {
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
            // Main-category rows are sorted by branch only.
            string strOrderColumn = "branch_no";
            return strOrderColumn;
        }
    }
    /// <summary>
    /// 处理人员权限
    /// </summary>
    public class RptStockInOutSummaryBigClassGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// The four cost columns are added only for operators holding one of the two
        /// cost-visibility rights; others never see them.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // orderIndex skips 19, leaving that slot for a column between the in and out groups.
            var in_avg_price = new t_sys_grid_column_setting() { flag = "RptStockInOutSummaryBigClass", field = "in_avg_price", title = "进项均价", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 17, operId = "" };
            var in_amt = new t_sys_grid_column_setting() { flag = "RptStockInOutSummaryBigClass", field = "in_amt", title = "进项金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 18, operId = "" };
            var out_avg_price = new t_sys_grid_column_setting() { flag = "RptStockInOutSummaryBigClass", field = "out_avg_price", title = "出项均价", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 20, operId = "" };
            var out_amt = new t_sys_grid_column_setting() { flag = "RptStockInOutSummaryBigClass", field = "out_amt", title = "出项金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 21, operId = "" };
            OperGrantService operGrantService = new OperGrantService();
            List<PriceGrantType> priceRights = operGrantService.GetPriceRights(operId);
            // The else-if adds the same columns once even if the operator holds both rights.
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
