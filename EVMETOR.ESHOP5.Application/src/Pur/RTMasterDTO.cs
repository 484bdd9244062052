using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 进货退出单-主表对象DTO
    /// </summary>
    public class RTMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>
        /// 供应商编码
        /// </summary>
        public string sup_no { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 仓库编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 仓库名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 付款日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? pay_date { get; set; }

        /// <summary>
        /// 有效期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }

        /// <summary>
        /// 采购员编号
        /// </summary>
        public string order_man { get; set; }

        /// <summary>
        /// 采购员名称
        /// </summary>
        public string order_manName { get; set; }

        /// <summary>
        /// 销售方式
        /// </summary>
        public string sale_way { get; set; }

        /// <summary>
        /// 凭证号(订单号)
        /// </summary>
        public string voucher_no { get; set; }

        /// <summary>
        /// 是否终止
        /// </summary>
        public bool isStop { get; set; }
    }
}
