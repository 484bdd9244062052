/*
 * Plain record of the fields of one supcust entry, not derived from the phone report base type.
 * Most fields are strings. credit_amt, backup_amt and po_cycle are nullable.
 */
namespace EVMETOR.ESHOP5.Application.Phone
{
    public class SupcustDTO
    {
        public string supcust_no { get; set; }
        public string sup_name { get; set; }
        public string sup_man { get; set; }
        public string mobile { get; set; }
        public string sup_tel { get; set; }
        public string sale_way { get; set; }
        public decimal? credit_amt { get; set; }
        public decimal discount { get; set; }
        public decimal? backup_amt { get; set; }
        public string check_out_flag { get; set; }
        public string acc_level { get; set; }
        public string oper_id { get; set; }
        public string supcust_clsno { get; set; }
        public int? po_cycle { get; set; }
        public string sup_acct_back { get; set; }
        public string sup_acct_no { get; set; }
        public string shopcard { get; set; }
        public string sup_type { get; set; }
        public string sup_tax_no { get; set; }
        public string sup_acct_name { get; set; }
        public string pay_flag { get; set; }
        public string order_flag { get; set; }
        /// <summary>
        /// check_out_date and check_out_day are plain ints, and discount is a plain decimal, unlike
        /// the nullable amounts and po_cycle.
        /// </summary>
        public int check_out_date { get; set; }
        public int check_out_day { get; set; }
        public string branch_grant { get; set; }
        public string supcust_flag { get; set; }
        public string trans_flag { get; set; }
        public string sub_no { get; set; }
    }
}
