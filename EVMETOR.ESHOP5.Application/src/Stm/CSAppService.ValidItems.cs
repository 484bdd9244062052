/*
 * Builds branch-area lists and filters, and checks items against stock-management, bundling and
 * scrapped rules. Convert2BranchAreaDTO and CreateBranchAreaWhereExpression both read a "type"
 * entry from queryParams, treating a missing key as an empty string. The item methods share one
 * rule set: an item fails when it does not manage stock and is not a bundle, or when its sale_flag
 * is "2". GetInValidQueryableItems reports every failing item in one message, while
 * CheckItemIsValid stops at the first failed check for one item.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
public partial class CSAppService : BaseSheetAppService<CSMasterDTO, CSDetailDTO, CSOrderDTO, t_im_comb_split_master, t_im_comb_split_detail>
{
    public virtual List<BranchAreaDTO> Convert2BranchAreaDTO(IQueryable<t_bd_branch_area> query, Dictionary<string, object> queryParams)
    {
        // A missing key yields an empty string; a present value is read by calling
        // ToObject<string> on it dynamically.
        string type = false == queryParams.ContainsKey("type") ? "" : ((dynamic)queryParams["type"]).ToObject<string>();
        var pCode = new
        {
            pid = (string)(false == queryParams.ContainsKey("pid") ? "" : ((dynamic)queryParams["pid"]).ToObject<string>())
        };
        // Type "1" with no pid selects only top-level areas, whose parent is null or empty.
        if (false == string.IsNullOrEmpty(type) && "1".Equals(type) && string.IsNullOrEmpty(pCode.pid))
            query = query.Where(p => p.branch_cls_parent == null || p.branch_cls_parent == "");
        // A non-empty pid narrows the query to direct children of that area whatever the type.
        if (false == string.IsNullOrEmpty(pCode.pid))
            query = query.Where(p => p.branch_cls_parent == pCode.pid);
        // Example: code " 01 " named "North" becomes id "01" and name "[01]North".
        var queryStore = query.Distinct().Select(c => new BranchAreaDTO
        {
            id = c.branch_clsno.Trim(),
            name = "[" + c.branch_clsno.Trim() + "]" + c.branch_clsname,
            pid = c.branch_cls_parent.Trim()
        });
        return queryStore.ToList();
    }
    public virtual List<Expression<Func<t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
    {
        var where = new List<Expression<Func<t_bd_branch_area, bool>>>();
        string type = false == queryParams.ContainsKey("type") ? "" : ((dynamic)queryParams["type"]).ToObject<string>();
        // Any type other than "0" returns an empty list.
        if ("0".Equals(type))
        {
            // areaNo must be non-null, because Trim is called on it before the emptiness check.
            if (isArea && false == string.IsNullOrEmpty(areaNo.Trim()))
                where.Add(p => p.branch_clsno == areaNo.Trim());
        }
        return where;
    }
    protected IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
    {
        IQueryable<InnerItemInfo> queryableItems = items;
        // Keeps only items that manage stock and are not scrapped.
        queryableItems = queryableItems.Where(e => e.item_stock == "1");
        queryableItems = queryableItems.Where(e => e.sale_flag != "2");
        return queryableItems;
    }
    /// <summary>
    /// 验证传入的所有商品（其中if条件里的判断作废此逻辑）
    /// </summary>
    /// <param name="items">要验证的商品</param>
    /// <param name="msg">输出的错误提示</param>
    /// <returns>始终返回true</returns>
    protected bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
    {
        IQueryable<InnerItemInfo> queryableItems = items;
        // && binds tighter than ||, so this selects (no stock management and not a bundle) or
        // scrapped.
        queryableItems = queryableItems.Where(e => e.item_stock != "1" && e.combine_sta != "1" || e.sale_flag == "2");
        List<InnerItemInfo> invalidItems = queryableItems.ToList();
        if (invalidItems.Count <= 0)
            msg = string.Empty;
        else
        {
            string item1NoValPrefix = string.Empty;
            string item2NoValPrefix = string.Empty;
            string nonComboNoValPrefix = string.Empty;
            string itemScrappedNoValPrefix = string.Empty;
            msg = string.Empty;
            foreach (InnerItemInfo item in invalidItems)
            {
                // An item matching both rules is listed only in this first group.
                if (item.item_stock != "1" && item.combine_sta != "1")
                {
                    //不管理库存并且非捆绑商品
                    if (string.IsNullOrWhiteSpace(nonComboNoValPrefix))
                        nonComboNoValPrefix = "<br>不管理库存并且非捆绑商品：";
                    // Every number is followed by a comma, so the list always ends with one.
                    nonComboNoValPrefix += $"{item.item_no},";
                }
                else if (item.sale_flag == "2")
                {
                    //已淘汰的商品
                    if (string.IsNullOrWhiteSpace(itemScrappedNoValPrefix))
                        itemScrappedNoValPrefix = "<br>已淘汰：";
                    itemScrappedNoValPrefix += $"{item.item_no},";
                }
            }

            if (false == string.IsNullOrWhiteSpace(item1NoValPrefix))
            {
                item1NoValPrefix = item1NoValPrefix.Substring(0, item1NoValPrefix.Length - 1);
                msg += $"{item1NoValPrefix}。";
            }
            if (false == string.IsNullOrWhiteSpace(item2NoValPrefix))
            {
                item2NoValPrefix = item2NoValPrefix.Substring(0, item2NoValPrefix.Length - 1);
                msg += $"{item2NoValPrefix}。";
            }
            if (false == string.IsNullOrWhiteSpace(nonComboNoValPrefix))
            {
                // Drops the trailing comma and appends a full stop, so "<br>…：A1,B2," becomes
                // "<br>…：A1,B2。".
                nonComboNoValPrefix = nonComboNoValPrefix.Substring(0, nonComboNoValPrefix.Length - 1);
                msg += $"{nonComboNoValPrefix}。";
            }
            if (false == string.IsNullOrWhiteSpace(itemScrappedNoValPrefix))
            {
                itemScrappedNoValPrefix = itemScrappedNoValPrefix.Substring(0, itemScrappedNoValPrefix.Length - 1);
                msg += $"{itemScrappedNoValPrefix}。";
            }
        }
        return true;
    }
    /// <summary>
    /// Runs the checks in a fixed order: status, then stock/bundle, then scrapped. msg is set only
    /// on failure and is left unchanged when true is returned.
    /// </summary>
    protected bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
    {
        // Any status other than "1" rejects the item before the other checks run.
        if (item.status != "1")
        {
            msg = $"商品【{item.item_no}】不允许调整！";
            return false;
        }
        if (item.item_stock != "1" && item.combine_sta != "1")
        {
            msg = $"商品【{item.item_no}】不管理库存并且非捆绑商品，禁止发生仓库业务！";
            return false;
        }
        if (item.sale_flag == "2")
        {
            msg = $"商品【{item.item_no}】已淘汰，禁止发生任何业务！";
            return false;
        }
        return true;
    }
}
}
