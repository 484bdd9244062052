using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员消费汇总
    /// </summary>
    public partial class RptVipSaleQueryVipSumDTO : BaseReportDTO
    {
        #region 列属性
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 持卡人姓名
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 卡种名称
        /// </summary>
        public string type_name { get; set; }
        /// <summary>
        /// 会员生日
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? birthday { get; set; }

        /// <summary>
        /// 联系地址
        /// </summary>
        public string vip_add { get; set; }
        /// <summary>
        /// 固定电话
        /// </summary>
        public string vip_tel { get; set; }
        /// <summary>
        /// 移动电话
        /// </summary>
        public string mobile { get; set; }
        /// <summary>
        /// 经办人
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 销售员
        /// </summary>
        public string sale_name { get; set; }
        /// <summary>
        /// 所属门店
        /// </summary>
        public string branch_name { get; set; }
        #endregion
    }
}
