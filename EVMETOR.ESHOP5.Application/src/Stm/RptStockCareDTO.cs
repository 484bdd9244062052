using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// One row of the stock care report, holding a branch, an item, its dates, stock quantity and
    /// supplier codes. Only produce_date and valid_date go through EvmetorDateTimeYMDConverter.
    /// rest_days is a non-nullable int, so a row that never sets it reads 0, the same as zero days
    /// left, while count_day stays null in that case. is_expired and tips_level are strings, not
    /// flags or numbers.
    /// </summary>
    public class RptStockCareDTO : BaseReportDTO
    {

        /// <summary>
        /// 门店编码 stock_list.branch_No
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称 vi_branch_base.branch_Name
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 商品条码
        /// </summary>
        public string item_barcode { get; set; }
        /// <summary>
        /// 生产日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? produce_date { get; set; }
        /// <summary>
        /// 有效期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { get; set; }

        /// <summary>
        /// 库存数量
        /// </summary>
        public decimal? stock_qty { get; set; }
        /// <summary>
        /// 距离天数
        /// </summary>
        public int? count_day { get; set; }
        /// <summary>
        /// 是否过期
        /// </summary>
        public string is_expired { get; set; }
        /// <summary>
        /// 预警等级
        /// </summary>
        public string tips_level { get; set; }

        /// <summary>
        /// 供应商1
        /// </summary>
        public string pro_code1 { get; set; }
        /// <summary>
        /// 供应商2
        /// </summary>
        public string pro_code2 { get; set; }
        /// <summary>
        /// 供应商3
        /// </summary>
        public string pro_code3 { get; set; }
        /// <summary>
        /// 供应商4
        /// </summary>
        public string pro_code4 { get; set; }
        /// <summary>
        /// 供应商5
        /// </summary>
        public string pro_code5 { get; set; }
        /// <summary>
        /// 供应商6
        /// </summary>
        public string pro_code6 { get; set; }

        /// <summary>
        /// 有效天数
        /// </summary>
        public decimal? valid_days { get; set; }

        /// <summary>
        /// 剩余天数
        /// </summary>
        public int rest_days { get; set; }

    }
}
