/*
 * Carries one charge detail row: its charge code, display name, amount and remark.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 收款单明细
    /// </summary>
    public class RCDetailDTO : BaseSheetDetailDTO
    {
        public string charge_no { get; set; }

        public string charge_name { get; set; }

        public decimal? sub_amt { get; set; }

        public string remark { get; set; }


    }
}
