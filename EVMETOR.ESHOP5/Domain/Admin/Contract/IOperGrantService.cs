using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// 操作员权限服务：价格权限、数据权限、门店授权、菜单操作权限
    /// </summary>
    public interface IOperGrantService
    {
        /// <summary>价格权限(t_sys_operator.price_grant)</summary>
        List<PriceGrantType> GetPriceRights(string operId);
        /// <summary>数据权限(t_sys_oper_data_grant)，无数据权限时为空列表</summary>
        List<DataRight> GetDataRights(string operId);
        /// <summary>有数据权限时返回 true，并给出起作用的权限类型与加引号的编码列表</summary>
        bool CheckDataGrant(string operId, out DataRightType type, out string grantData);
        /// <summary>超级授权(管控中心)操作员可查看全部门店</summary>
        bool SuperGrant_flag(string operId);
        /// <summary>是否可查看本店库存数量(stock_flag)</summary>
        bool HasStockRight(string operId);
        /// <summary>是否可查看其它门店库存数量(other_stock_flag)</summary>
        bool HasOtherStockRight(string operId);
        /// <summary>门店是否为加盟总部(交易类型 "1")</summary>
        bool IsEx_branchHeader(string branchNo);
        GrantBranch GetGrantBranch(string operId, string loginBranchNo, bool isAreaOper, string branchAreaNo);
        GrantBranch GetGrantBranch1(string operId, string loginBranchNo, bool isAreaOper, string branchAreaNo, string type = "-1");
        GrantBranch GetGrantBranchForSheet(string operId, string loginBranchNo, bool isAreaOper, string branchAreaNo);
        GrantBranch GetGrantBranchForSheet1(string operId, string loginBranchNo, string tradeType, bool isAreaOper, string branchAreaNo, string type = "-1");
        List<OperationRights> GetOperationRights(string operId, string tradeType);
        List<OperationRights> GetOperationRights(List<string> menuIds, string operId, string tradeType);
        /// <summary>单个菜单的操作权限，无权进入该菜单时返回 null</summary>
        OperationRights GetOperationRight(string menuId, string operId, string tradeType);
        /// <summary>微小店店铺号(参数 wxd_shopid，微小店注册回传时写入)，未开通时为空</summary>
        string GetWxdShopId();
        /// <summary>是否开通微小店</summary>
        bool IsWxdEnabled { get; }
        /// <summary>是否启用微信第三版接口(参数 is_wx3)</summary>
        bool IsWx3();
        /// <summary>微小店二维码图片的文件路径(网站下 Photo/wxdQrCode/店铺号_类型.png)</summary>
        bool GetWxdQrCodeName(string qrcodeType, ref string picFile, ref string msg);
        /// <summary>按最近一次 GetWxdQrCodeName 的类型生成并保存二维码图片</summary>
        bool SaveWxdQrCode(ref string msg);
    }
}
