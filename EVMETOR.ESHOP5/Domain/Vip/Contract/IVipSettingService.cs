namespace EVMETOR.ESHOP5.Domain.Vip.Contract
{
    /// <summary>
    /// 会员参数服务
    /// </summary>
    public interface IVipSettingService
    {
        /// <summary>
        /// 会员按地区管理(vip_manage_by_area)启用时，返回登录者所属地区可管理的会员类型，
        /// 形如 '01','02'，供 card_type in (...) 使用；未启用、总部非地区登录或无可用类型时返回空串
        /// </summary>
        string IsVipManageByAreaActive(string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo);

        /// <summary>
        /// 会员附加属性 index(1..10) 是否启用，启用时 propName 返回其名称
        /// </summary>
        bool UseProp(int index, ref string propName);
    }
}
