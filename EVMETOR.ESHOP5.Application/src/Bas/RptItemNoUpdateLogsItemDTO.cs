using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// This is one row shape for all three change-log reports. In the supplier-code report,
    /// item_name holds the supplier name. Property names must match the SQL column aliases for
    /// mapping.
    /// </summary>
    public class RptItemNoUpdateLogsItemDTO : BaseReportDTO
    {
        /// <summary>
        /// 旧编号
        /// </summary>
        public string old_itemno { get; set; }
        /// <summary>
        /// 新编号
        /// </summary>
        public string new_itemno { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 操作员编码
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 操作员姓名
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 操作
        /// </summary>
        public string flag { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }
}
