/*
 * Adjusts how this service lists branch areas, filters items offered for selection and looks up
 * transfer scheme prices. Branch areas can be narrowed to one parent and are flattened into
 * id/name/parent DTOs. The base area conditions apply only when the caller's "type" parameter is
 * "0". Price lookup reads the login branch from the query parameters and passes it to the
 * item-list overload.
 */
using Microsoft.CSharp;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class IOAppService : BaseFSBusinessAppService<IOMasterDTO, IODetailDTO, IOOrderDTO, IOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        public override List<BranchAreaDTO> Convert2BranchAreaDTO(IQueryable<t_bd_branch_area> query, Dictionary<string, object> queryParams)
        {
            // A missing "pid" key becomes an empty string, which skips the parent filter, so every
            // area in the query is returned.
            var pid = Convert.ToString(queryParams.ContainsKey("pid") ? Convert.ToString(queryParams["pid"]) : "");
            if (!string.IsNullOrEmpty(pid))
            {
                query = query.Where(p => p.branch_cls_parent == pid);
            }

            // Codes are trimmed and the name is prefixed with the code in brackets, so code "01 "
            // with name "East" gives "[01]East".
            var result = query.Distinct().Select(c => new BranchAreaDTO
            {
                id = c.branch_clsno.Trim(),
                name = "[" + c.branch_clsno.Trim() + "]" + c.branch_clsname,
                pid = c.branch_cls_parent.Trim()
            });
            return result.ToList();
        }

        public override List<Expression<Func<t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            var result = new List<Expression<Func<t_bd_branch_area, bool>>>();

            // Any value other than "0", including a missing key, leaves the list empty, so no base
            // area conditions are applied.
            var type = Convert.ToString(queryParams.ContainsKey("type") ? Convert.ToString(queryParams["type"]) : "");
            if ("0".Equals(type))
            {
                result.AddRange(base.CreateBranchAreaWhereExpression(isArea, areaNo, queryParams));
            }

            return result;
        }

        /// <summary>
        /// 获取调拨方案价格
        /// </summary>
        /// <param name="toBranchNo">目标门店号</param>
        /// <param name="fromBranchNo">当前门店号/配送中心号</param>
        /// <param name="queryParams">调用端附加的调拨方案查询参数</param>
        /// <param name="itemNos">调拨商品</param>
        /// <returns>调拨方案价格</returns>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // The "loginBranchNo" key must be present, and a value that is not a string fails the
            // cast.
            var loginBranchNo = (string)queryParams["loginBranchNo"];
            return GetSchemePrice(itemNos, toBranchNo, fromBranchNo, loginBranchNo);
        }

        #region 重写商品选择条件

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // The shared base conditions come first, and the combined-item exclusion is appended
            // to them.
            var result = CreateBaseWhereExpr(dicQueryParams);
            // 组合商品不允许出现在 “选择商品”的列表里
            result.Add(e => e.combine_sta != "1");

            return result;
        }
        #endregion
    }
}
