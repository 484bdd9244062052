/*
 * Describes one row of the goods sales profit report: item, brand, unit and season descriptors are
 * kept as strings, and sales quantity, amount, cost, profit, rate and price figures are kept as
 * nullable decimals.
 */
using EVMETOR.ESHOP5.Application.Core;
using System; using System.Collections.Generic; using System.Linq; using System.Text;
namespace EVMETOR.ESHOP5.Application.Rpt {
    public partial class RptGoodSalesProfitDTO : BaseReportDTO {
                   public string branch_no{get;set;}
         public string item_no{get;set;}
         public string item_name{get;set;}
         public string item_subno{get;set;}
         public string item_brand{get;set;}
         /// <summary>
         /// The figures are decimal?, so a row with no value can hold null rather than a zero.
         /// </summary>
         public decimal?  sale_qty{get;set;}
         public decimal?  sale_amt{get;set;}
         public decimal?  avg_costamt{get;set;}
         public decimal?  avg_profitamt{get;set;}
         public decimal?  avg_rate{get;set;}
         public decimal?  avg_saleprice{get;set;}

         public string item_clsno{get;set;}

         public string brand_name { get; set; }
         public string unit_no { get; set; }
         public string year_no { get; set; }
         public string season_no { get; set; }
         public string season_name { get; set; }
         /// <summary>
         /// build_date is a plain string, so no date parsing or formatting happens in this class.
         /// </summary>
         public string build_date { get; set; }
	}
}
