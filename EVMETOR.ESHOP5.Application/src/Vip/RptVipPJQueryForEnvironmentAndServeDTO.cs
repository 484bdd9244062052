using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
   /// <summary>
   /// The two score fields hold the star labels built by the SQL query, not numbers, and are empty
   /// when no score was given.
   /// </summary>
   public class RptVipPJQueryForEnvironmentAndServeDTO : BaseReportDTO
    {
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 销售员
        /// </summary>
        public string sale_man { get; set; }
        /// <summary>
        /// 销售员名字
        /// </summary>
        public string sale_man_name { get; set; }
        /// <summary>
        /// 订单号
        /// </summary>
        public string orderno { get; set; }
        /// <summary>
        /// 下单日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime order_date { get; set; }
        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        ///门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 服务评价
        /// </summary>
        public string score_sve { get; set; }
        /// <summary>
        /// 环境评价
        /// </summary>
        public string score_env { get; set; }
        /// <summary>
        /// 评论内容
        /// </summary>
        public string adultscontent { get; set; }
        /// <summary>
        /// 操作日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime oper_date { get; set; }
        /// <summary>
        /// 操作人
        /// </summary>
        public string oper_man { get; set; }
        /// <summary>
        /// 操作人电话
        /// </summary>
        public string opertel { get; set; }
    }
}
