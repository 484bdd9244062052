using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Sales analysis across all branches by item, colour and size. It derives from
    /// BaseReportAppService and defines no group-by fields, so no per-branch subtotals are
    /// produced.
    /// </summary>
    public class RptSaleAnalysisBarcodeNoBranchAppService : BaseReportAppService<RptSaleAnalysisBarcodeNoBranchDTO>
    {
        /// <summary>
        /// Same sums as the per-branch report. The branch filters below still narrow which branches
        /// feed the totals.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt,SUM(stock_qty) AS stock_qty";
        }

        protected override string GetDefaultSort()
        {
            // Sorted without branch_no because the rows span all branches.
            return "item_no,color_id,size_id";
        }

        /// <summary>
        /// Same parameter rules as the per-branch report: blank conditions are skipped, values
        /// ending in '%' are prefix LIKE matches, and the others are exact.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {

            var paralist = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A non-blank begin date that gives no date falls back to 1900-01-01.
                var x = conditions["beginDate"].ToObject<DateTime?>();
                var replaceDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (x.HasValue)
                {
                    replaceDate = x.Value;
                }
                paralist.Add(new SqlParameter("@beginDate", replaceDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var x = conditions["endDate"].ToObject<DateTime?>();
                var replaceDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (x.HasValue)
                {
                    // For today or a later end date, the caller's time is used as the cutoff when
                    // one is given; otherwise the end of the chosen day is used.
                    if (DateTime.Compare(x.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        replaceDate = time.Value;
                    }
                    else
                    {
                        // Stretches a date-only value to the last second of that day, e.g.
                        // 2020-05-03 becomes 2020-05-03 23:59:59.
                        replaceDate = x.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paralist.Add(new SqlParameter("@endDate", replaceDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + '%'));
            }
            // "1" makes the class and brand filters exact; otherwise class becomes a prefix match.
            string stock_quey_many_sel = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (stock_quey_many_sel == "1")
                {
                    paralist.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
                }
                else
                {

                    paralist.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + '%'));
                }
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // When set to "1", brand is matched exactly even in single-select mode;
                // multi-select takes precedence.
                string classValue = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (stock_quey_many_sel == "1")
                {
                    paralist.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    if (classValue == "1")
                    {
                        paralist.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                    }
                    else
                    {
                        paralist.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + '%'));
                    }

                }

            }
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // The condition key and the parameter name differ: divOrganizationType is sent as
                // @trade_type.
                paralist.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@combine_sta", conditions["combine_sta"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + '%'));
            }

            // Called again at the end of the method with the same conditions and list.
            FilterExactQueryFields(conditions, paralist);
            //商品独有的查询条件
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@color_id", conditions["color_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@size_id", conditions["size_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@rm_counter", conditions["rm_counter"].ToObject<string>().Trim()));
            }
            FilterExactQueryFields(conditions, paralist);
            return paralist;
        }
    }

    /// <summary>
    /// Row shape for the all-branch report. It keeps the branch fields, although the default sort
    /// does not use them.
    /// </summary>
    public class RptSaleAnalysisBarcodeNoBranchDTO : BaseReportDTO
    {
        public string branch_clsno { get; set; }
        public string branch_clsname { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public decimal? ori_sale_amt { get; set; }
        public decimal? real_sale_price { get; set; }
        public decimal? sale_branch_price { get; set; }
        public decimal? stock_qty { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? ret_qty { get; set; }
        public decimal? ret_amt { get; set; }
        public decimal? giv_qty { get; set; }
        public decimal? giv_amt { get; set; }
        public decimal? pre_amt { get; set; }
        public decimal? sum_qty { get; set; }
        public decimal? sum_amt { get; set; }
        public string item_subno { get; set; }
        public string item_subname { get; set; }
        public string unit_no { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_size { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string combine_sta { get; set; }
        public decimal? not_tax_amt { get; set; }
        public decimal? tax_amt { get; set; }
        public decimal? sale_tax { get; set; }
        public string main_supcust { get; set; }
        public string sup_name { get; set; }
        public string item_barcode { get; set; }
        public string color_id { get; set; }
        public string size_id { get; set; }
        public string color_name { get; set; }
        public string size_name { get; set; }
        public string year_no { get; set; }
        public string season_no { get; set; }
        public string season_name { get; set; }

        public string newprod_tiem { get; set; }
    }
}
