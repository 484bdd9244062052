/*
 * Holds row fields for the goods sales quantity report. stock_qty receives the SUM(stock_qty)
 * alias from RptGoodSalesQtyAppService's sum fragment, while year, season and build date are plain
 * strings.
 */
using System; using System.Collections.Generic; using System.Linq; using System.Text;
using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.Rpt {
    public partial class RptGoodSalesQtyDTO : BaseReportDTO {

         public decimal?  stock_qty{get;set;}
         public string pro_code1{get;set;}
         public string pro_code2{get;set;}
         public string pro_code3{get;set;}
         public string pro_code4 { get; set; }
         public string pro_code5 { get; set; }
         public string pro_code6 { get; set; }





         public string year_no { get; set; }
         public string season_no { get; set; }
         public string season_name { get; set; }
         public string build_date { get; set; }
	}
}
