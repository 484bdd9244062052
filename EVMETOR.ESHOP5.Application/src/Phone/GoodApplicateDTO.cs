/*
 * Flat carrier for one item's identifiers, names, prices, tax and packing figures, classification,
 * supplier, season and flag fields, as plain auto-properties with no logic.
 */
namespace EVMETOR.ESHOP5.Application.Phone
{
   public  class GoodApplicateDTO
    {

       public string item_no { get; set; }
        public string item_name { get; set; }
        public string sub_no { get; set; }
        public string item_subname { get; set; }
        public string item_rem { get; set; }
        public string colorGroupID { get; set; }
        public string sizeGroupID { get; set; }
        public string combine_sta { get; set; }
        public decimal? price { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? base_price { get; set; }
        /// <summary>
        /// vip_price is a non-nullable decimal, so when unassigned it reads as 0 rather than null,
        /// unlike the neighbouring price fields.
        /// </summary>
        public decimal vip_price { get; set; }
        public string dpfm_type { get; set; }
        public decimal? return_rate { get; set; }
        public decimal? sale_min_price { get; set; }
        public decimal? trans_price { get; set; }
        /// <summary>
        /// branch_price is typed as a string, not as a decimal like the other prices.
        /// </summary>
        public string branch_price { get; set; }
        public string unit_no { get; set; }
        public string unit_code { get; set; }
        public string item_size { get; set; }
        public string pictures { get; set; }
        public string supplies_no { get; set; }
        public string supplies_name { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }

        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string status { get; set; }
        /// <summary>
        /// purchase_spec, purchase_tax, sale_tax and package_ratio are non-nullable as well, so
        /// each defaults to 0 when unset.
        /// </summary>
        public decimal purchase_spec { get; set; }
        public decimal purchase_tax { get; set; }
        public decimal sale_tax { get; set; }
        public int package_ratio { get; set; }
        /// <summary>
        /// sale_flag and the other flag fields are held as strings, not booleans.
        /// </summary>
        public string sale_flag { get; set; }
        /// <summary>
        /// po_cycle is a nullable short, so it can be null and cannot hold values beyond the short
        /// range.
        /// </summary>
        public short? po_cycle { get; set; }
        public string stock_type { get; set; }
        public string app_branch_no { get; set; }
        public string measure_flag { get; set; }
        public string product_area { get; set; }
        public string item_barcodes { get; set; }
        public string item_sup_flag { get; set; }
        public string sup_rate { get; set; }
        public string isStock { get; set; }
        public string code_order { get; set; }
        public string year_no { get; set; }
        public string season_no { get; set; }
        public string season_name { get; set; }
        public string en_dis { get; set; }
        public string change_price { get; set; }
        public string en_gift { get; set; }
        public string vip_acc_flag { get; set; }
        public string promote_flag { get; set; }
        public string safe_standard { get; set; }
        public string exec_standard { get; set; }
        public decimal? scheme_price { get; set; }

    }
}
