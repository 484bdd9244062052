/*
 * Pairs one barcode string with a color id and a size id.
 */
namespace EVMETOR.ESHOP5.Application.Phone
{
   public class ItemBarcode
    {

       public string Item_barcode { get; set; }
       public string Color_id { get; set; }
       public string Size_id { get; set; }
    }
}
