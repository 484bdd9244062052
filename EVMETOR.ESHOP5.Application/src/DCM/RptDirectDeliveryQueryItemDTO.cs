/*
 * A row of the item-level direct-delivery report. It carries store codes and names, the item code,
 * a sale total and a quantity total, six code strings, and a children list of
 * RptDirectDeliveryDetailQueryDTO rows.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.ComponentModel.DataAnnotations;
using EVMETOR.ESHOP5.Infrastructure;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class RptDirectDeliveryQueryItemDTO : BaseReportDTO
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
        /// 操作的数据
        /// </summary>
        public List<RptDirectDeliveryDetailQueryDTO> children { get; set; }


        /// <summary>
        /// sale_total and mo_qty share their names with two of the ten SUM aliases returned by the
        /// item report service.
        /// </summary>
        public decimal? sale_total { get; set; }

        public decimal? mo_qty { get; set; }

        /// <summary>
        /// item_no is the column the item report service names as its default ordering.
        /// </summary>
        public string item_no { get; set; }









        /// <summary>
        /// pro_code1 to pro_code6 are six plain string properties with no attributes or converters.
        /// </summary>
        public string pro_code1 { get; set; }

        public string pro_code2 { get; set; }

        public string pro_code3 { get; set; }

        public string pro_code4 { get; set; }

        public string pro_code5 { get; set; }

        public string pro_code6 { get; set; }

    }
}
