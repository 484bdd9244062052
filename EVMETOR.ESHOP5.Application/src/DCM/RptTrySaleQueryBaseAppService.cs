using System.Collections.Generic;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 商品销售表（含/不含机构）共用的查询：销售流水 t_rm_saleflow 的销售（A）、退货（B）、赠送（C），
    /// 计算同日销售毛利分析报表；条件与各报表 GetParams 一一对应，分店与商品数据权限同销售流水报表。
    /// 子类给出分组列（SELECT 与 GROUP BY）。
    /// </summary>
    public abstract class RptTrySaleQueryBaseAppService<TReportDTO> : BaseReportAppService<TReportDTO> where TReportDTO : BaseReportDTO, new()
    {
        /// <summary>分组列（SELECT 列表开头，以逗号结尾）</summary>
        protected abstract string SaleSelect { get; }

        /// <summary>GROUP BY 列</summary>
        protected abstract string SaleGroupBy { get; }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = @" SELECT {0}
            i.item_name , i.item_subno , i.item_subname , i.unit_no , i.item_clsno ,
            ( SELECT item_clsname FROM t_bd_item_cls WHERE t_bd_item_cls.item_clsno = i.item_clsno ) AS item_clsname ,
            i.item_size , i.item_brand ,
            ( SELECT item_brandname FROM t_bd_item_brand WHERE item_brand = i.item_brand ) AS item_brandname ,
            round(sum(case when e.sell_way='A' then  e.sale_qnty else 0 end),4) as sale_qty,   
            round(sum(case when e.sell_way='A' then  e.sale_money else 0 end),4) as sale_amt,   
            round(sum( ( case when e.sell_way='B' then  e.sale_qnty else 0 end ) *  ( case sale_money when 0 then 0 else 1 end ) ),4) as ret_qty,   --去除赠送退货影响
            round(sum( ( case when e.sell_way='B' then  e.sale_money else 0 end ) * ( case sale_money when 0 then 0 else 1 end ) ),4) as ret_amt,   
            round(sum( ( case sale_money when 0 then 1 else 0 end ) * (case e.sell_way when 'C' then e.sale_qnty when 'B' then -e.sale_qnty else 0 end) ),4) as giv_qty,   
            round(sum( e.source_price * ( case sale_money when 0 then 1 else 0 end )  * (case e.sell_way when 'C' then e.sale_qnty when 'B' then -e.sale_qnty else 0 end) ) ,4) as giv_amt,  
            round(sum( (case sale_money when 0 then 0 else 1 end ) * (e.source_price - e.sale_price)*sale_qnty*(case when e.sell_way='B' then -1 when e.sell_way='C' then 0 else 1 end)  ),4) as dct_amt,
            round(sum(case when e.sell_way='B' then -e.sale_qnty  else e.sale_qnty end),4) as sum_qty,
            round(sum(case e.sell_way when 'A' then e.sale_money when 'B' then -e.sale_money  else 0 end),4) as sum_amt
            FROM t_rm_saleflow e 
            left join t_bd_branch_info f on f.branch_no = e.branch_no 
            left join t_bd_item_info i on i.item_no = e.item_no
            WHERE 1=1 {1}
            GROUP BY {2}, i.item_name, i.item_subno, i.item_subname, i.unit_no, i.item_clsno, i.item_size, i.item_brand";

            var where = new StringBuilder();
            if (HasCondition(conditions, "beginDate")) where.Append(" AND e.oper_date >= @beginDate ");
            if (HasCondition(conditions, "endDate")) where.Append(" AND e.oper_date <= @endDate ");
            if (HasCondition(conditions, "branch_no")) where.Append(" AND e.branch_no LIKE @branch_no");
            if (HasCondition(conditions, "item_no")) where.Append(" AND e.item_no LIKE @item_no");
            if (HasCondition(conditions, "item_subno")) where.Append(" AND i.item_subno LIKE @item_subno");
            if (HasCondition(conditions, "item_clsno")) where.Append(" AND i.item_clsno LIKE @item_clsno");
            if (HasCondition(conditions, "item_brand")) where.Append(" AND i.item_brand LIKE @item_brand");
            if (HasCondition(conditions, "supcust_no")) where.Append(" AND i.main_supcust LIKE @supcust_no");
            if (HasCondition(conditions, "branch_clsno")) where.Append(" AND f.branch_clsno LIKE @branch_clsno");

            string authBranchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                if (string.IsNullOrEmpty(authBranchNo))
                {
                    where.Append(" AND 1=2");//没有任何分店权限
                }
                else if (currentBranchNo != "0000")
                {
                    where.Append(IsBranchHeader(currentBranchNo)
                        ? " AND left(e.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + authBranchNo + " or (trade_type = '1' and branch_no =" + authBranchNo + ") )"
                        : " AND left(e.branch_no,4)=" + authBranchNo);
                }
                else if (isAreaLogin)
                {
                    where.Append(" AND left(e.branch_no,4) IN(" + authBranchNo + ")");
                    where.Append(" AND left(e.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                }
                else
                {
                    where.Append(" AND left(e.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                }
            }

            DataRightType dataRightType;
            string dataRightValue;
            bool isGrant = CheckDataGrant(currentOperId, out dataRightType, out dataRightValue);
            if (UsePriceDataAuthorization())
            {
                if (!isGrant)
                {
                    where.Append(" AND 1=2");
                }
                else if (dataRightType == DataRightType.Brand)
                {
                    where.AppendFormat(_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0") == "1"
                        ? " AND (i.item_brand IN({0})) " : " AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", dataRightValue);
                }
                else if (dataRightType == DataRightType.Class)
                {
                    where.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", dataRightValue);
                }
            }
            return string.Format(sql, SaleSelect, where, SaleGroupBy);
        }

        /// <summary>条件存在且去空格后非空（与 GetParams 的判断相同）</summary>
        private static bool HasCondition(Dictionary<string, JToken> conditions, string key)
        {
            return conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
        }
    }
}
