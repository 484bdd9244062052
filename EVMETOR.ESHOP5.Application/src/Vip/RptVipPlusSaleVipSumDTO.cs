/*
 * Row shape for the per-member sales summary. Each property name matches a column alias in the
 * report SQL, so results fill it by name, and nullable types let missing values arrive as null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipPlusSaleVipSumDTO : BaseReportDTO
    {
        public string card_id { set; get; }
        public string card_no { set; get; }
        public string vip_name { set; get; }
        public string type_name { set; get; }
        /// <summary>
        /// Net amount, with 'B' rows already subtracted by the SQL.
        /// </summary>
        public decimal? sale_money { set; get; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))] //时间格式化
        public DateTime? birthday { set; get; }
        public string vip_add { set; get; }

        public string vip_tel { set; get; }
        public string mobile { set; get; }
        public string oper_name { set; get; }
        public string sale_name { set; get; }

        public string branch_name { set; get; }


        public int? sale_count { set; get; }
        public int? day_notconsume { set; get; }
        public DateTime? oper_date { set; get; }
    }
}
