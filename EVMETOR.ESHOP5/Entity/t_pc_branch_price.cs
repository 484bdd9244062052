using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_pc_branch_price : BaseEntity
    {
        [Key, Column(Order = 0)]
        public string branch_no { get; set; }
        [Key, Column(Order = 1)]
        public string item_no { get; set; }
        public string counter_id { get; set; }
        public DateTime? begin_date { get; set; }
        public decimal? inter_price { get; set; }
        public string sale_flag { get; set; }
        public string supcust_no { get; set; }
    }
}
