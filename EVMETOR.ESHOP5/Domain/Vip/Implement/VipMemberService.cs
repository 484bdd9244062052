using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Vip.Implement
{
    /// <summary>
    /// 会员校验(t_rm_vip_info)
    /// </summary>
    public class VipMemberValidator
    {
        /// <summary>会员卡是否存在</summary>
        public bool IsExisits(string cardId)
        {
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                return rep.t_rm_vip_info.Any(v => v.card_id == cardId);
            }
        }
    }

    /// <summary>
    /// 营业员服务(t_rm_saleman)
    /// </summary>
    public class SaleManService
    {
        /// <summary>按工号取营业员，不存在时返回 null</summary>
        public t_rm_saleman QuerySaleManById(string saleId)
        {
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                return rep.t_rm_saleman.AsNoTracking().FirstOrDefault(s => s.sale_id == saleId);
            }
        }
    }
}
