using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_sys_operator : BaseEntity
    {
        [Key]
        public string oper_id { get; set; }
        public string branch_no { get; set; }
        public string cashier_flag { get; set; }
        public string data_grant { get; set; }
        public string home_data_flag { get; set; }
        public string oper_name { get; set; }
        public string oper_status { get; set; }
        public string sopen_flag { get; set; }
        public string check01 { get; set; }
        public string contral_center { get; set; }
        public decimal? price_grant { get; set; }
        public string Decision_Flag { get; set; }
        public string area_no { get; set; }
        public string audit_flag { get; set; }
        public string mobile { get; set; }
        public string openid { get; set; }
        public string other_stock_flag { get; set; }
        public string stock_flag { get; set; }
        public string get_licesence_flag { get; set; }
    }
}
