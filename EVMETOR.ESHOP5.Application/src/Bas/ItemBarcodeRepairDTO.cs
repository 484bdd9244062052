/*
 * Carries an item's number, its color and size IDs and names, and its barcode, plus whatever
 * Core.BaseReportDTO adds.
 */
namespace EVMETOR.ESHOP5.Application.Bas
{
    public class ItemBarcodeRepairDTO: Core.BaseReportDTO
    {
        public string item_no { get; set; }
        public string color_id { get; set; }
        public string color_name { get; set; }
        public string size_id { get; set; }
        public string size_name { get; set; }
        public string item_barcode { get; set; }
    }
}
