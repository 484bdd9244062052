/*
 * Builds a list of filter expressions over branch records from a loosely typed parameter
 * dictionary and returns it for the caller to apply. Closed branches are always excluded. Id,
 * include and exclude trade-type filters are added only when their parameters are present. Exactly
 * one scope filter is then chosen from the area flag, the area number and the login branch.
 */
using Newtonsoft.Json;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CSAppService : BaseSheetAppService<CSMasterDTO, CSDetailDTO, CSOrderDTO, t_im_comb_split_master, t_im_comb_split_detail>
    {
        #region 构建查询门店表达式
        /// <summary>
        /// 生成门店查询表达式
        /// </summary>
        /// <param name="isArea">是否区域</param>
        /// <param name="areaNo">区域</param>
        /// <returns></returns>
        public virtual List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(
          bool isArea, string areaNo, Dictionary<string, dynamic> queryParams)
        {
            List<Expression<Func<t_bd_branch_info, bool>>> expressionList =
              new List<Expression<Func<t_bd_branch_info, bool>>>();
            // When the id, tradeType or filterTradeType key is absent, its value becomes an empty
            // string and its filter below is skipped.
            string query = queryParams.ContainsKey("id")
              ? queryParams["id"].ToObject<string>()
              : "";
            string allowTradeTypeParam = queryParams.ContainsKey("tradeType")
              ? queryParams["tradeType"].ToObject<string>()
              : "";
            string filterTradeTypeParam = queryParams.ContainsKey("filterTradeType")
              ? queryParams["filterTradeType"].ToObject<string>()
              : "";
            string type = queryParams.ContainsKey("type")
              ? queryParams["type"].ToObject<string>()
              : "";
            // The loginBranchNo value is assigned from the dynamic value directly, so it is
            // converted to a string at runtime rather than through ToObject.
            string loginBranchNo =
              queryParams.ContainsKey("loginBranchNo")
              ? queryParams["loginBranchNo"]
              : "";
            
            expressionList.Add((Expression<Func<t_bd_branch_info, bool>>)
              (b => b.IsClose != "1"));
            // The id matches as a substring of branch_no after trimming, so "01" keeps both "0101"
            // and "2010".
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
                expressionList.Add((Expression<Func<t_bd_branch_info, bool>>)
                    (e => e.branch_no.Contains(query.Trim())));
            if (!string.IsNullOrEmpty(allowTradeTypeParam))
            {
                // The value is pipe-separated: "A|B" becomes ["A","B"] and keeps branches whose
                // trade_type is A or B.
                List<string> allowTradeTypeArr = allowTradeTypeParam.Split('|').ToList<string>();
                expressionList.Add((Expression<Func<t_bd_branch_info, bool>>)
                    (s => allowTradeTypeArr.Contains(s.trade_type)));
            }
            if (!string.IsNullOrEmpty(filterTradeTypeParam))
            {
                // This works like the include list but negated, so the listed trade types are
                // dropped.
                List<string> filterTradeTypeArr = filterTradeTypeParam.Split('|').ToList<string>();
                expressionList.Add((Expression<Func<t_bd_branch_info, bool>>)
                    (s => !filterTradeTypeArr.Contains(s.trade_type)));
            }
            // The area branch keeps header branches of that area. Otherwise, login "0101" keeps
            // branches whose first four characters are "0101". Login "0000" keeps all header
            // branches.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                expressionList.Add((Expression<Func<t_bd_branch_info, bool>>)
                    (e => e.branch_clsno == areaNo.Trim() && e.branch_header
                    == "0000"));
            else if (loginBranchNo.Trim() != "0000")
                expressionList.Add((Expression<Func<t_bd_branch_info, bool>>)
                    (e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim()));
            else
                expressionList.Add((Expression<Func<t_bd_branch_info, bool>>)
                    (e => e.branch_header == "0000"));
            return expressionList;
        }

        #endregion
    }
}
