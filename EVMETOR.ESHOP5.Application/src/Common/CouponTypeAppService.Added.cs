using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CouponTypeAppService : BaseAppService
    {
        /// <summary>
        /// 券号由系统生成（t_rm_giftcert_genset 的 gen_type 为 "1" 或 "3"）的券类型，按编码或备注查询
        /// </summary>
        public List<CouponTypeDTO> GetSystemGeneratesNumberOfCouponTypes(string query, int? pageIndex, int? pageSize, out int total)
        {
            query = (query ?? "").Trim();
            var types = from u in Repository.t_rm_giftcert_baseinfo
                        join s in Repository.t_rm_giftcert_genset on u.cert_code equals s.cert_code
                        where (s.gen_type == "1" || s.gen_type == "3") && (query == "" || u.cert_code.Contains(query) || u.memo.Contains(query))
                        orderby u.cert_code
                        select u;
            total = types.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                types = types.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
            }
            return types.ToList().Select(u => new CouponTypeDTO
            {
                id = u.cert_code,
                memo = u.memo,
                cert_amt = u.cert_amt,
                name = u.cert_type.Trim() == "0" ? "代金券" : u.cert_type.Trim() == "1" ? "领用券" : u.cert_type.Trim() == "2" ? "折扣券" : "未知券类型"
            }).ToList();
        }
    }
}
