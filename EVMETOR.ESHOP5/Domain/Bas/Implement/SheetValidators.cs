using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Bas.Implement
{
    /// <summary>
    /// PX 单据校验
    /// </summary>
    public class PXValidator : BaseSheetValidator<t_pc_price_flow_master, t_pc_price_flow_detail>, IPXValidator
    {
        public List<PXPriceDTO> GetPXPriceList(List<string> itemNos, string branchNo)
        {
            List<string> nos = (itemNos ?? new List<string>()).Where(n => n != null).Distinct().ToList();
            if (nos.Count == 0)
            {
                return new List<PXPriceDTO>();
            }
            List<SqlParameter> ps = new List<SqlParameter> { new SqlParameter("@branch_no", branchNo ?? string.Empty) };
            List<string> names = new List<string>();
            for (int i = 0; i < nos.Count; i++)
            {
                names.Add("@item" + i);
                ps.Add(new SqlParameter("@item" + i, nos[i]));
            }
            string sql = "select i.item_no, isnull(bp.price, i.price) as price, isnull(bp.base_price, i.base_price) as base_price,"
                + " isnull(bp.sale_price, i.sale_price) as sale_price, isnull(bp.vip_price, i.vip_price) as vip_price,"
                + " isnull(bp.vip_price2, i.vip_price2) as vip_price2, isnull(bp.vip_price3, i.vip_price3) as vip_price3,"
                + " isnull(bp.vip_price4, i.vip_price4) as vip_price4, isnull(bp.vip_price5, i.vip_price5) as vip_price5,"
                + " isnull(bp.scheme_price, i.scheme_price) as scheme_price, i.base_price1, i.base_price2, i.base_price3, i.base_price4,"
                + " i.base_price5, i.base_price6, i.base_price7, i.base_price8"
                + " from t_bd_item_info i left join t_pc_branch_price bp on bp.item_no=i.item_no and bp.branch_no=@branch_no"
                + " where i.item_no in (" + string.Join(",", names) + ")";
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                return rep.Database.SqlQuery<PXPriceDTO>(sql, ps.ToArray()).ToList();
            }
        }
    }
}
