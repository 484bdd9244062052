/*
 * Extends the detail DTO with a retail total kept apart from the cost amount, a discount rate, and
 * barcode, stock and location fields. The two decimal fields are written through
 * EvmetorDecimalConverter in JSON.
 */
using System;

using Newtonsoft.Json;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class JODetailDTO: BaseBusinessDetailDTO
    {
        #region 成本价与零售价分开

        /// <summary>
        /// CompletePriceInfoForPos sets this to real_qty times sale_price, separately from the
        /// cost-based sub_amt.
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_total { get; set; }//零售金额
        #endregion

        /// <summary>
        /// 折扣率(%)
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? avg_rate { get; set; }

        #region  2020-12-12 增加字段
        /// <summary> 品码条码 </summary>
        public string item_barcode { get; set; }
        /// <summary> 库存分布 </summary>
        public string stock_type { get; set; }
        /// <summary> 其他部门库存 </summary>
        public decimal? other_stock { get; set; }
        /// <summary> 库位信息 </summary>
        public string product_area { get; set; }
        #endregion
    }
}
