using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_item_barcode_request : BaseEntity
    {
        [Key]
        public string item_barcode { get; set; }
        public string color_id { get; set; }
        public string item_no { get; set; }
        public DateTime? modify_date { get; set; }
        public string size_id { get; set; }
    }
}
