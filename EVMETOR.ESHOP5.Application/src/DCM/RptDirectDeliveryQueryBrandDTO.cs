/*
 * A row of the brand-level direct-delivery report, giving the receiving and delivering stores, the
 * brand code and name, and the quantity total.
 */
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.ComponentModel.DataAnnotations;
using EVMETOR.ESHOP5.Infrastructure;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class RptDirectDeliveryQueryBrandDTO : BaseReportDTO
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
        /// 品牌编码
        /// </summary>
        public string item_brand { get; set; }        

        /// <summary>
        /// The brand name is paired with the item_brand code above.
        /// </summary>
        public string item_brandname { get; set; }

        /// <summary>
        /// Nullable decimal that shares its name with the mo_qty SUM alias of the brand report
        /// service.
        /// </summary>
        public decimal? mo_qty { get; set; }

    }
}
