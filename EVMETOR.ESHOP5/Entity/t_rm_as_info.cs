using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_as_info : BaseEntity
    {
        [Key, Column(Order = 0)]
        public string flow_no { get; set; }
        [Key, Column(Order = 1)]
        public string item_barcode { get; set; }
        public decimal? as_amt { get; set; }
        public DateTime? as_date { get; set; }
        public string as_info { get; set; }
        public string as_oper { get; set; }
        public string as_tel { get; set; }
        public string code_id { get; set; }
        public string item_no { get; set; }
        public string memo { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
    }
}
