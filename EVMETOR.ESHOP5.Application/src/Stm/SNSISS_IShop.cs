using System.Linq;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Stm.DtoModel
{
    /// <summary>
    /// 库存查询用到的系统状态
    /// </summary>
    public class SNSISS_IShop
    {
        /// <summary>
        /// 系统中是否有自动转货商品(combine_sta 为 4)：有时库存查询要把成份商品的库存折算到主商品。
        /// moduleNo 为调用的模块编号，不影响结果
        /// </summary>
        public bool checkExistTrans(string moduleNo)
        {
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                return rep.t_bd_item_info.Any(i => i.combine_sta == "4");
            }
        }
    }
}
