namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// All fields are independent strings; nothing here ties item_barcode to item_no or id.
    /// </summary>
    public class ItemBarcodeZMDTO
    {
        public string id { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_barcode { get; set; }
        public string color_name { get; set; }
        public string size_name { get; set; }

    }
}
