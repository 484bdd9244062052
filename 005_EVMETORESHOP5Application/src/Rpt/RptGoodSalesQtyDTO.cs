using System; using System.Collections.Generic; using System.Linq; using System.Text;
using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.Rpt {
    /// <summary>
    /// Row shape of the goods sales quantity report. Its fields match the columns summed and sorted
    /// in RptGoodSalesQtyAppService.
    /// </summary>
    public class RptGoodSalesQtyDTO : BaseReportDTO {
                   public string branch_no{get;set;}
         public string item_no{get;set;}
         public string item_name{get;set;}
         public string item_subno{get;set;}
         public string item_brandname{get;set;}
         public decimal?  sale_qty{get;set;}
         public decimal?  sale_amt{get;set;}
         public decimal?  avg_costamt{get;set;}
         public decimal?  avg_profitamt{get;set;}
         public decimal?  avg_rate{get;set;}
         public decimal?  avg_saleprice{get;set;}

         public string item_clsname{get;set;}
         public string p_item_clsno{get;set;}
         public string p_item_clsname{get;set;}
         /// <summary>
         /// Summed together with sale_qty in the report totals.
         /// </summary>
         public decimal?  stock_qty{get;set;}
         public string brand_name{get;set;}
         public string pro_code1{get;set;}
         public string pro_code2{get;set;}
         public string pro_code3{get;set;}
         public string pro_code4 { get; set; }
         public string pro_code5 { get; set; }
         public string pro_code6 { get; set; }





         public string item_size { get; set; }
         public string unit_no { get; set; }
         public string main_sup { get; set; }
         public string year_no { get; set; }
         public string season_no { get; set; }
         public string season_name { get; set; }
         public string build_date { get; set; }
	}
}
