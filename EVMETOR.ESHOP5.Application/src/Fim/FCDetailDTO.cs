/*
 * Carries one charge line; its sub_amt mirrors the entity field that the service totals into
 * sheet_amt.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class FCDetailDTO : BaseSheetDetailDTO
    {
        public string charge_no { get; set; }
        public string charge_name { get; set; }
        public decimal? sub_amt { get; set; }
        public string remark { get; set; }
    }
}
