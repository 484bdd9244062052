using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 查询sp传参实体
    /// </summary>
    public class BaseSelectStoredsSheetDTO
    {
        /// <summary>
        /// 0 未传 1未审核 2已审核 3已终止
        /// </summary>
        public string order_status { get; set; }

        /// <summary>
        /// 目前仅营销回购活动查询有使用单据单号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 操作日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 操作员代码
        /// </summary>
        public string oper_id { get; set; }
    }
}
