using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Common
{
    #region 供应商地区DTO
    /// <summary>
    /// 供应商地区查询专用DTO
    /// </summary>
    public class SupplyAreaDTO
    {

        /// <summary>
        /// id and name are the only fields of an area lookup and carry the area code and its
        /// display name.
        /// </summary>
        public string id { get; set; }

        public string name { get; set; }



    }
    #endregion

    #region 客户地区DTO

    /// <summary>
    /// 客户地区查询专用DTO
    /// </summary>
    public class CustomerAreaDTO
    {
        /// <summary>
        /// The customer area lookup has the same id and name shape as the supplier area lookup but
        /// is a separate type.
        /// </summary>
        public string id { get; set; }

        public string name { get; set; }



    }
    #endregion
    /// <summary>
    /// 供应商专用DTO
    /// </summary>
    public class SupplyDTO
    {
        /// <summary>
        /// 编号
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 业务员编号 oper_id
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 业务员名称 oper_name
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 结算方式编码 sale_way
        /// </summary>
        public string sale_way { get; set; }
        /// <summary>
        /// 结算方式名称sale_way_name
        /// </summary>
        public string sale_way_name { get; set; }
        /// <summary>
        /// 供应商类别 supcust_clsno
        /// </summary>
        public string supcust_clsno { get; set; }
        /// <summary>
        /// 是否对账 check_out_flag
        /// </summary>
        public string check_out_flag { get; set; }
        /// <summary>
        /// 对账日期 check_out_date
        /// </summary>
        public decimal? check_out_date { get; set; }

        /// <summary>
        /// 天数 check_out_day
        /// </summary>
        public decimal? check_out_day { get; set; }
        /// <summary>
        /// 付款状态 pay_flag
        /// </summary>
        public string pay_flag { get; set; }
        /// <summary>
        /// 联系人 sup_man
        /// </summary>
        public string sup_man { get; set; }
        /// <summary>
        /// 联系地址 sup_addr
        /// </summary>
        public string sup_addr { get; set; }
        /// <summary>
        /// 税务登记号 sup_tax_no
        /// </summary>
        public string sup_tax_no { get; set; }
        /// <summary>
        /// 开户账户 sup_acct_back
        /// </summary>
        public string sup_acct_back { get; set; }
        /// <summary>
        /// 银行账号 sup_acct_no
        /// </summary>
        public string sup_acct_no { get; set; }
        /// <summary>
        /// 账户名称 sup_acct_name
        /// </summary>
        public string sup_acct_name { get; set; }
        /// <summary>
        /// 联系电话 sup_tel
        /// </summary>
        public string sup_tel { get; set; }
        /// <summary>
        /// 传真 sup_fax
        /// </summary>
        public string sup_fax { get; set; }
        /// <summary>
        /// 付款条件 pay_way
        /// </summary>
        public string pay_way { get; set; }
        /// <summary>
        /// 期初余额 backup_amt
        /// </summary>
        public decimal? backup_amt { get; set; }

        /// <summary>
        /// 机构编码 branch_no
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 机构名称 branch_name
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 供应商返点比例 sup_rate
        /// </summary>
        public decimal? sup_rate { get; set; }

        /// <summary>
        /// 是否显示供应商名称（分店的 IsSupVisible）
        /// </summary>
        public bool blShowSupName { get; set; }

        /// <summary>
        /// 授权状态（TradeSchemeSupplyConst.NoGranted/Granted）
        /// </summary>
        public int a { get; set; }

        /// <summary>
        /// 是否已授权 1是 0否
        /// </summary>
        public string authorized { get; set; }

        /// <summary>
        /// 授权记录
        /// </summary>
        public BranchSupplierAuthDTO auth { get; set; }
    }

    /// <summary>
    /// 客户专用DTO
    /// </summary>
    public class CustomerDTO
    {
        /// <summary>
        /// 编号
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 电话
        /// </summary>
        public string tel { get; set; }
        /// <summary>
        /// 是否对账
        /// </summary>
        public string check_out_flag { get; set; }
        /// <summary>
        /// 对账日期
        /// </summary>
        public decimal? check_out_date { get; set; }
        /// <summary>
        /// 结清天数
        /// </summary>
        public decimal? check_out_day { get; set; }
        /// <summary>
        /// 授信额度
        /// </summary>
        public decimal? credit_amt { get; set; }
        /// <summary>
        /// 欠款账款
        /// </summary>
        public string pay_flag { get; set; }
        /// <summary>
        /// 客户联系人编码
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 客户联系人名称
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 折扣
        /// </summary>
        public decimal discount { get; set; }
        /// <summary>
        /// 关联vip卡
        /// </summary>
        public string vip_card_id { get; set; }
        /// <summary>
        /// 关联vip卡
        /// </summary>
        public string vip_card_no { get; set; }

        /// <summary>
        /// 联系人 sup_man
        /// </summary>
        public string sup_man { get; set; }
        /// <summary>
        /// 地址 sup_addr
        /// </summary>
        public string sup_addr { get; set; }

    }
}
