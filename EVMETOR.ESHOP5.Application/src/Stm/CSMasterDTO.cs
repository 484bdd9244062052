using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 调价单主单DTO
    /// </summary>
    public class CSMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>
        /// 无单停用
        /// </summary>
        public bool? isStop { get; set; }
        /// <summary>
        /// 机构编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 机构名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 建单人
        /// </summary>
        public string order_man { get; set; }
        /// <summary>
        /// 建单人名称
        /// </summary>
        public string order_manName { get; set; }
        /// <summary>
        /// 有效期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }
        /// <summary>
        /// 生产日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? produce_date { get; set; }
        /// <summary>
        /// 商品条码
        /// </summary>
        public string item_barcode { get; set; }
        /// <summary>
        /// 批号
        /// </summary>
        public string db_no { get; set; }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal? qty { get; set; }
        /// <summary>
        /// 价格
        /// </summary>
        public decimal? price { get; set; }
        /// <summary>
        /// 确认标识
        /// </summary>
        public string confirmFlag { get; set; }
        /// <summary>
        /// 审批状态
        /// </summary>
        public string audit_status { get; set; }
        /// <summary>
        /// 多条码组合
        /// </summary>
        public List<BarcodeDTO> barcode_group { get; set; }

        public string stock_type { get; set; }
    }
}
