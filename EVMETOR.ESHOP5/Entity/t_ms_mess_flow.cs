using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_ms_mess_flow : BaseEntity
    {
        [Key, Column(Order = 0)]
        public string card_id { get; set; }
        [Key, Column(Order = 1)]
        public DateTime oper_date { get; set; }
        public string cust_name { get; set; }
        public string memo { get; set; }
        public string mess { get; set; }
        public string mobile { get; set; }
        public string oper_id { get; set; }
        public string region { get; set; }
        public DateTime? send_date { get; set; }
    }
}
