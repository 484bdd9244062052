using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.DCM {
    /// <summary>
    /// Stock summary per item and store. Totals and the item-then-store sort come from the
    /// overrides below.
    /// </summary>
    public class RptTryStockQueryStockSummaryAppService : BaseReportAppService<RptTryStockQueryStockSummaryDTO> {
        public string LookOtherStock {
            get { return ConfigManager.GetDBConfig<string>("Look_Other_Stock", "0"); }
        }

        protected override string GetSumSqlString() {
            // The totals cover the cost, sale and wholesale amounts. Each alias must equal the DTO
            // property name so the footer row lines up with the grid.
            return @"SUM(stock_qty) AS stock_qty,SUM(large_qty) AS large_qty,SUM(stock_amt) AS stock_amt,SUM(stock_sale) AS stock_sale,SUM(stock_base) AS stock_base";
        }

        protected override string GetDefaultSort() {
            // Store is the second sort key, so the rows for one item stay together ordered by
            // store.
            return "item_no asc, branch_no asc";
        }

        /// <summary>
        /// Same rules as the item stock summary: blank filters are skipped, and text filters become
        /// prefix matches with a trailing "%". This one adds store number, store area and
        /// lookotherstock.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time) {
            var result = new List<SqlParameter>();
            if(conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if(conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if(conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if(conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@item_name", conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if(conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }
            if(conditions.ContainsKey("main_supcust") && !string.IsNullOrEmpty(conditions["main_supcust"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@main_supcust", conditions["main_supcust"].ToObject<string>().Trim() + "%"));
            }
            if(conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if(conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if(conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if(conditions.ContainsKey("third_code") && !string.IsNullOrEmpty(conditions["third_code"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@third_code", conditions["third_code"].ToObject<string>().Trim() + "%"));
            }
            if(conditions.ContainsKey("not_zero") && !string.IsNullOrEmpty(conditions["not_zero"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@not_zero", conditions["not_zero"].ToObject<string>().Trim() + "%"));
            }
            // The numeric bounds and lookotherstock are passed exactly as trimmed, without "%".
            if(conditions.ContainsKey("stock_great") && !string.IsNullOrEmpty(conditions["stock_great"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@stock_great", conditions["stock_great"].ToObject<string>().Trim()));
            }
            if(conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<string>().Trim()));
            }
            // lookotherstock comes from the request conditions, not from the LookOtherStock config
            // property above.
            if(conditions.ContainsKey("lookotherstock") && !string.IsNullOrEmpty(conditions["lookotherstock"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@lookotherstock", conditions["lookotherstock"].ToObject<string>().Trim()));
            }

            return result;
        }
    }
}
