/*
 * Looks up the items a purchase receipt can use for one entered item code and turns them into item
 * DTOs. Query options come from queryParams, a base SQL query loads candidates, and the list is
 * narrowed by the operator's self-run item list and price rows, validated, then filtered by main
 * supplier and category. The result is de-duplicated, rejected if it is a bundle item, and handed
 * to getItemsEx. Every failure returns 0 with itemDTO left null and the reason in msg, so callers
 * must check the count before reading the list.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购进货单应用服务类
    /// </summary>
    public partial class PIAppService : PurchaseBusinessAppService<PIMasterDTO, PIDetailDTO, PIOrderDTO, PIItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// 获得商品数据
        /// </summary>
        public override int GetItems(
            string stockNo,
            Dictionary<string, dynamic> queryParams,
            string curOperId,
            string curBranchNo,
            out List<PIItemDTO> itemDTO,
            ref string msg,
            string gridPattern = "Standard")
        {
            // Set first so that every early return of 0 leaves the out list null rather than
            // unassigned.
            itemDTO = null;

            //是否启用款号
            bool isProCodeOpen = SysSettingSrv.IsProCodeOpen();

            //是否启用主供应商
            bool useMainSupply = _poSetSrv.UseMainSupply();
            //店铺PLU生鲜编码是否开启
            bool shopPlufreshNo = _poSetSrv.PosPluFreshNo();//true:开启生鲜编码 false:不开启生鲜编码

            //是否完全匹配
            bool isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;

            //每页数
            int popPageSizeSet = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;

            //款号
            string itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";

            //品类过滤
            string filterItemNoType = queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "";

            //要货区域
            string requirePlace = queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "";

            //供应商
            string supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";

            // Becomes true only when the branch self-run filter below runs, and that then turns
            // off the main-supplier check further down.
            bool needUseMainSupply = false;

            //按款号的话不是完全匹配时，前后加%
            if (!isItemExactMatch)
            {
                // Wraps the code in % for the @itemno parameter, so "A01" is sent as "%A01%"; an
                // exact match sends "A01" unchanged.
                itemNo = "%" + itemNo + "%";
            }

            // These parameter names must match the placeholders in the SQL built by
            // GetItemsByBaseWhereSQL.
            var paramList = new List<System.Data.SqlClient.SqlParameter>
            {
                new System.Data.SqlClient.SqlParameter("@branchno", stockNo),
                new System.Data.SqlClient.SqlParameter("@itemno", itemNo)
            };

            //提取基础条件过滤语句
            var baseSql = GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo, gridPattern);

            //执行SQL语句
            var resultInner = Repository.QueryReadUncommitted<InnerItemInfo>(baseSql, paramList.ToArray()).ToList();

            //去掉前后的%
            itemNo = itemNo.Trim('%');

            // Reads the current operator's branch header and trade type; null when no operator row
            // joins to a branch, which skips the self-run filtering.
            var Query = Repository.t_sys_operator.Join(
                Repository.t_bd_branch_info,
                o => o.branch_no,
                b => b.branch_no,
                (o, b) => new { op = o, br = b }).Where(c=>c.op.oper_id==curOperId)
                .Select(x => new { branch_header = x.br.branch_header, trade_type = x.br.trade_type }).FirstOrDefault();

            if (Query != null)
            {
                #region 启用物料的自营物料设置
                // For example, trade_type "2" with header "0000" skips this block, while
                // trade_type "1" or any other header enters it.
                if (Query.trade_type == "1" || Query.branch_header != "0000")
                {
                    needUseMainSupply = true;

                    // Trade type "1" uses the caller's branch; otherwise the header branch
                    // supplies the self-run list, so trade_type "2" with header "B01" filters by
                    // B01.
                    string branchNo = Query.trade_type == "1" ? curBranchNo : Query.branch_header;

                    //自营机构对应的自营商品
                    var supItemLst = Repository.t_bd_item_self
                        .Where(its => its.branch_no == branchNo && its.status == "1")
                        .Select(its => its.item_no)
                        .ToList();

                    // Drops every candidate not listed with status "1" for that branch in
                    // t_bd_item_self.
                    resultInner = resultInner.Where(it => supItemLst.Contains(it.item_no)).ToList();

                    #region 启用品类价格

                    if (useMainSupply)
                    {
                        // When the main supplier is enabled, only items with a price row for this
                        // branch and supplier are kept.
                        var pcBranchs = Repository.t_pc_branch_price.Where(x => x.branch_no == branchNo && x.supcust_no == supplyNo);

                        resultInner = resultInner.Where(it => pcBranchs.Any(x => x.item_no == it.item_no)).ToList();
                    }

                    #endregion
                }

                #endregion
            }

            //校验商品
            List<InnerItemInfo> validItems = null;
            // Receives the code without % and returns how many items passed, filling validItems;
            // on 0, msg holds whatever ValidateItems set.
            int validCount = ValidateItems(resultInner, itemNo, out validItems, ref msg);
            if (validCount == 0)
            {
                return 0;
            }

            // Shared by both failure blocks below; each returns right after writing msg, so only
            // one ever appends.
            var Sb = new StringBuilder();

            #region 进行供应商主供应商筛选 处理大库存表里面没有设置主供应商的情况

            //筛选处理商品必须与供应商关联
            if (!string.IsNullOrEmpty(supplyNo))
            {
                //供应商不为空的说明是采购进货单
                if (useMainSupply && !needUseMainSupply)
                {
                    //商品必须与供应商关联  先执行 1 次小优化
                    var queryList = validItems.Where(sn => sn.SupplyNo == supplyNo).ToList();

                    // If none of the valid items has this supplier as main supplier, all of them
                    // are listed in msg and nothing is returned; otherwise, with 3 items and 1
                    // match, only that 1 continues.
                    if (queryList.Count == 0)
                    {
                        //如果等于0说明没有符合该商品供应商为当前供应商的商品，执行遍历生成 需要删除的商品，生成提示，如果等于0说明商品适合，返回错误信息，退出
                        foreach (var item in validItems)
                        {
                            Sb.AppendLine(string.Format(@"该商品【{0}】的主供应商与当前选择的供应商不符！", item.item_no));
                        }

                        msg = Sb.ToString();

                        return 0;
                    }
                    else
                    {
                        validItems = queryList;
                    }
                }
            }

            #endregion

            #region 进行品类处理 筛选需要展示的商品

            //进行品类的筛选
            if (!string.IsNullOrEmpty(filterItemNoType))
            {
                // The category must match FilterItemNO exactly.
                var query = validItems.Where(it => it.FilterItemNO == filterItemNoType).ToList();

                //判断是否存在刚好品类一样的商品
                if (query.Count == 0)
                {
                    //没有符合品类的商品，生成提示，返回错误信息，退出
                    var mismatchQuery = validItems.Where(it => it.FilterItemNO != filterItemNoType).ToList();

                    // Because query was empty, this covers every valid item.
                    foreach (var item in mismatchQuery)
                    {
                        Sb.AppendLine(string.Format(@"该商品【{0}】的主供应商与当前选择的供应商不符！", item.item_no));
                    }

                    msg = Sb.ToString();

                    return 0;
                }
                else
                {
                    validItems = query;
                }
            }

            #endregion

            // The first distinct entry decides the bundle check for the whole result.
            var distinctInfos = DistinctQueryableItems(validItems, gridPattern);

            var distinctInfo = distinctInfos.First();

            //如果某商品是捆绑商品，不允许发生采购业务
            if (String.Equals(distinctInfo.combine_sta, "1"))
            {
                // The message shows the code with its % removed.
                msg = @"款号【" + itemNo + "】类型为捆绑商品, 不允许发生采购业务！";

                return 0;
            }

            // Builds itemDTO from the distinct rows, using the style-number setting.
            getItemsEx(ref itemDTO, ref msg, isProCodeOpen, distinctInfos);



            // Success returns the number of DTOs built.
            return itemDTO.Count;

        }
    }
}
