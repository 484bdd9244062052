using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 直配（DO/DI）报表共用的分店与商品数据权限条件，同直送调货类别统计报表：
    /// 单据主表别名 m，所属分店 e（DO 为调出店、DI 为调入店），商品 i。
    /// </summary>
    public abstract class RptDirectDeliveryBaseAppService<TReportDTO> : BaseReportAppService<TReportDTO> where TReportDTO : BaseReportDTO, new()
    {
        /// <summary>条件存在且去空格后非空（与 GetParams 的判断相同）</summary>
        protected static bool HasCondition(Dictionary<string, JToken> conditions, string key)
        {
            return conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
        }

        /// <summary>条件中登录分店的值（参数 @login_branch_no，由 AddLoginBranchParam 加入 GetParams 的参数）</summary>
        private string _loginBranchNo;

        /// <summary>按登录分店与操作员的商品数据权限追加条件</summary>
        protected void AppendDirectDeliveryGrant(StringBuilder where, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            string dcm_in_out = _sysSetSrv.GetSystemValByVarId("dcm_in_out", "0");
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            _loginBranchNo = currentBranchNo ?? "";
            const string otherHeader = " and ((m.trans_no='DI' and m.branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )) or (m.trans_no='DO' and m.d_branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )))";
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    where.Append(" AND left(m.branch_flag,4) IN(" + grantBranch + ")").Append(otherHeader);
                }
                else if (currentBranchNo == "0000")
                {
                    where.Append("  and e.branch_header='0000'  ").Append(otherHeader);
                }
                else if (IsBranchHeader(currentBranchNo))
                {
                    where.Append(" and left(m.branch_flag,4) in (select branch_no from t_bd_branch_info where branch_header=@login_branch_no or ( trade_type='1' and branch_no=@login_branch_no)) ");
                }
                else if (dcm_in_out == "1")
                {
                    where.Append("  and ((m.trans_no = 'DO' and left(m.branch_no,4) = @login_branch_no) or (m.trans_no = 'DI' and left(m.d_branch_no,4) = @login_branch_no)) ");
                }
                else
                {
                    where.Append(" and left(m.branch_flag,4) = @login_branch_no ");
                }
            }

            DataRightType dataRightType;
            string dataValues;
            bool hasDataGrant = CheckDataGrant(currentOperId, out dataRightType, out dataValues);
            if (UsePriceDataAuthorization())
            {
                if (!hasDataGrant)
                {
                    where.Append(" AND 1=2");
                }
                else if (dataRightType == DataRightType.BrandRight)
                {
                    where.AppendFormat(_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0") == "1"
                        ? " AND (i.item_brand IN({0})) " : " AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", dataValues);
                }
                else if (dataRightType == DataRightType.CatagoryRight)
                {
                    where.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", dataValues);
                }
            }
        }

        /// <summary>AppendDirectDeliveryGrant 写下的登录分店参数，加入 GetParams 的参数</summary>
        protected void AddLoginBranchParam(List<SqlParameter> parms)
        {
            if (_loginBranchNo != null)
            {
                parms.Add(new SqlParameter("@login_branch_no", _loginBranchNo));
            }
        }
    }
}
