/*
 * A row of the category-level direct-delivery report, giving the receiving and delivering stores,
 * the category code and name, and seven nullable totals.
 */
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.ComponentModel.DataAnnotations;
using EVMETOR.ESHOP5.Infrastructure;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class RptDirectDeliveryQueryClassDTO : BaseReportDTO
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
        /// 配出门店编码
        /// </summary>
        public string d_branch_no { get; set; }

        /// <summary>
        /// 配出门店名称
        /// </summary>
        public string d_branch_name { get; set; }


        /// <summary>
        /// This is the category code. The category filter in the report service matches it by
        /// prefix.
        /// </summary>
        public string item_clsno { get; set; }

        public string item_clsname { get; set; }


        /// <summary>
        /// This property and the six below share their names with the seven SUM aliases returned by
        /// the category report service, and all of them may be null.
        /// </summary>
        public decimal? mo_qty { get; set; }

        public decimal? mo_amt { get; set; }

        public decimal? notax_mo_amt { get; set; }

        public decimal? mi_qty { get; set; }

        public decimal? mi_amt { get; set; }

        public decimal? notax_mi_amt { get; set; }

        public decimal? tax_amt { get; set; }
    }
}
