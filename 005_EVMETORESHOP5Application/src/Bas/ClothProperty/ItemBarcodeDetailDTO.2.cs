using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// Detail view of a barcode. color_name and size_name are filled through the colour and size
    /// joins, so they are present only when both codes exist.
    /// </summary>
    public class ItemBarcodeDetailDTO : BaseEntityDTO
    {
        /// <summary>
        /// 货号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品条码
        /// </summary>
        public string item_barcode { get; set; }
        /// <summary>
        /// 颜色ID
        /// </summary>
        public string color_id { get; set; }

        /// <summary>
        /// 尺码ID
        /// </summary>
        public string size_id { get; set; }

        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime? modify_date { get; set; }


        /// <summary>
        /// 颜色
        /// </summary>
        public string color_name { get; set; }

        /// <summary>
        /// 尺码
        /// </summary>
        public string size_name { get; set; }
    }
}
