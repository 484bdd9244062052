using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt {
    /// <summary>
    /// Historical stock movement report, plus a rebuild of its stored data over a date range.
    /// </summary>
    public class RptHistoricalStockAppService : BaseReportAppService<RptHistoricalStockDTO> {
        protected override string GetSumSqlString() {
            // compute_settle_amt appears twice in this list. Each alias has to match a property of
            // RptHistoricalStockDTO.
            return "SUM(init_qty) AS init_qty,\r\nSUM(init_amt) AS init_amt,\r\nSUM(init_amt2) AS init_amt2,\r\nSUM(pi_qty) AS pi_qty,\r\nSUM(pi_amt) AS pi_amt,\r\nSUM(so_qty) AS so_qty,\r\nSUM(so_amt) AS so_amt,\r\nSUM(mi_qty) AS mi_qty,\r\nSUM(mi_amt) AS mi_amt,\r\nSUM(mo_qty) AS mo_qty,\r\nSUM(mo_amt) AS mo_amt,\r\nSUM(pos_qty) AS pos_qty,\r\nSUM(pos_amt) AS pos_amt,\r\nSUM(pos_ret_qty) AS pos_ret_qty,\r\nSUM(pos_ret_amt) AS pos_ret_amt,\r\nSUM(oo_qty) AS oo_qty,\r\nSUM(oo_amt) AS oo_amt,\r\nSUM(settle_qty) AS settle_qty,\r\nSUM(settle_amt) AS settle_amt,\r\nSUM(settle_amt2) AS settle_amt2,\r\nSUM(avg_cost_amt) AS avg_cost_amt,\r\nSUM(avg_profit_amt) AS avg_profit_amt,  \r\nSUM(compute_settle_amt) AS compute_settle_amt,\r\nSUM(mo_cost_amt) AS mo_cost_amt,\r\nSUM(compute_settle_amt) AS compute_settle_amt ";
        }
        protected override string GetDefaultSort() {
            // Branch first and then item, so every branch's rows stay together.
            return "branch_no asc,item_no asc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time) {
            List<SqlParameter> listParam = new List<SqlParameter>();
            DateTime begin = new DateTime(1900, 1, 1);
            DateTime end = new DateTime(9999, 1, 1);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())) {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (beginDate.HasValue) {
                    begin = beginDate.Value;

                }
            }
            listParam.Add(new SqlParameter("@beginDate", begin));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())) {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                if (endDate.HasValue) {
                    // Same end-date rule as the sales report: today or later is cut at the
                    // supplied time, an earlier day is taken up to 23:59:59.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                        end = time.Value;
                    else
                        end = endDate.Value.AddHours((double)23).AddMinutes((double)59).AddSeconds((double)59);
                }
            }

            listParam.Add(new SqlParameter("@endDate", end));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) {
                listParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())) {
                listParam.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim())) {
                listParam.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim())) {
                listParam.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim())) {
                listParam.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim())) {
                listParam.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim())) {
                // Year is a prefix match and season is an exact match, the same as in the other
                // reports.
                listParam.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));//还要带%，模糊匹配，defect：4158
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim())) {

                listParam.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            return listParam;
        }
        /// <summary>
        /// 补录历史数据-进销存历史
        /// </summary>
        /// <param name="begin_date"></param>
        /// <param name="end_date"></param>
        /// <param name="item_no"></param>
        /// <param name="branch_no"></param>
        /// <returns></returns>
        public ResultResponse<int> FixJXCData(string begin_date, string end_date, string item_no, string branch_no) {
            // The result is returned with no value set; the row count from ExecuteSqlCommand is
            // discarded.
            ResultResponse<int> rr = new ResultResponse<int>();
            IList<SqlParameter> listParam = new List<SqlParameter>();
            listParam.Add(new SqlParameter("@item_no", item_no));
            listParam.Add(new SqlParameter("@branch_no", branch_no));
            // The dates are passed as strings exactly as given, with no parsing or trimming, and
            // the procedure receives them as they are. A null argument would fail when the command
            // runs, because SqlParameter needs DBNull.Value instead of null.
            listParam.Add(new SqlParameter("@begin_date", begin_date));
            listParam.Add(new SqlParameter("@end_date", end_date));

            // Arguments are bound by position, so this order must match the parameter order of the
            // procedure.
            Repository.Database.ExecuteSqlCommand("exec pr_da_jxc_rebuild @item_no,@branch_no,@begin_date,@end_date",
    listParam.ToArray());
            return rr;
        }
    }
}
