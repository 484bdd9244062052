/*
 * Lists each branch's prices for items, starting from branch price rows and falling back to the
 * item's own sale and base price where the branch value is null. GetSqlString fills the template's
 * {0} slot with an item filter only when item_no is given. GetParams adds the matching @item_no
 * under the same test, so both methods must check the condition the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Entity;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 机构定价
    /// </summary>
    public class RptBranchItemPriceAppService : BasePhoneReportAppService<RptBranchItemPriceDTO>
    {

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string varSql = "";
            StringBuilder sbSql = new StringBuilder();
            // Rows start from t_pc_branch_price, so a branch with no price row for the item is not
            // listed; price comes from fn_get_branch_price for each item and branch pair.
            varSql = @"select b.branch_name,b.branch_no
,ISNULL(bp.sale_price, i.sale_price) as sale_price
,ISNULL(bp.base_price, i.base_price) as base_price,
dbo.fn_get_branch_price(i.item_no,'price',b.branch_no) as price from 
t_pc_branch_price bp
left join t_bd_branch_info b on bp.branch_no=b.branch_no
left join t_bd_item_info i on bp.item_no=i.item_no
where 1=1 {0}";
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND i.item_no=@item_no ");
            }
            // With no item_no the builder is empty and the query returns every branch price row
            // for all items.
            var sql = string.Format(varSql,sbSql);
            return sql;
        }

        /// <summary>
        /// 获取默认的查询语句参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The item code is sent as VarChar sized from its value, so the whole code is
                // compared.
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim()) { SqlDbType = SqlDbType.VarChar });
            }
            return sqlParams;
        }

        protected override string GetDefaultSort()
        {
            // Results are ordered by branch code by default.
            return "b.branch_no";
        }
    }
}
