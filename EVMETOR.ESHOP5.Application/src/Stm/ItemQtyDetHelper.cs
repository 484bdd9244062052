using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 盘点单已有明细的商品与数量(按 flow_id)
    /// </summary>
    public class ItemQtyDetHelper
    {
        public decimal flow_id { get; set; }
        public String item_no { get; set; }
        public Nullable<Decimal> real_qty { get; set; }
    }

    /// <summary>
    /// 商品编号与其子码的一对
    /// </summary>
    public class ItemBarcodePair<TItemNo, TBarcode>
    {
        public ItemBarcodePair(TItemNo itemNo, TBarcode itemBarcode)
        {
            item_no = itemNo;
            item_barcode = itemBarcode;
        }

        public TItemNo item_no { get; set; }
        public TBarcode item_barcode { get; set; }
    }
}
