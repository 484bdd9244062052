using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 门商品资料查询 的应用服务
    /// </summary>
    public class RptBranchItemQueryAppService : BaseReportAppService<RptBranchItemQueryDTO>
    {

        /// <summary>
        /// An empty string means this report has no totals row.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "";
        }

        protected override string GetDefaultSort()
        {
           return "item_no";
        }

        /// <summary>
        /// Supplier, branch, class and sub-barcode filters match by prefix. Item number is matched
        /// anywhere in the code, because it is wrapped in "%" on both sides.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ps = new List<SqlParameter>();

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            { // 供应商编号
                ps.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() +"%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            { // 门店编号
                ps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() +"%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            { //商品编码
                // A leading "%" lets the value match in the middle of a code, for example "23"
                // matches "01234".
                ps.Add(new SqlParameter("@item_no", "%"+ conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            { // 商品分类编号
                ps.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()+ "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            { // 副条码编码
                ps.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim()+ "%"));
            }
           

            return ps;
        }

    }
}
