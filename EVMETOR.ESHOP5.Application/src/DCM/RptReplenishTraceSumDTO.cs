/*
 * Row shape of the replenishment trace summary report. Its five quantity and amount properties
 * match the aliases in the SUM list of RptReplenishTraceSumAppService, which fills these rows
 * through BaseReportAppService.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class RptReplenishTraceSumDTO:BaseReportDTO
    {
        public string item_no { get; set; }

        public string item_name { get; set; }

        public string item_subno { get; set; }
        
        /// <summary>
        /// Numbers are nullable, so a missing value stays null rather than becoming 0.
        /// </summary>
        public decimal? large_qty { get; set; }

        public decimal? real_qty { get; set; }

        public decimal? real_amt { get; set; }

        public decimal? stock_large_qty { get; set; }

        public decimal? stock_qty { get; set; }

        public string item_size { get; set; }

        public string unit_no { get; set; }

        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public string pro_code1 { get; set; }

        public string pro_code2 { get; set; }

        public string pro_code3 { get; set; }

        public string pro_code4 { get; set; }

        public string pro_code5 { get; set; }

        public string pro_code6 { get; set; }

        public string main_supcust { get; set; }

        public string sup_name { get; set; }
    }
}
