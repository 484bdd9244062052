using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Domain.Vip.Implement
{
    /// <summary>
    /// 会员参数服务：参数存放在 t_sys_system
    /// </summary>
    public class VipSettingService : IVipSettingService
    {
        private readonly ISysSettingService _sysSetting = new SysSettingService();

        public string IsVipManageByAreaActive(string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            //总店非地区管理员登录不限会员类型
            if (!_sysSetting.ShowSysVarId("vip_manage_by_area") || (currentBranchNo == PublicConst.BASE_BRANCH_NO && !isAreaLogin))
            {
                return string.Empty;
            }
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                string areaNo;
                if (isAreaLogin)
                {
                    areaNo = (currentAreaNo ?? string.Empty).Length >= 2 ? currentAreaNo.Substring(0, 2) : currentAreaNo;
                }
                else
                {
                    //门店所在区域取门店类别的前两位
                    string clsNo = rep.t_bd_branch_info.Where(b => b.branch_no == currentBranchNo).Select(b => b.branch_clsno).FirstOrDefault() ?? string.Empty;
                    areaNo = clsNo.Length >= 2 ? clsNo.Substring(0, 2) : clsNo;
                }
                //有此地区的会员类型取地区类型，否则取总公司(ALL)的会员类型
                List<string> typeIds = rep.t_rm_vip_type.Where(t => t.branch_clsno != "ALL" && t.branch_clsno == areaNo).Select(t => t.type_id).ToList();
                if (typeIds.Count == 0)
                {
                    typeIds = rep.t_rm_vip_type.Where(t => t.branch_clsno == "ALL").Select(t => t.type_id).ToList();
                }
                return string.Join(",", typeIds.Select(t => "'" + t.Trim().Replace("'", "''") + "'"));
            }
        }

        public bool UseProp(int index, ref string propName)
        {
            //参数 vip_annex_propertyN 为 "1/名称" 时启用第 N 个附加属性(annex_propertyN)
            string[] setting = (_sysSetting.GetSystemValByVarId("vip_annex_property" + index, string.Empty) ?? string.Empty).Split('/');
            if (setting.Length == 2 && setting[0] == "1" && !string.IsNullOrEmpty(setting[1]))
            {
                propName = setting[1];
                return true;
            }
            return false;
        }
    }
}
