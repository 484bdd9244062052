using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Purchase detail report. The query itself comes from the base class here, so parameter names
    /// below must match what that query references.
    /// </summary>
    public class RptVipCanDetailAppService : BaseReportAppService<RptVipCanDetailDTO>
    {

        IVipSettingService _sysVipSet;
        public RptVipCanDetailAppService()
        {
             _sysVipSet = new EVMETOR.ESHOP5.Domain.Vip.Implement.VipSettingService();
        }
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(discount_amt) AS discount_amt";
        }

        /// <summary>
        /// Every filter is a prefix match made by appending "%", except the two dates.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The key must hold a parseable date, or ToObject throws. A null token falls back
                // to 1900-01-01.
                DateTime? bdate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime begindate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (bdate.HasValue)
                {
                    begindate = bdate.Value;
                }

                paras.Add(new SqlParameter("@beginDate", begindate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? edate = conditions["endDate"].ToObject<DateTime?>();
                // 9999-01-01 is used only when the token converts to null.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (edate.HasValue)
                {
                    // An end date of today or later is replaced by the passed-in time when one is
                    // given, so rows after that moment are excluded. Otherwise the end becomes
                    // 23:59:59 of that day. Example: 2024-03-05 becomes 2024-03-05 23:59:59.
                    if (DateTime.Compare(edate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = edate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                paras.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }

            return paras;
        }

        /// <summary>
        /// Sorts by card_id only, so rows within one card have no fixed order.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return @"card_id";
        }
    }
    /// <summary>
    /// Row shape for the purchase detail report. Property names must match the query's columns.
    /// </summary>
    public class RptVipCanDetailDTO : BaseReportDTO
    {
        public string card_id { get; set; }

        public string card_no { get; set; }

        public string branch_no { get; set; }
       
        public string branch_name { get; set; }

        public string flow_no { get; set; }

        public string item_no { get; set; }

        public string item_name { get; set; }

        public string item_barcode { get; set; }

        public string produce_date { get; set; }

        public string valid_date { get; set; }

        public decimal? source_price { get; set; }

        public decimal? sale_price { get; set; }

        public decimal? sale_qty { get; set; }


        public decimal? sale_amt { get; set; }

        public decimal? discount_amt { get; set; }

        /// <summary>
        /// Serialised with the application's own date converter rather than the default format.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        public string item_clsname { get; set; }

        public string item_brandname { get; set; }

    }
}
