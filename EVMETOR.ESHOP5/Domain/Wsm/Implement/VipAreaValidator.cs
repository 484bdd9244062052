using System.Linq;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Wsm.Implement
{
    /// <summary>
    /// 会员配送区域校验(t_wm_sheet_detail_extension)
    /// </summary>
    public class VipAreaValidator
    {
        /// <summary>会员是否有配送区域：送货单扩展明细中记有该会员卡的区域</summary>
        public bool IsExisits(string cardId)
        {
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                return rep.t_wm_sheet_detail_extension.Any(e => e.vip_card_id == cardId && e.area_id != null && e.area_id != "");
            }
        }
    }
}
