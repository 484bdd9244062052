/*
 * Row type for the per-item sheet summary. Property names match the query aliases, with nullable
 * decimals for the summed quantities and amount.
 */
namespace EVMETOR.ESHOP5.Application.Phone
{
    #region using


    using EVMETOR.ESHOP5.Application.Core;
    #endregion using

    public class RptWsmOrderItemDTO : BasePhoneReportDTO
    {
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string order_status { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? sheet_amt { get; set; }
        public decimal? unreal_qty { get; set; }
        public decimal? order_qty { get; set; }

    }
}
