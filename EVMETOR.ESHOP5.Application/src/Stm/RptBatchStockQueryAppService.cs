/*
 * Supplies the summary expression, default sort and SQL parameters for the batch stock report, as
 * overrides of BaseReportAppService for RptBatchStockQueryDTO rows. GetParams reads the request
 * conditions and adds a parameter only when its key is present and its value is not blank. The
 * five code filters get a trailing % for prefix matching, the barcode gets % on both sides, and
 * the two stock bounds are sent as decimals.
 */
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class RptBatchStockQueryAppService : BaseReportAppService<RptBatchStockQueryDTO>
    {
        protected override string GetSumSqlString()
        {
            // Only stock_qty is totalled; the other DTO columns have no summary value.
            return "SUM(stock_qty) AS stock_qty";
        }

        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            // A blank or space-only code adds no parameter. Otherwise the trimmed code plus % is
            // sent, so A01 becomes A01%.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                // Wildcards on both sides match the barcode at any position: 690 is sent as %690%.
                parms.Add(new SqlParameter("@item_barcode", "%" + conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // The condition key supcust_no is sent under the parameter name @item_supcust;
                // renaming either side must keep that pairing.
                parms.Add(new SqlParameter("@item_supcust", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }


            // Any decimal, including 0 or a negative value, is sent, and only a null conversion
            // result leaves the bound out. stock_more below follows the same rule.
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                decimal? operQty = conditions["stock_less"].ToObject<decimal?>();
                if (operQty != null && operQty.HasValue)
                {
                    parms.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
                }
            }
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                decimal? operQty = conditions["stock_more"].ToObject<decimal?>();
                if (operQty != null && operQty.HasValue)
                {
                    parms.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
                }
            }


            return parms;
        }



    }
}
