/*
 * Report row holding branch_name, sheet_no, order_status and supcust_no, plus nullable qty and
 * sheet_amt decimals.
 */
namespace EVMETOR.ESHOP5.Application.Phone
{
    #region using


    using EVMETOR.ESHOP5.Application.Core;
    #endregion using

    public class RptWsmOrderStatusDTO : BasePhoneReportDTO
    {
        public string branch_name { get; set; }
        public string sheet_no { get; set; }
        public string order_status { get; set; }  
        public decimal? qty { get; set; }
        public decimal? sheet_amt { get; set; }
        public string supcust_no { get; set; }
    }
}
