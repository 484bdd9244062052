/*
 * A row of the store-by-item direct-delivery report, giving the receiving and delivering stores,
 * item identity and classification, ten nullable totals, and six code strings.
 */
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.ComponentModel.DataAnnotations;
using EVMETOR.ESHOP5.Infrastructure;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// Non-partial, so all of its properties are declared here.
    /// </summary>
    public class RptDirectDeliveryQueryItemBranchDTO : BaseReportDTO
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
        /// This is the item code. The report service's item_no filter is a prefix match against it.
        /// </summary>
        public string item_no { get; set; }


        public string item_name { get; set; }


        public string item_subno { get; set; }


        /// <summary>
        /// The category code and name pair, filtered by prefix through item_clsno.
        /// </summary>
        public string item_clsno { get; set; }


        public string item_clsname { get; set; }


        /// <summary>
        /// The brand code and name pair, filtered by prefix through item_brand.
        /// </summary>
        public string item_brand { get; set; }


        public string item_brandname { get; set; }


        public string item_size { get; set; }


        public string unit_no { get; set; }


        /// <summary>
        /// This and the nine decimals below take their names from the ten SUM aliases of the
        /// store-by-item report service. Any of them may be null.
        /// </summary>
        public decimal? sale_total { get; set; }

        public decimal? mosale_total { get; set; }

        public decimal? misale_total { get; set; }

        public decimal? mo_qty { get; set; }

        public decimal? mo_amt { get; set; }

        public decimal? notax_mo_amt { get; set; }

        public decimal? mi_qty { get; set; }

        public decimal? mi_amt { get; set; }

        public decimal? notax_mi_amt { get; set; }

        public decimal? tax_amt { get; set; }

        /// <summary>
        /// There are six string properties, pro_code1 to pro_code6, with no attributes or
        /// converters.
        /// </summary>
        public string pro_code1 { get; set; }

        public string pro_code2 { get; set; }

        public string pro_code3 { get; set; }

        public string pro_code4 { get; set; }

        public string pro_code5 { get; set; }

        public string pro_code6 { get; set; }
    }
}
