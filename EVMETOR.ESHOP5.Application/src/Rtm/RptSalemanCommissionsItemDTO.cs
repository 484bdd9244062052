/*
 * Holds one row of an item-level salesperson commission report. It carries store, salesperson,
 * class, item and brand codes with their names, the item's sale price, summed quantity and sale
 * money, the commission amount dpfm_amt, plus rate and dpfm_type values. It declares properties
 * only, with numeric values nullable.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSalemanCommissionsItemDTO : BaseReportDTO
    {

        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string sale_man { get; set; }

        public string sale_name { get; set; }

        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public string item_no { get; set; }

        public string item_name { get; set; }

        public decimal? sale_price { get; set; }

        public decimal? sale_qty { get; set; }

        public decimal? sale_money { get; set; }

        public decimal? dpfm_amt { get; set; }

        public decimal? rate { get; set; }

        public string dpfm_type { get; set; }

        public string item_brand { get; set; }

        public string item_brandname { get; set; }


    }
}
