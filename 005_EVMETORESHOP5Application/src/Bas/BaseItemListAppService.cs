using System.Data.Entity;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class BaseItemListAppService : BaseAppService
    {
        /// <summary>
        /// 获取商品总数
        /// </summary>
        /// <returns></returns>
        public int GetItemRowCount()
        {

            string sql = "SELECT COUNT(1) FROM t_bd_item_info WITH(NOLOCK)";
            return Repository.Database.SqlQuery<int>(sql).First();
        }
    }
}
