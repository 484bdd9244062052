/*
 * Looks up items for a purchase document by item number and stock branch, narrows the matches by
 * the operator's branch, supplier and item type, and converts what is left into item DTOs. Query
 * parameters come in as a loosely typed dictionary, and missing keys fall back to defaults. A
 * failed check sets msg and returns 0. Success returns the number of DTOs that getItemsEx
 * produced.
 */
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using System.Web;
using System.Drawing.Imaging;
using Newtonsoft.Json;
using System.Data.Entity.Core.EntityClient;
using JALVINO.Mall.Service;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class POAppService : PurchaseBusinessAppService<POMasterDTO, PODetailDTO, POOrderDTO, POItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {

        public override int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out List<POItemDTO> itemDTO, ref string msg, string gridPattern = "Standard")
        {
            // The out list stays null on every early return of 0, and only the final getItemsEx
            // call fills it.
            itemDTO = null;

            bool isProCodeOpen = SysSettingSrv.IsProCodeOpen();
            bool AddMisPrice = _poSetSrv.UseMainSupply();
            _poSetSrv.PosPluFreshNo();

            #region
            // Each key is optional: a missing key means a non-exact match, a page size of 200, or
            // an empty string for the other values.
            var isItemExactMatch = SIConverter.TryBool(queryParams.ContainsKey("isItemExactMatch") ? queryParams["isItemExactMatch"] : false);
            var popPageSizeSet = SIConverter.TryInt(queryParams.ContainsKey("popPageSizeSet") ? queryParams["popPageSizeSet"] : 200);
            var itemNo = Convert.ToString(queryParams.ContainsKey("itemNo") ? queryParams["itemNo"] : "");
            string filterItemNoType =Convert.ToString( queryParams.ContainsKey("filterItemNoType") ? queryParams["filterItemNoType"] : "");
            var requirePlace = Convert.ToString(queryParams.ContainsKey("requirePlace") ? queryParams["requirePlace"] : "");
            var supplyNo = Convert.ToString(queryParams.ContainsKey("supplyNo") ? queryParams["supplyNo"] : "");

            #endregion

            // A non-exact search wraps the item number in % wildcards, so "A01" becomes "%A01%".
            // The Trim further down turns it back into "A01" for the messages.
            if (!isItemExactMatch)
                itemNo = "%" + itemNo + "%";
            // These bind @branchno to the stock number and @itemno to the item number, wrapped or
            // not, for the SQL that GetItemsByBaseWhereSQL builds.
            var parms = new List<SqlParameter>(){
                new SqlParameter("@branchno", stockNo),
                new SqlParameter("@itemno", itemNo)
            }; //拼sql
            var queryItemSql = GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo, gridPattern);


            // The rows read here are the candidate list that every later filter narrows.
            var itemDTOLst = Repository.QueryReadUncommitted<InnerItemInfo>(queryItemSql, parms.ToArray()).ToList();


            #region 找主供应商属于本店或批发的款
            //找主供应商属于本店或批发的款

            itemNo = itemNo.Trim(new char[] { '%' });

            // Set when branch-based narrowing runs; it makes the single-item supplier check below
            // skip its own supplier filter.
            bool HaveFind = false;

            // Finds the header and trade type of the current operator's branch. When no joined row
            // exists the result is null, and no branch narrowing takes place.
            var branch = (from op in Repository.t_sys_operator
                          join br in Repository.t_bd_branch_info
                          on op.branch_no equals br.branch_no
                          where op.oper_id == curOperId
                          select new { branch_header = br.branch_header, trade_type = br.trade_type }).FirstOrDefault();


            if (branch != null)
            {
                if (branch.trade_type == "1" || branch.branch_header != "0000")
                {

                    HaveFind = true;

                    string branchNo1 = "";

                    // Trade type "1" uses the current branch's own item list. Any other branch
                    // that got here uses its header branch's list.
                    if (branch.trade_type == "1")
                    {
                        branchNo1 = curBranchNo;

                    }
                    else
                    {
                        branchNo1 = branch.branch_header;
                    }
                    List<string> supItemLst = Repository.t_bd_item_self
                            .Where(its => its.branch_no == branchNo1 && its.status == "1")
                            .Select(its => its.item_no)
                            .ToList();
                    // Keeps only candidates that have a status "1" row in t_bd_item_self for the
                    // chosen branch.
                    itemDTOLst = itemDTOLst.Where(k => supItemLst.Contains(k.ItemNo)).ToList();


                    if (AddMisPrice)
                    {
                        #region wwww
                            // 网络价格导入

                            var pcBranchs = Repository.t_pc_branch_price
                              .Where(x => x.branch_no == branchNo1 &&
                                 x.supcust_no == supplyNo);

                            // With the main-supply setting on, candidates must also have a price
                            // row for this branch and the selected supplier.
                            itemDTOLst = itemDTOLst.Where(k => pcBranchs.Select(a => a.item_no).ToList().Contains(k.ItemNo)).ToList();

                        #endregion

                    }


                }
            }



            // A single match gets the supplier and item-type checks here. Zero or several matches
            // go to ValidItemSup instead.
            if (itemDTOLst.Count == 1)
            {

                //网络价格导入
                // 价格管理，只导入本供应商的款商品数据
                 
                if (AddMisPrice && !HaveFind)
                {
                    supplyNo = Convert.ToString( queryParams.ContainsKey("supplyNo") ? queryParams["supplyNo"] : "");

                    // The single item must name the selected supplier. If it does not, the list
                    // becomes empty and the call fails with a message.
                    itemDTOLst = itemDTOLst.Where(x => x.SupplierNo == supplyNo).ToList();

                    if (itemDTOLst.Count == 0)
                    {
                        msg = "该商品【" + itemNo + "】的主供应商与当前选择的供应商不符！";
                        return 0;
                    }
                }

                if (!String.IsNullOrEmpty(filterItemNoType))
                {
                    // When an item type filter is given, an item of a different type is rejected,
                    // and the message uses that type's description.
                    itemDTOLst = itemDTOLst.Where(k => k.ItemNoType == filterItemNoType).ToList();
                    if (itemDTOLst.Count == 0)
                    {
                        String desc = GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + itemNo + "】属于【" + desc + "】,不允许" + desc + "发生业务！";
                        return 0;
                    }
                }

            }
            else
            {
                if (ValidItemSup(itemNo, curOperId, queryParams, ref msg) == 0)
                {
                    return 0;
                }
            }


            #endregion

            //商品验证
            List<InnerItemInfo> queryableItems = null;
            // ValidateItems fills queryableItems. A result of 0 means it has already written the
            // reason into msg.
            var valRes = ValidateItems(itemDTOLst, itemNo, out queryableItems, ref msg);
            if (valRes == 0) return 0;
            var queryildq = DistinctQueryableItems(queryableItems, gridPattern);

            int ildq = queryildq.Count;
            // Only the first distinct row is checked for the bundle flag "1".
            var fi = queryildq.First();

            //商品入参验证：类型为捆绑的商品不能在该模块发生业务
            if (string.Equals(fi.combine_sta, "1"))
            {
                msg = "款号【" + itemNo + "】类型为捆绑商品, 不允许发生业务！";
                return 0;
            }

            // getItemsEx builds the DTOs from the distinct rows, and their count becomes the
            // return value.
            getItemsEx(ref itemDTO, ref msg, isProCodeOpen, queryildq);
            return itemDTO.Count;
        }

        
    }
}
