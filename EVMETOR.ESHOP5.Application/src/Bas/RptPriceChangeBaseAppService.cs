using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 进售价变更（调价单 PX）报表共用的查询：表、连接、条件与分店/商品数据权限同成本价变更查询
    /// （t_pc_price_flow_master/detail），@参数与各报表 GetParams 一一对应（登录门店为 @login_branch_no，见 LoginBranchParam）；
    /// 子类给出 SELECT 列。
    /// </summary>
    public abstract class RptPriceChangeBaseAppService<TReportDTO> : BaseReportAppService<TReportDTO> where TReportDTO : BaseReportDTO, new()
    {
        /// <summary>登录门店：GetSqlString 记下，子类的 GetParams 以 LoginBranchParam 传给 SQL</summary>
        private string _loginBranchNo;

        /// <summary>参数 @login_branch_no（登录门店）</summary>
        protected SqlParameter LoginBranchParam()
        {
            return new SqlParameter("@login_branch_no", _loginBranchNo ?? string.Empty);
        }

        /// <summary>SELECT 列（不含 SELECT）</summary>
        protected abstract string PriceChangeSelect(string currentOperId);

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var where = new StringBuilder();
            if (HasCondition(conditions, "branch_clsno")) where.Append(" AND ( t_bd_branch_info.branch_clsno like @branch_clsno) ");
            if (HasCondition(conditions, "item_no")) where.Append(" AND ( t_pc_price_flow_detail.item_no like @item_no )");
            if (HasCondition(conditions, "item_subno")) where.Append(" AND ( t_bd_item_info.item_subno like @item_subno) ");
            if (HasCondition(conditions, "sheet_no")) where.Append(" AND ( t_pc_price_flow_master.sheet_no like @sheet_no)  ");
            if (HasCondition(conditions, "item_clsno")) where.Append(" AND ( t_bd_item_info.item_clsno like @item_clsno) ");
            if (HasCondition(conditions, "branch_no"))
            {
                where.Append(" AND ( t_pc_price_flow_master.branch_no like @branch_no or charindex(@branch_no1,branch_list) > 0)");
            }

            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            _loginBranchNo = currentBranchNo;
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    // 授权门店之一在调价单的门店列表 branch_list 中也算
                    where.Append(" AND (left(t_pc_price_flow_master.branch_no,4) IN(" + grantBranch + ") or exists (select 1 from t_bd_branch_info g where g.branch_no IN("
                        + grantBranch + ") and charindex(rtrim(g.branch_no),t_pc_price_flow_master.branch_list) > 0))");
                    where.Append(" and t_bd_branch_info.branch_header='0000' and t_bd_branch_info.trade_type!='1' ");
                }
                else if (currentBranchNo == "0000")
                {
                    where.Append("  and t_bd_branch_info.branch_header='0000' and t_bd_branch_info.trade_type!='1'  ");
                }
                else if (IsBranchHeader(currentBranchNo))
                {
                    where.Append(" and left(t_pc_price_flow_master.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header=@login_branch_no or ( trade_type='1' and branch_no=@login_branch_no)) ");
                }
                else
                {
                    where.Append(" and left(t_pc_price_flow_master.branch_no,4) = @login_branch_no ");
                }
            }

            DataRightType dataRight;
            string allGrantLevels;
            bool operGranted = CheckDataGrant(currentOperId, out dataRight, out allGrantLevels);
            if (UsePriceDataAuthorization())
            {
                if (!operGranted)
                {
                    where.Append(" AND 1=2");
                }
                else if (dataRight == DataRightType.BrandLevelRight)
                {
                    where.AppendFormat(_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0") == "1"
                        ? " AND (t_bd_item_info.item_brand IN({0})) "
                        : " AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", allGrantLevels);
                }
                else if (dataRight == DataRightType.ClassLevelRight)
                {
                    where.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", allGrantLevels);
                }
            }

            return "SELECT " + PriceChangeSelect(currentOperId) + @"
                        FROM t_pc_price_flow_master,   
                         t_pc_price_flow_detail,   
                         t_bd_item_info,t_bd_branch_info      
                       WHERE ( t_pc_price_flow_detail.item_no = t_bd_item_info.item_no ) and  
                             (t_bd_branch_info.branch_no = t_pc_price_flow_master.branch_no) and
                             ( t_pc_price_flow_detail.sheet_no = t_pc_price_flow_master.sheet_no ) and   
                             ( CONVERT(VARCHAR(10),t_pc_price_flow_master.work_date,20) between @oper_date_start and @oper_date_end) AND    
                             t_pc_price_flow_master.trans_no='PX' and t_pc_price_flow_master.approve_flag = '1' " + where;
        }

        /// <summary>条件存在且去空格后非空（与 GetParams 的判断相同）</summary>
        private static bool HasCondition(Dictionary<string, JToken> conditions, string key)
        {
            return conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
        }
    }
}
