using System.Web;

namespace EVMETOR.ESHOP5.PublicComponent
{
    /// <summary>
    /// 当前会话的全局上下文：登录操作员、门店与权限保存在本次请求的 ASP.NET Session 中
    /// </summary>
    public static class GlobalContext
    {
        private const string GvarKey = "EVMETOR.ESHOP5.Gvar";

        /// <summary>
        /// 当前登录信息；没有请求或没有 Session 时为 null
        /// </summary>
        public static GlobalVar Gvar
        {
            get
            {
                HttpContext ctx = HttpContext.Current;
                if (ctx == null || ctx.Session == null) return null;
                return ctx.Session[GvarKey] as GlobalVar;
            }
            set
            {
                HttpContext ctx = HttpContext.Current;
                if (ctx == null || ctx.Session == null)
                {
                    throw new System.InvalidOperationException("当前请求没有 Session，无法保存登录信息");
                }
                ctx.Session[GvarKey] = value;
            }
        }

        /// <summary>
        /// 当前登录用户（同 Gvar）
        /// </summary>
        public static GlobalVar GUser
        {
            get { return Gvar; }
        }

        /// <summary>
        /// 是否启用微信登录
        /// </summary>
        public static bool EnableWeiXinLogin { get; set; }

        /// <summary>
        /// 公众号商户编码
        /// </summary>
        public static string PublicShopCodeToken { get; set; }
    }

    /// <summary>
    /// 登录操作员的会话变量
    /// </summary>
    public class GlobalVar
    {
        /// <summary>系统管理员（超级操作员）编码</summary>
        public const string AdminId = "1001";
        /// <summary>总部机构编码</summary>
        public const string HeadBranchId = "0000";

        /// <summary>操作员编码</summary>
        public string OperId { get; set; }
        /// <summary>操作员名称</summary>
        public string OperName { get; set; }
        /// <summary>操作员登录标识</summary>
        public string OperGuid { get; set; }
        /// <summary>登录门店编码</summary>
        public string LoginBranchNo { get; set; }
        /// <summary>登录门店名称</summary>
        public string LoginBranchName { get; set; }
        /// <summary>当前仓库编码</summary>
        public string StockNo { get; set; }
        /// <summary>当前仓库名称</summary>
        public string StockName { get; set; }
        /// <summary>门店类型（0 总部）</summary>
        public string TradeType { get; set; }
        /// <summary>所属总部编码（0000 为理事长盟）</summary>
        public string BranchHeader { get; set; }
        /// <summary>是否加盟店</summary>
        public bool IsBranchLeague { get; set; }
        /// <summary>是否区域操作员</summary>
        public bool IsAreaOper { get; set; }
        /// <summary>当前区域编码</summary>
        public string CBranchAearNo { get; set; }
        /// <summary>是否只看会员（"1" 是）</summary>
        public string IsVipOnly { get; set; }
        /// <summary>是否只看本营业员</summary>
        public bool Sale_flag { get; set; }
        /// <summary>营业员编码</summary>
        public string Sale_id { get; set; }
        /// <summary>数据权限类型：0 按类别，1 按品牌</summary>
        public string DataGrantType { get; set; }
        /// <summary>类别数据权限（SQL in 列表）</summary>
        public string ItemClsDataGrant { get; set; }
        /// <summary>品牌数据权限（SQL in 列表）</summary>
        public string ItemBrandDataGrant { get; set; }
        /// <summary>价格权限位串：第1位进价，第2位成本毛利，第3位售价（0 不可见，1 可见）</summary>
        public string PriceRight { get; set; }
        /// <summary>超市模式</summary>
        public bool IsSupermarketMode { get; set; }
        /// <summary>项目角色</summary>
        public bool IsProjectRole { get; set; }
        /// <summary>演示版</summary>
        public bool IsDemo { get; set; }
        /// <summary>门店是否可见供应商</summary>
        public bool IsSupVisible { get; set; }
        /// <summary>无加密狗登录</summary>
        public bool IsNoneDog { get; set; }
        /// <summary>系统版本号（"2" 为第二版）</summary>
        public string SysVerNo { get; set; }
        /// <summary>App 登录</summary>
        public bool IsAppLogin { get; set; }
        /// <summary>加密狗号</summary>
        public string LockKey { get; set; }
        /// <summary>加密狗用户信息（0 门店名称）</summary>
        public string[] ArrLockUser { get; set; }
        /// <summary>动态口令</summary>
        public string DynamicKey { get; set; }
        /// <summary>捆绑登录密钥</summary>
        public string OneKey { get; set; }
        /// <summary>云平台应用编码</summary>
        public string AppCode { get; set; }
        /// <summary>微信系统编码</summary>
        public string WxSysCode { get; set; }
    }
}
