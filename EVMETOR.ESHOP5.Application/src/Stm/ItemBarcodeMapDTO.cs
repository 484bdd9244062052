namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 商品与其子码的对应
    /// </summary>
    public class ItemBarcodeMapDTO
    {
        public string item_no { get; set; }
        public string item_barcode { get; set; }
    }
}
