using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// 条码表列表显示DTO
    /// </summary>
   public class ItemBarcodeDTO: BaseEntityDTO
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

    }
}
