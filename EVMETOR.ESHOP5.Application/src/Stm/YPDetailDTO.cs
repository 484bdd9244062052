using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 存货调拨单详情
    /// </summary>
    public class YPDetailDTO : BaseSheetDetailDTO
    {
        /// <summary>
        /// 商品(款号)
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品(花号)
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        /// 商品品名
        /// </summary>
        public string item_rem { get; set; }

        /// <summary>
        /// 商品品名
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 尺寸
        /// </summary>
        public string item_size { get; set; }

        /// <summary>
        /// 计量单位
        /// </summary>
        public string unit_no { get; set; }

        /// <summary>
        /// 订货数量
        /// </summary>
        public decimal? c_qty { get; set; }

        /// <summary>
        /// 实际验收数量
        /// </summary>
        public decimal? f_qty { get; set; }

        /// <summary>
        /// 调拨数量
        /// </summary>
        public decimal? m_qty { get; set; }

        /// <summary>
        /// 对调通知单订货数量与实际验收数量之间的差异原因
        /// </summary>
        public decimal? cf_diversity { get; set; }

        /// <summary>
        /// 原通知单订货数量与调拨数量之间的差异原因
        /// </summary>
        public decimal? m_diversity { get; set; }

        /// <summary>
        /// 商品条码
        /// </summary>
        public string item_barcode { get; set; }

        /// <summary>
        /// 出货店区代码
        /// </summary>
        public string stock_type { get; set; }

        /// <summary>
        /// 商品编码属性
        /// </summary>
        public string pro_code1 { get; set; }

        /// <summary>
        /// 商品编码属性
        /// </summary>
        public string pro_code2 { get; set; }

        /// <summary>
        /// 商品编码属性
        /// </summary>
        public string pro_code3 { get; set; }

        /// <summary>
        /// 商品编码属性
        /// </summary>
        public string pro_code4 { get; set; }

        /// <summary>
        /// 商品编码属性
        /// </summary>
        public string pro_code5 { get; set; }

        /// <summary>
        /// 商品编码属性
        /// </summary>
        public string pro_code6 { get; set; }

        /// <summary>
        /// 面料编码
        /// </summary>
        public string fabric_no { get; set; }

        /// <summary>
        /// 面料名称
        /// </summary>
        public string fabric_name { get; set; }

        /// <summary>
        /// 里料编码
        /// </summary>
        public string lining_no { get; set; }

        /// <summary>
        /// 里料名称
        /// </summary>
        public string lining_name { get; set; }

        /// <summary>
        /// 款式图片路径
        /// </summary>
        public string item_picture { get; set; }

        /// <summary>
        /// 颜色代码
        /// </summary>
        public string color_id { get; set; }


        /// <summary>
        /// 颜色名称
        /// </summary>
        public string color_name { get; set; }

        /// <summary>
        /// 尺码代码
        /// </summary>
        public string size_id { get; set; }


        /// <summary>
        /// 尺码名称
        /// </summary>
        public string size_name { get; set; }
    }
}
