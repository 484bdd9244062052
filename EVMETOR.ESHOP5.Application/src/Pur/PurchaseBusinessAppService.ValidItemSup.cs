/*
 * Checks whether an item may be added to a purchase document, returning 1 when it passes and 0
 * when it fails. ValidItemSup reads trade type, branch header and branch number from the query
 * parameters, using defaults when they are absent. With main-supplier mode on, it finds the item's
 * main supplier and compares it with the chosen supplier. It first looks at the branch's active
 * own items joined to branch prices, then falls back to checkItemNo, which reads the item master's
 * main_supcust only when price data grants allow it. With the mode off, it only requires the item
 * to be active in the branch's own item list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public abstract partial class PurchaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>
        : BaseFSBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>
        where TMasterDTO : BaseBusinessMasterDTO
        where TDetailDTO : BaseFSBusinessDetailDTO, new()
        where TItemDTO : BaseItemDTO
        where TBarcodeDTO : BaseBarcodeQtyDTO
        where TMaster : BaseBusinessMaster, new()
        where TDetail : BaseBusinessDetail
    {
        /// <summary>
        /// Only the supplier-mismatch path fills msg; the other rejection returns 0 and leaves msg
        /// as it was.
        /// </summary>
        protected int ValidItemSup(string item_no, string curOperId, Dictionary<string, object> queryParams, ref string msg)
        {
            string tradeType = queryParams.ContainsKey("TradeType") ? SIConverter.TryStr(queryParams["TradeType"]) : "0"; //进销模式为空时默认为0
            // bool.Parse accepts only true or false, in any letter case, and throws
            // FormatException for other text.
            bool isBranchLeague = queryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(queryParams["IsBranchLeague"], "false")) : false;
            string branchHeader = queryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(queryParams["BranchHeader"]) : "0000";
            string branchNo = queryParams.ContainsKey("branch_no") ? SIConverter.TryStr(queryParams["branch_no"]) : "";
            if (_poSetSrv.UseMainSupply()) //校验是否启用主供应商
            {
                var supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
                var supNo = string.Empty;
                // An empty or missing supplyNo skips the supplier check entirely, so the item
                // passes with 1.
                if (string.IsNullOrEmpty(supplyNo) == false)
                {
                    //主供应商优先级：购入门店>商品信息>总部ib_item_351
                    if (tradeType == "1" || branchHeader != "0000")
                    {
                        // The branch used is branch_no when tradeType is "1", and branchHeader
                        // otherwise; for example tradeType "0" with header "0101" looks up branch
                        // "0101".
                        var model = new { item_no = item_no, branchNo = (tradeType == "1" ? branchNo : branchHeader) };
                        // The join matches branch and item on both sides and yields the
                        // branch-price supplier for each active own-item row of that branch.
                        var supList = Repository.t_bd_item_self.Join(
                        Repository.t_pc_branch_price,
                        its => new { BranchNo = its.branch_no, ItemNo = its.item_no },
                        ibs => new { BranchNo = ibs.branch_no, ItemNo = ibs.item_no }, (its, ibs) => new { its = its, ibs = ibs })
                        .Where(joined => joined.its.branch_no == model.branchNo && joined.its.status == "1" && joined.its.item_no == model.item_no).Select(a => a.ibs.supcust_no);
                        // This takes the first supplier returned, or an empty string when the
                        // branch has no matching row.
                        supNo = supList.DefaultIfEmpty("").First();
                        if (string.IsNullOrEmpty(supNo))
                        {
                            // An empty branch supplier falls back to the main supplier on the item
                            // master, filtered by the operator's data grant.
                            supNo = checkItemNo(item_no, curOperId);
                        }
                    }
                    else
                    {
                        supNo = checkItemNo(item_no, curOperId);
                    }
                    // An empty supNo is not a mismatch, so items with no known main supplier pass.
                    // Both sides are trimmed before an exact, case-sensitive comparison.
                    if (string.IsNullOrEmpty(supNo) == false && supNo.Trim() != supplyNo.Trim())
                    {
                        msg = "该商品【" + item_no + "】的主供应商与当前选择的供应商不符！";
                        return 0;
                    }
                }
            }
            #region 省市联盟条件验证
            else
            {
                // Applies when buying into a branch, or when a branch header other than "0000" is
                // set.
                if (tradeType == "1" || branchHeader != "0000") //门店购进或要货时有效
                {
                    var model = new { item_no = item_no, branchNo = (tradeType == "1" ? branchNo : branchHeader) };
                    var itList = Repository.t_bd_item_self.Where(its => its.branch_no == model.branchNo && its.item_no == model.item_no && its.status == "1").Select(a => a.item_no).ToList();
                    // An item that is not active in that branch's own list is rejected.
                    if (itList.Count() == 0)
                    {
                        return 0;
                    }
                }
            }
            #endregion 省市联盟条件验证
            return 1;
        }

        /// <summary>
        /// Returns the item's main_supcust only when setting price_data_grant is "1", the operator
        /// has a data grant, the grant covers the item and the item is active; every other case
        /// returns an empty string.
        /// </summary>
        protected string checkItemNo(string item_no ,string curOperId)
        {   //获取商品主供应商
            DataRightType type;
            string Data;

            bool price_data_grant = _sysSetSrv.GetSystemValByVarId("price_data_grant", null) == "1";
            // CheckDataGrant supplies the grant kind in type and the granted codes in Data as one
            // comma-separated string.
            bool validGrant = CheckDataGrant(curOperId, out type, out Data);

            if (price_data_grant)
            {
                if (validGrant)
                {
                    string[] grantBBData = Data.Split(',');
                    for (int i = 0; i < grantBBData.Length; i++)
                    {
                        // Quotes are stripped so that "'01','02'" becomes the codes 01 and 02.
                        grantBBData[i] = grantBBData[i].Replace("'", "");
                    }

                    var model = Repository.t_bd_item_info.FirstOrDefault(p => p.item_no == item_no && p.status == "1");
                    if (type == DataRightType.BrandType)
                    {
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // With brand_one_level_6bit set to "1", the whole brand code must be
                        // granted exactly.
                        if (brand_one_level_6bit == "1")
                        {
                            if (model == null)
                                return string.Empty;
                            if (Array.IndexOf(grantBBData, model.item_brand) != -1)
                                return model.main_supcust;
                            else
                                return string.Empty;


                        }
                        else
                        {
                            if (model == null)
                                return string.Empty;
                            // Otherwise a grant of the brand's first two or first one characters
                            // is enough; brand "0203" passes with granted code "02".
                            if (Array.IndexOf(grantBBData, model.item_brand.Substring(0, 2)) != -1 || Array.IndexOf(grantBBData, model.item_brand.Substring(0, 1)) != -1)
                                return model.main_supcust;
                            else
                                return string.Empty;

                        }

                    }
                    else if (type == DataRightType.ClassifyType)
                    {
                        if (model == null)
                            return string.Empty;

                        // Category grants work the same way on the first two characters, trimmed,
                        // or the first character of item_clsno.
                        if (Array.IndexOf(grantBBData, model.item_clsno.Substring(0, 2).Trim()) != -1 || Array.IndexOf(grantBBData, model.item_clsno.Substring(0, 1)) != -1)
                            return model.main_supcust;
                        else
                            return string.Empty;
                    }
                    else if (type == DataRightType.All)
                    {
                        // Grant kind All returns the main supplier of any active item without
                        // checking codes.
                        if (model == null)
                            return string.Empty;
                        return model.main_supcust;
                    }

                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }
            // Reached when the grant kind is none of brand, category or All.
            return string.Empty;
        }
    }
}
