/*
 * Part of a report service whose rows, given the fields of RptVipCanDetailDTO, are sales lines
 * tied to VIP cards, with item, price, quantity, amount and discount. This part totals sale_qty,
 * sale_amt and discount_amt, uses card_id as the default order, and creates a VipSettingService
 * for _sysVipSet in the constructor.
 */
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
    public partial class RptVipCanDetailAppService : BaseReportAppService<RptVipCanDetailDTO>
    {

        IVipSettingService _sysVipSet;
        public RptVipCanDetailAppService()
        {
             _sysVipSet = new EVMETOR.ESHOP5.Domain.Vip.Implement.VipSettingService();
        }
        protected override string GetSumSqlString()
        {
            // These names must match the column aliases of the report's rows, which the DTO
            // properties also follow.
            return @"SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(discount_amt) AS discount_amt";
        }

        protected override string GetDefaultSort()
        {
            return @"card_id";
        }
    }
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
        /// oper_date is serialized to JSON through EvmetorDateTimeConverter, while produce_date and
        /// valid_date are plain strings.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        public string item_clsname { get; set; }

        public string item_brandname { get; set; }

    }
}
