using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 盘点单查询
    /// </summary>
    public partial class PBOrderDTO
    {
        /// <summary>
        /// Sheet number of the stock-count sheet; sheet_amt and oper_date below go through the
        /// project's own JSON converters.
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// True once the sheet has been approved.
        /// </summary>
        public bool approved { get; set; }
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 操作员
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 盘点员姓名
        /// </summary>
        public string confirm_manName { get; set; }

    }
}
