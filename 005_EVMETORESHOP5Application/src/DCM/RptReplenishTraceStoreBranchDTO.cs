using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// Property names follow the column aliases of the branch summary query; trans_no is selected
    /// there but has no property. That query wraps every sum in isnull, so it returns 0 rather than
    /// null.
    /// </summary>
    public class RptReplenishTraceStoreBranchDTO:BaseReportDTO
	{
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string d_branch_no { get; set; }
        public string d_branch_name { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? real_amt { get; set; }
        public decimal? order_qty { get; set; }
        public decimal? order_amt { get; set; }
        public decimal? tax_amt { get; set; }
	}
    /// <summary>
    /// One row per request line of the item detail query. produce_date is text, either yyyy-mm-dd
    /// or '' when there is no date. pro_code1 to pro_code6 hold code names, not codes.
    /// </summary>
    public class RptReplenishTraceStoreItemDetailDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string d_branch_no { get; set; }
        public string d_branch_name { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_subno { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_size { get; set; }
        public string item_brand { get; set; }
        public string brand_name { get; set; }
        public decimal? price { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? sub_amt { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? stock_qty { get; set; }  
        public decimal? y_stock_qty { get; set; }
          public string produce_date { get; set; }
        public string item_barcode { get; set; }
        public string main_supcust { get; set; }
        public string pro_code1{ get; set; }
        public string pro_code2{ get; set; }      
        public string pro_code3{ get; set; }
        public string pro_code4{ get; set; }
        public string pro_code5{ get; set; }
        public string pro_code6{ get; set; }
        public string unit_no { get; set; }
        public string sheet_no { get; set; }

        public string memo { get; set; }
        public decimal? last_inprice { get; set; }
    } 
}
