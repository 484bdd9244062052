using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// 操作员的一类数据权限及授权的编码(类别号、品牌号等)
    /// </summary>
    public class DataRight
    {
        public DataRightType dataRightType { get; set; }
        public List<string> typeList { get; set; }

        public DataRight()
        {
            typeList = new List<string>();
        }
    }

    /// <summary>
    /// 操作员可管理的门店
    /// </summary>
    public class GrantBranch
    {
        /// <summary>管理全部门店(管理员)</summary>
        public bool IsAllBranch { get; set; }
        public List<t_bd_branch_info> GrantBranchList { get; set; }

        public GrantBranch()
        {
            GrantBranchList = new List<t_bd_branch_info>();
        }

        /// <summary>授权门店编号</summary>
        public List<string> GrantBranchNoList()
        {
            return GrantBranchList.Select(b => b.branch_no.Trim()).ToList();
        }

        /// <summary>
        /// 用于 SQL 的 in (...) 条件：全部门店时为门店表子查询，否则为加引号的门店编号列表
        /// </summary>
        public string GrantBranchConditionStr(string tableAlias, string field)
        {
            if (IsAllBranch)
            {
                string col = string.IsNullOrEmpty(tableAlias) ? field : tableAlias + "." + field;
                return string.Format("select {0} from t_bd_branch_info {1}", col, tableAlias);
            }
            List<string> nos = GrantBranchNoList();
            if (nos.Count == 0)
            {
                return "''";
            }
            return string.Join(",", nos.Select(b => "'" + b.Replace("'", "''") + "'"));
        }
    }

    /// <summary>
    /// 操作员对一个菜单功能的操作权限
    /// </summary>
    public class OperationRights
    {
        public string menuId { get; set; }
        public string menuName { get; set; }
        public bool openGrant { get; set; }
        public bool editGrant { get; set; }
        public bool deleteGrant { get; set; }
        public bool approveGrant { get; set; }
        public bool printGrant { get; set; }
        public bool exportGrant { get; set; }
        public bool settingGrant { get; set; }
        public bool changePriceGrant { get; set; }
        public bool printSetGrant { get; set; }
        public bool stopSheet { get; set; }
    }

    /// <summary>
    /// 全局参数
    /// </summary>
    public class GlobalSetting
    {
        /// <summary>是否启用价格数据权限(price_data_grant)</summary>
        public bool use_price_data_authorization { get; set; }
    }
}
