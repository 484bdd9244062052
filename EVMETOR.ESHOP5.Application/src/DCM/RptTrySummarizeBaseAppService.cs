using System.Collections.Generic;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 调拨汇总（按分店/品牌/类别/单据）共用的查询：与 RptTrySummarizeItemAppService 相同的表、连接、
    /// 条件（@参数与各报表 GetParams 一一对应）和数据权限；子类给出 SELECT 列与 GROUP BY。
    /// </summary>
    public abstract class RptTrySummarizeBaseAppService<TReportDTO> : BaseReportAppService<TReportDTO> where TReportDTO : BaseReportDTO, new()
    {
        /// <summary>调出/调入数量、金额、不含税金额与税额（TO 调出单，TI 调入单）</summary>
        protected const string TrySumColumns = @"
        SUM(CASE m.trans_no WHEN 'TO' THEN d.real_qty ELSE 0 END) AS mo_qty ,  ---调出数量 
        SUM(CASE m.trans_no WHEN 'TI' THEN d.real_qty ELSE 0 END) AS mi_qty ,  --调入数量 
        SUM(CASE m.trans_no WHEN 'TO' THEN d.real_qty * d.valid_price ELSE 0 END) AS mo_amt , --调出金额  
        SUM(CASE m.trans_no WHEN 'TI' THEN d.real_qty * d.valid_price ELSE 0 END) AS mi_amt , --调入金额  
        SUM(CASE m.trans_no
              WHEN 'TI' THEN d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
              WHEN 'TO' THEN -d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
              ELSE 0
            END) AS tax_amt ,--税额
        SUM(CASE m.trans_no WHEN 'TO' THEN d.real_qty * d.valid_price / ( 1 + d.tax ) ELSE 0 END) AS notax_mo_amt ,--调出不含税金额
        SUM(CASE m.trans_no WHEN 'TI' THEN d.real_qty * d.valid_price / ( 1 + d.tax ) ELSE 0 END) AS notax_mi_amt ---调入不含税金额";

        /// <summary>调出/调入分店（取前 4 位）及名称</summary>
        protected const string TryBranchColumns = @"
        LEFT(m.branch_no, 4) AS branch_no ,---调出分店编码
        branch_name = ( SELECT  branch_name FROM t_bd_branch_info WHERE branch_no = LEFT(m.branch_no, 4)) ,--调出分店名称
        LEFT(m.d_branch_no, 4) AS d_branch_no ,--调入分店编码
        d_branch_name = ( SELECT    branch_name FROM t_bd_branch_info WHERE branch_no = LEFT(m.d_branch_no, 4)) ,--调入分店名称";

        /// <summary>SELECT 列（不含 SELECT）</summary>
        protected abstract string TrySelect { get; }

        /// <summary>GROUP BY 列</summary>
        protected abstract string TryGroupBy { get; }

        /// <summary>是否按单据类型 @trans_no 过滤（只有送出该参数的报表）</summary>
        protected virtual bool FilterTransNo { get { return false; } }

        /// <summary>另加的表（逗号开头）及其连接条件（AND 开头），默认无</summary>
        protected virtual string TryTables { get { return string.Empty; } }

        protected virtual string TryTablesWhere { get { return string.Empty; } }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder where = new StringBuilder();
            where.Append(" AND (m.trans_no = 'TO' OR m.trans_no = 'TI')");//TI：调入单；TO：调出单
            where.Append(" AND m.approve_flag = '1'");//审核
            where.Append(" AND m.sheet_no = d.sheet_no");
            where.Append(" AND d.item_no = i.item_no");
            where.Append(@" AND (( m.trans_no = 'TO' AND LEFT(m.branch_no, 4) = C.branch_no  )
                                OR ( m.trans_no = 'TI' AND LEFT(m.d_branch_no, 4) = C.branch_no ))");
            where.Append(TryTablesWhere);
            if (HasCondition(conditions, "beginDate")) where.Append(" AND m.work_date >= @beginDate ");
            if (HasCondition(conditions, "endDate")) where.Append(" AND m.work_date <= @endDate ");
            if (FilterTransNo && HasCondition(conditions, "trans_no")) where.Append(" AND m.trans_no = @trans_no");
            if (HasCondition(conditions, "sheet_no")) where.Append(" AND m.sheet_no LIKE @sheet_no");
            if (HasCondition(conditions, "branch_no")) where.Append(" AND m.branch_no LIKE @branch_no");
            if (HasCondition(conditions, "d_branch_no")) where.Append(" AND m.d_branch_no LIKE @d_branch_no");
            if (HasCondition(conditions, "branch_clsno")) where.Append(" AND c.branch_clsno LIKE @branch_clsno");
            if (HasCondition(conditions, "item_no")) where.Append(" AND i.item_no LIKE @item_no");
            if (HasCondition(conditions, "item_clsno")) where.Append(" AND i.item_clsno LIKE @item_clsno");
            if (HasCondition(conditions, "item_brand")) where.Append(" AND i.item_brand LIKE @item_brand");

            //条件查询添加数据权限判断
            string grBranchNoStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")//如果不是系统管理员
            {
                if (currentBranchNo != "0000")//不是总公司，只会看到本店或者授权给本店卖货的数据
                {
                    where.Append(string.IsNullOrEmpty(grBranchNoStr) ? " AND 1=2" : string.Format(" AND left(m.branch_flag,4) IN({0})", grBranchNoStr));
                }
                else if (isAreaLogin)//总公司的区域人员
                {
                    where.Append(string.IsNullOrEmpty(grBranchNoStr) ? " AND 1=2" : string.Format(" AND left(m.branch_flag,4) IN({0})", grBranchNoStr));
                }
            }

            DataRightType dataRightType;
            string dataRightTypeValues;
            bool isgrant = CheckDataGrant(currentOperId, out dataRightType, out dataRightTypeValues);
            if (UsePriceDataAuthorization())
            {
                if (!isgrant)
                {
                    where.Append(" AND 1=2");//都没有权限这时就没有任何记录返回
                }
                else if (dataRightType == DataRightType.品牌)
                {
                    where.AppendFormat(_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0") == "1"
                        ? " AND (i.item_brand IN({0})) " : " AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", dataRightTypeValues);
                }
                else if (dataRightType == DataRightType.类型)
                {
                    where.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", dataRightTypeValues);
                }
            }

            return string.Format(@"SELECT {0}
FROM    t_bd_item_info i ,
        t_im_sheet_master m ,
        t_im_sheet_detail d ,
        t_bd_branch_info C {3}
WHERE 1=1 {1}
GROUP BY {2}", TrySelect, where, TryGroupBy, TryTables);
        }

        /// <summary>条件存在且去空格后非空（与 GetParams 的判断相同）</summary>
        private static bool HasCondition(Dictionary<string, JToken> conditions, string key)
        {
            return conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>()?.Trim());
        }
    }
}
