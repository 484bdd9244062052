using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 直配单明细查询报表行
    /// </summary>
    public class RptDirectDeliveryDetailQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// Code of the supplying store, as named by the d_ prefix in the other report rows; it
        /// pairs with d_branch_name.
        /// </summary>
        public string d_branch_no { get; set; }

        public string d_branch_name { get; set; }

        /// <summary>
        /// 单据号
        /// </summary>
        public string sheet_no { get; set; }

        public string voucher_no { get; set; }

        public string item_no { get; set; }

        public string item_name { get; set; }

        public string item_subno { get; set; }

        /// <summary>
        /// Held as a string, not a DateTime, so it is passed through exactly as the query returns
        /// it.
        /// </summary>
        public string produce_date { get; set; }

        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public string item_brand { get; set; }

        public string item_brandname { get; set; }

        public string item_size { get; set; }

        public string unit_no { get; set; }

        /// <summary>
        /// do_ and di_ fields are nullable so a detail row can carry a missing quantity or amount
        /// as null rather than zero.
        /// </summary>
        public decimal? do_qty { get; set; }

        public decimal? dolarge_qty { get; set; }

        public decimal? do_amt { get; set; }

        public decimal? di_qty { get; set; }

        public decimal? dilarge_qty { get; set; }

        public decimal? di_amt { get; set; }

        public decimal? valid_price { get; set; }

        public decimal? sale_price { get; set; }

        public decimal? saleTotal { get; set; }

        public decimal? tax { get; set; }

        public string oper_id { get; set; }

        public string oper_name { get; set; }

        /// <summary>
        /// Serialized with the project's own date converter rather than the Newtonsoft default, so
        /// the JSON date format here follows that converter.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        public string pro_code1 { get; set; }

        public string pro_code2 { get; set; }

        public string pro_code3 { get; set; }

        public string pro_code4 { get; set; }

        public string pro_code5 { get; set; }

        public string pro_code6 { get; set; }

        public string memo { get; set; }

        public string item_barcode { get; set; }

        public string color_id { get; set; }

        public string size_id { get; set; }

        public string color_name { get; set; }

        public string size_name { get; set; }

        public string year_no { get; set; }

        public string season_no { get; set; }

        public string season_name { get; set; }
    }
}
