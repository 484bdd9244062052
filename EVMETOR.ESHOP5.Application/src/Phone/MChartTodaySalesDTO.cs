/*
 * Adds sum_amt, which totals six amount properties and counts each null as 0, so it never returns
 * null: sale_amt 10 with only qb_amt 5 set gives 15.
 */
using EVMETOR.ESHOP5.Application.Core;


namespace EVMETOR.ESHOP5.Application.Phone
{
    public partial class MChartTodaySalesDTO : BasePhoneReportDTO
    {
        public decimal? sum_amt { 
            get 
            {
                return (sale_amt.HasValue ? sale_amt.Value : 0) +
                    (profit_amt.HasValue ? profit_amt.Value : 0) +
                    (czcz_amt.HasValue ? czcz_amt.Value : 0) +
                    (xmcz_amt.HasValue ? xmcz_amt.Value : 0) +
                    (qb_amt.HasValue ? qb_amt.Value : 0) +
                    (jc_amt.HasValue ? jc_amt.Value : 0);
            } 
        }
     

 
     
  
    }
}
