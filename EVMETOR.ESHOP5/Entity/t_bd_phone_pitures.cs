using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_phone_pitures : BaseEntity
    {
        [Key]
        public string Id { get; set; }
        public string position { get; set; }
        public int sort { get; set; }
        public string name { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public string pitures_path { get; set; }
    }
}
