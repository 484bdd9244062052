using EVMETOR.ESHOP5.Application.Core;
using Evmetor.Common;
using Evmetor.Common.DTO;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Base.Contract;
using EVMETOR.ESHOP5.Domain.Report.Contract;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Service;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 个人菜单
    /// </summary>
    public class MMenuPersonalDTO
    {
        
        /// <summary>
        /// id
        /// </summary>
        public int? id { get; set; }

        /// <summary>
        /// 菜单编号
        /// </summary>
        public string menu_id { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public int sort { get; set; }
    }
}
