using System; using System.Collections.Generic; using System.Linq; using System.Text; using System.Threading.Tasks; using System.Web;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt {
    public class RptGoodSalesQtyAppService : BaseReportAppService<RptGoodSalesQtyDTO> {
        protected override string GetSumSqlString() {
            // The rate is recomputed from the summed profit and the summed sales instead of adding
            // up per-row rates, which would give a wrong total. When total sales are zero the rate
            // is 0, so the division never runs.
            return "SUM(sale_qty) AS sale_qty,SUM(stock_qty) AS stock_qty,SUM(sale_amt) AS sale_amt,SUM(avg_costamt) AS avg_costamt,SUM(avg_profitamt) AS avg_profitamt,(case SUM(sale_amt) when 0 then 0 else SUM(avg_profitamt)/SUM(sale_amt) end) AS avg_rate";
        }
        protected override string GetDefaultSort() {
            return "sale_qty desc";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time) {
            List<SqlParameter> listParam = new List<SqlParameter>();
            // Wide defaults so that a missing or unreadable date leaves that side of the range
            // open.
            DateTime begin = new DateTime(1900, 1, 1);
            DateTime end = new DateTime(9999, 1, 1);
            // The raw token is read as a string first, so a blank or whitespace-only date falls
            // through to the default.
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
                    // An end date of today or later is cut off at the supplied time instead of end
                    // of day. Example: endDate today with time 14:30 gives 14:30, while a past
                    // endDate of 2nd gives 2nd 23:59:59.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                        end = time.Value;
                    else
                        end = endDate.Value.AddHours((double)23).AddMinutes((double)59).AddSeconds((double)59);
                }
            }

            listParam.Add(new SqlParameter("@endDate", end));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) {
                // A trailing % makes each filter a prefix match for LIKE. Each parameter is only
                // added when its value is non-blank, so the query must cope with a parameter that
                // is absent.
                listParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            // Always added, even when empty, unlike @branch_no; it carries the branch code with no
            // wildcard, and an empty string when no branch was given.
            listParam.Add(new SqlParameter("@branch_no_ser", conditions.ContainsKey("branch_no")? conditions["branch_no"].ToObject<string>().Trim() :""));

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim())) {
                listParam.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())) {
                listParam.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim())) {
                listParam.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim())) {
                // The parameter name differs from the condition key.
                listParam.Add(new SqlParameter("@as_item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
			if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim())) {
                listParam.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));//还要带%，模糊匹配，defect：4158
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim())) {

                // Season is matched exactly, so no wildcard is added.
                listParam.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            return listParam;
        }
    }
}
