/*
 * Builds a list of predicate expressions over branch records from optional query parameters, each
 * entry being one separate filter. Closed branches are always excluded; text, trade-type and class
 * filters are added only when their parameter is non-empty. The area filter, when it applies, is
 * added last and ends the method. Otherwise a final filter based on the login branch is added.
 */
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.PublicComponent;
using System.Web;
namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CSAppService : BaseSheetAppService<CSMasterDTO, CSDetailDTO, CSOrderDTO, t_im_comb_split_master, t_im_comb_split_detail>
    {
        
        public virtual List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            var list = new List<Expression<Func<t_bd_branch_info, bool>>>();
            // Absent keys fall back to an empty string; present values are read through a dynamic
            // ToObject<string>() call.
            string query = queryParams.ContainsKey("query") ? ((dynamic)queryParams["query"]).ToObject<string>() : "";

            string clsNo = queryParams.ContainsKey("clsNo") ? ((dynamic)queryParams["clsNo"]).ToObject<string>() : "";
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            //增加交易类型条件
            string tradeType = queryParams.ContainsKey("tradeType") ? ((dynamic)queryParams["tradeType"]).ToObject<string>() : "";
            //反选交易类型
            string filterTradeType = queryParams.ContainsKey("filterTradeType") ? ((dynamic)queryParams["filterTradeType"]).ToObject<string>() : "";
            // Unlike the other keys, this value is assigned from the dynamic entry directly, with
            // no ToObject call.
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? (dynamic)queryParams["loginBranchNo"] : "";

            // Added unconditionally, so every result includes this filter.
            list.Add(e => e.IsClose != "1" );

            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                list.Add(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }

            if (!string.IsNullOrEmpty(tradeType))
            {
                // The value is split on '|', e.g. "1|2" gives ["1","2"], and a branch is kept when
                // its trade_type is one of them.
                List<string> tradeTypes = tradeType.Split('|').ToList();
                list.Add(s => tradeTypes.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeType))
            {
                List<string> tradeTypes = filterTradeType.Split('|').ToList();
                // Same split as above, but branches whose trade_type is listed are dropped.
                list.Add(s => !tradeTypes.Contains(s.trade_type));
            }

            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                list.Add(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            // Returning here skips the login-branch restriction entirely.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                list.Add(e => e.branch_clsno.StartsWith(areaNo.Trim()) && e.branch_header == "0000");
                return list;
            }

            // E.g. "0001" keeps branches whose branch_no starts with "0001"; "0000" instead keeps
            // branches whose header is "0000".
            if (loginBranchNo.Trim() != "0000")
            {
                list.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
            }
            else
            {
                list.Add(e => e.branch_header == "0000");
            }
            return list;
        }
    }
}
