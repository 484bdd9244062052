/*
 * Holds one row of a per-class salesperson commission report: store, salesperson and item class
 * codes with their names, plus summed quantity, sale money and the commission amount dpfm_amt. It
 * declares properties only.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSalemanCommissionsClassDTO : BaseReportDTO
    {

        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string sale_man { get; set; }

        public string sale_name { get; set; }

        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public decimal? sale_qty { get; set; }

        public decimal? sale_money { get; set; }

        public decimal? dpfm_amt { get; set; }


    }
}
