using Newtonsoft.Json;
using System;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using Evmetor.Common.Attributes;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// One item line of a member sale with branch, item, colour, size, season, prices, cashier,
    /// salesperson and member contact details.
    /// </summary>
    public class RptVipSaleQueryItemDetailDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string flow_no { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string item_brandname { get; set; }
        public string item_clsname { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_barcode { get; set; }
        public string color_id { get; set; }
        public string size_id { get; set; }
        public string color_name { get; set; }
        public string size_name { get; set; }
        public string year_no { get; set; }
        public string season_no { get; set; }
        public string season_name { get; set; }
        public string produce_date { get; set; }
        public string valid_date { get; set; }
        public decimal? source_price { get; set; }
        public decimal? sale_price { get; set; }
        /// <summary>
        /// Named sale_qnty to match the SUM column in the detail service; renaming one breaks the
        /// total.
        /// </summary>
        public decimal? sale_qnty { get; set; }
        public decimal? sale_money { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        public string sale_man { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? birthday { get; set; }
        public string vip_add { get; set; }
        public string vip_tel { get; set; }
        public string mobile { get; set; }
        public string oper_name1 { get; set; }
        public string card_issuer_branch_name { get; set; }
        public string sale_name { get; set; }
    }
}
