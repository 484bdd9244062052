using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购明细汇总查询Application服务
    /// </summary>
    public class RptPurchaseDetailQueryAppService : BasePurchaseReportAppService<RptPurchaseDetailQueryDTO>
    {
        /// <summary>
        /// Returns only the aggregate column list, with no SELECT keyword, so the base query can
        /// splice it in. Every alias must match a decimal property on RptPurchaseDetailQueryDTO, or
        /// the summed value is not mapped.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @" sum(in_qty) as in_qty,sum(in_large_qty) as in_large_qty,sum(in_amt) as in_amt,
                      sum(ret_qty) as ret_qty,sum(ret_large_qty) as ret_large_qty,sum(ret_amt) as ret_amt
                   ";
        }

        /// <summary>
        /// Builds one SqlParameter per non-blank condition; absent or whitespace-only keys add
        /// nothing. Most text filters get a trailing "%" for prefix matching, so "01" matches
        /// "0101" and "01A".
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> p = new List<SqlParameter>();

            // ToObject<string>() on a JSON null gives null, and Trim() on it would throw, so a
            // present key with a null value is not handled here.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // A non-blank value that does not convert to a date falls back to 1900-01-01, so
                // the range stays open at the start.
                var beginDue = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    beginDue = beginDate.Value;
                }
                p.Add(new SqlParameter("@beginDate", beginDue));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                // A non-blank value that does not convert to a date leaves 9999-01-01, an open
                // upper bound.
                var endDue = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // For today or a future day the supplied time, when given, becomes the upper
                    // bound; otherwise the bound is the last second of that day. Example:
                    // 2023-05-10 becomes 2023-05-10 23:59:59.
                    if (DateTime.Compare(endDate.Value, System.DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDue = time.Value;
                    }
                    else
                    {
                        endDue = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                p.Add(new SqlParameter("@endDate", endDue));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                p.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                p.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                p.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                p.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                var supcust_no = conditions["supcust_no"].ToObject<string>().Trim();

                // A value such as "[S001]Name" keeps only the code between the brackets, "S001".
                // Unlike the other filters, no "%" is appended, so the supplier match is exact. If
                // ']' came before the first character the Substring length would be negative, but
                // IndexOf('[') == 0 makes ']' at least the second character.
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    p.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    p.Add(new SqlParameter("@supcust_no", supcust_no));
                }
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                p.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                var sheet_no = conditions["sheet_no"].ToObject<string>().Trim();
                // Dashes are removed before the prefix match, so "PI-2023-01" is searched as
                // "PI202301%".
                if (sheet_no.Contains('-'))
                {
                    sheet_no = sheet_no.Replace("-", "");
                }
                p.Add(new SqlParameter("@sheet_no", sheet_no + "%"));
            }
            if (conditions.ContainsKey("trans_no") && !string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim()))
            {
                p.Add(new SqlParameter("@trans_no", conditions["trans_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                p.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                p.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                p.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }

            return p;
        }


        /// <summary>
        /// 检查供应商编码是否为有效编码
        /// </summary>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            // Runs a raw parameterised query through the repository; null arguments become empty
            // strings, so a null code matches only rows with an empty code. Returns true when at
            // least one row matches both code and flag.
            EvmetorRepository dao = new EvmetorRepository();
            string sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            List<EVMETOR.ESHOP5.Entity.t_bd_supcust_info> supcustList = dao.Database.SqlQuery<EVMETOR.ESHOP5.Entity.t_bd_supcust_info>(sql,
                new SqlParameter("@supcust_no", supcust_no ?? ""),
                new SqlParameter("@supcust_flag", supcust_flag ?? "")).ToList();
            if (supcustList.Count == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Used when the caller gives no sort; sheet then item keeps the lines of one sheet
        /// together.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sheet_no asc,item_no asc";
        }
    }

    /// <summary>
    /// 采购明细汇总查询DTO
    /// </summary>
    public class RptPurchaseDetailQueryDTO : BaseReportDTO
    {
        public string sheet_no { set; get; }
        public string item_clsno { set; get; }
        public string item_clsname { set; get; }
        public string branch_no { set; get; }
        public string branch_name { set; get; }
        public string item_no { set; get; }
        public string item_name { set; get; }
        public string item_subno { set; get; }
        public string item_barcode { set; get; }
        public string brand_name { set; get; }
        public string item_size { set; get; }
        public string unit_no { set; get; }
        public decimal? in_qty { set; get; }
        public decimal? in_large_qty { set; get; }
        public decimal? in_price { set; get; }       
        public decimal? in_amt { set; get; }
        public decimal? ret_qty { set; get; }
        public decimal? ret_large_qty { set; get; }
        public decimal? ret_price { set; get; }
        public decimal? ret_amt { set; get; }
        public decimal? give_qty { set; get; }
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public DateTime? oper_date { set; get; }
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public DateTime? work_date { set; get; }
        public string memo { set; get; }
        public string sheetMemo { set; get; }
        public string pro_code1 { set; get; }
        public string pro_code2 { set; get; }
        public string pro_code3 { set; get; }
        public string pro_code4 { set; get; }
        public string season_name { set; get; }
        public string year_no { set; get; }
        public string color_name { set; get; }
        public string size_name { set; get; }

        public string supcust_no { set; get; }     
        public string sup_name { set; get; }
      
    }

}
