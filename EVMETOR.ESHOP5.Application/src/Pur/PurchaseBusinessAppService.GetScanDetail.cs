/*
 * Turns a scanned code into one purchase detail row, returning 1 with the detail or 0 with a
 * message in msg. A code that starts with the configured fresh prefix is first parsed by
 * FreshItemParse, and for scale items the parsed item code replaces the scanned one. The item
 * query is then narrowed by the operator's branch item list and by extra conditions from
 * dicQueryParams. After supplier and item checks, the chosen item gets its price, name and
 * discount before it is converted to the detail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;
using System.Data;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public abstract
        partial class
        PurchaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>
        : BaseFSBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>
        where TMasterDTO : BaseBusinessMasterDTO
        where TDetailDTO : BaseFSBusinessDetailDTO,new()
        where TItemDTO : BaseItemDTO
        where TBarcodeDTO : BaseBarcodeQtyDTO
        where TMaster : BaseBusinessMaster, new()
        where TDetail : BaseBusinessDetail

    {
        /// <summary>
        /// 此为扫描单据详细资料方法，若是生鲜管理数据要特殊处理
        /// </summary>
        /// <param name="itemNo">扫描商品码</param>
        /// <param name="count">数量</param>
        public override int GetScanDetail(string stockNo, string itemNo, decimal? count, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, out TDetailDTO detailDTO, ref string msg)
        {
            itemNo = ItemConvert(itemNo);
            detailDTO = null;

            //扫描进来的商品条码来源于生鲜管理系统打包制成的条码
            //判断是否为生鲜扫描商品
            //itemCode    itemNo
            string sSpecialitemNo = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22");//商品条码前缀
            //取商品编码-条码 itemNo
            string sitemCode = "";
            //是生鲜商品
            bool bscale = false;
            bool bspecialitem = false; ;
            decimal decnum = 0;
            decimal decprice = 0;

            // The prefix test only runs when the setting is non-empty; with the default "22", a
            // code like "22..." is sent to FreshItemParse, which fills the ref values.
            if (!string.IsNullOrEmpty(sSpecialitemNo) && itemNo.StartsWith(sSpecialitemNo))
            {
                FreshItemParse(sSpecialitemNo, itemNo.Trim(), ref sitemCode, ref bscale, ref bspecialitem, ref decnum, ref decprice);

                if (bscale == true)
                {
                    // Only a code parsed as a scale item is replaced; otherwise the scanned code
                    // is kept for the query and the messages.
                    itemNo = sitemCode;
                }
            }

            var itemList = new List<string> { itemNo };
            // A missing key gives an empty string: no place selects the query without places, and
            // no discount leaves num1 as priced.
            string place = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";
            string discount = dicQueryParams.ContainsKey("discount") ? Convert.ToString(dicQueryParams["discount"]) : "";
            IQueryable<InnerItemInfo> queryable = string.IsNullOrEmpty(place)
                    ? GetInQueryableItems(stockNo, curOperId, itemList)
                        : GetInQueryableItemsWithPlaces(stockNo, curOperId, itemList);

            //子供应商深入到二级权限过滤
            var queryOpData = from op in base.Repository.t_sys_operator
                              join br in base.Repository.t_bd_branch_info
                              on op.branch_no equals br.branch_no
                              select new { op, br };
            //范围权限过滤          
            queryOpData = queryOpData.Where(x => x.op.oper_id == curOperId);
            // If the operator has no joined branch row, this is null and the query is not narrowed
            // by branch items.
            var branchHeaderTradeType = queryOpData.Select(o => new { branch_header = o.br.branch_header, trade_type = o.br.trade_type })
                .FirstOrDefault();
            if (branchHeaderTradeType != null)
            {
                //如果是直营店，直接用柜组权限到总部权限部分
                if ((branchHeaderTradeType.trade_type == "1") || (branchHeaderTradeType.branch_header != "0000" && branchHeaderTradeType.branch_header != ""))
                {
                    string branchNo = branchHeaderTradeType.trade_type == "1" ? curBranchNo : branchHeaderTradeType.branch_header;
                    // The list is loaded before it is used in Contains on the still-unexecuted
                    // query.
                    List<string> supItemLst = Repository.t_bd_item_self.Where(its => its.branch_no == branchNo && its.status == "1")
                        .Select(its => its.item_no).ToList();
                    queryable = queryable.Where(i => supItemLst.Contains(i.item_no));
                }
            }

            //供应商商品扩展查询条件
            var whereLst = this.CreateScanWhereExpr(dicQueryParams);
            if (whereLst != null && whereLst.Count > 0)
            {
                foreach (var where in whereLst)
                {
                    queryable = queryable.Where(where);
                }
            }

            // The supplier check runs before the item query is executed, and returns 0 with msg as
            // ValidItemSup set it.
            if(ValidItemSup(itemNo, curOperId,dicQueryParams,ref msg)==0)
            {
                return 0;
            }

            // The built query is executed only here, with all filters applied.
            var resultTemp = queryable.ToList();
            List<InnerItemInfo> firstItem;
            var validResult = ValidateItems(resultTemp, itemNo, out firstItem, ref msg);
            if (validResult == 0)
            {
                return 0;
            }
            InnerItemInfo info2 = GetFirstItem(itemNo, firstItem);
            if (bscale == true)
            {
                if (bspecialitem == true)
                {
                    // For a scale item flagged special, the quantity becomes the price value
                    // parsed from the code instead of the passed count.
                    count = decprice;
                }
            }
            
            if (info2 != null)
            {
                CompletePriceInfo(info2, stockNo, dicQueryParams, curOperId, curBranchNo);
                CompleteProCodeName(info2);
                if (!string.IsNullOrEmpty(discount))
                {
                    // Set after CompletePriceInfo so the passed discount overrides the computed
                    // num1.
                    info2.num1 = Convert.ToDecimal(discount);
                }

                detailDTO = Convert2TDetailDTO(info2, itemNo);
                // The quantity is set before FreshDeatil, which gets the scale flags and parsed
                // number.
                detailDTO.real_qty = count;
                FreshDeatil(detailDTO, bscale, decnum, bspecialitem);
                RefreshScanDetailDTO(detailDTO);
                return 1;
            }
            msg = "商品【" + itemNo + "】不存在！";
            return 0;
        }

    }
}
