/*
 * Builds the branch filters for the stock sheet screens by starting from the base class's
 * expression lists and appending extra conditions taken from the request parameters. Both
 * overrides read "type", "loginBranchNo" and "branchHeader" from queryParams, and a missing key
 * becomes an empty string. The ById variant narrows only when type is "0". The general variant
 * always adds a login-branch or head-office condition, then adds an area condition for type "0".
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class IOAppService : BaseFSBusinessAppService<IOMasterDTO, IODetailDTO, IOOrderDTO, IOItemDTO, BaseBarcodeQtyDTO, 
        t_im_sheet_master, t_im_sheet_detail>
    {

        /// <summary>
        /// 出入库、库调 需求查询服务类
        /// 判断出库参数 出入库类型 type 0出库 1入库 2
        /// 调拔调 3
        /// </summary>
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(
            bool isArea, string areaNo, Dictionary<string, dynamic> queryParams)
        {
            // Conditions are appended to the base list, so the base filters always still apply.
            var whereExpressions = base.CreateBranchByIdWhereExpression(isArea, areaNo, queryParams);

            // An empty sheetType skips all the extra narrowing below.
            string sheetType = queryParams.ContainsKey("type") ? queryParams["type"].ToObject<string>() : "";

            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "";
            string branchHeader = queryParams.ContainsKey("branchHeader") ? queryParams["branchHeader"] : "";
           
            // Only type "0" narrows; any other type returns the base filters unchanged.
            if (!string.IsNullOrEmpty(sheetType) && "0".Equals(sheetType))
            {
                if (isArea && !string.IsNullOrEmpty(areaNo.Trim()) && branchHeader == "0000")//区域总部的出入库和库调操作，只允许选择本区域的门店
                {
                    // Area headquarters: only branches whose branch_clsno equals the trimmed area
                    // number.
                    whereExpressions.Add(e => areaNo.Trim() == e.branch_clsno);
                }
                else if (loginBranchNo.Trim() == "0000")//表示总也可以出库调拔门店
                {
                }
                else//门店的出入库和库调操作，只允许选择本门店编号前缀的门店
                {
                    // Example: loginBranchNo "0012" keeps branches whose branch_no starts with
                    // "0012", such as "001205".
                    whereExpressions.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                }
            }

            return whereExpressions;
        }


        /// <summary>
        /// 获取门店的查询条件
        /// </summary>
        public override List<System.Linq.Expressions.Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(
            bool isArea, string areaNo, Dictionary<string, dynamic> queryParams)
        {
            var whereExpressions = base.CreateBranchWhereExpression(isArea, areaNo, queryParams);
            string sheetType = queryParams.ContainsKey("type") ? queryParams["type"].ToObject<string>() : "";
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "";
            string branchHeader = queryParams.ContainsKey("branchHeader") ? queryParams["branchHeader"] : "";
            SysSettingService sysSetting = new SysSettingService();
            // The setting defaults to "0", so the flag is true only when the stored value is "1".
            bool ispdOrCZby = sysSetting.GetSystemValByVarId("isPDorZCbyHead", "0") == "1";
            if (loginBranchNo == "0000" && ispdOrCZby)
            {
                // Head-office login with the setting on: only branches whose branch_header begins
                // with "0000".
                whereExpressions.Add(e => e.branch_header.Substring(0, 4) == "0000");
            }
            else//门店的出入库和库调操作，只允许选择本门店编号前缀的门店
            {
                // This also covers head office when the setting is off, limiting it to branch
                // numbers starting with "0000".
                whereExpressions.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
            }

            if (!string.IsNullOrEmpty(sheetType) && "0".Equals(sheetType))
            {
                // Unlike the ById variant, this area filter also drops branches whose trade_type
                // is "1".
                if (isArea && !string.IsNullOrEmpty(areaNo.Trim()) && branchHeader == "0000")//区域总部的出入库和库调操作，只允许选择本区域的门店,
                {
                    // The area rule applies only when branchHeader is "0000"; otherwise the
                    // login-branch condition above is the only narrowing.
                    whereExpressions.Add(e => areaNo.Trim() == e.branch_clsno && e.trade_type != "1");
                }
            }

            return whereExpressions;
        }
    }
}
