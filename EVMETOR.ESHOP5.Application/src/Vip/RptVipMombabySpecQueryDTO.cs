using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 孕婴童特殊信息报表DTO
    /// </summary>
    public class RptVipMombabySpecQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// 卡号
        /// </summary>
        public string card_id { get; set; }

        /// <summary>
        /// 手机号
        /// </summary>
        public string mobile { get; set; }

        /// <summary>
        /// 卡号
        /// </summary>
        public string card_no { get; set; }

        /// <summary>
        /// 类别
        /// </summary>
        public string card_type { get; set; }

        /// <summary>
        /// 专柜
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 会员名称
        /// </summary>
        public string vip_name { get; set; }

        /// <summary>
        /// 宝宝姓名
        /// </summary>
        public string baby_name { get; set; }

        /// <summary>
        /// 宝宝姓名助记符
        /// </summary>
        public string baby_ZJM { get; set; }

        /// <summary>
        /// 性别
        /// </summary>
        public string baby_sex { get; set; }

        /// <summary>
        /// 出生日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? baby_birthday { get; set; }

        /// <summary>
        /// 年龄
        /// </summary>
        public int? baby_age { get; set; }

        /// <summary>
        /// 使用尿不湿品牌
        /// </summary>
        public string diaper_brand { get; set; }

        /// <summary>
        /// 第一品牌奶粉
        /// </summary>
        public string first_milk { get; set; }

        /// <summary>
        /// 第二品牌奶粉
        /// </summary>
        public string second_milk { get; set; }

        /// <summary>
        /// 第三品牌奶粉
        /// </summary>
        public string third_milk { get; set; }

        /// <summary>
        /// 预产期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? pre_birthdate { get; set; }

        /// <summary>
        /// 宝宝累计车新
        /// </summary>
        public decimal? now_acc { get; set; }
    }
}
