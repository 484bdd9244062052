/*
 * Overrides the generic sheet service hooks for a price-difference sheet, stored as a
 * t_kb_sheet_master header with t_kb_sheet_detail rows. Each row's amount is (old_price −
 * new_price) × kb_qty. Item lookup (GetItems, GetScanDetail) turns a typed or scanned code into a
 * DTO, after handling fresh-food barcodes and supplier and item-type filters. CompletePriceInfo
 * fills in stock quantity, the current price as old_price, and a second price as new_price.
 * CreateDetail derives the balance and amount, and BeforeNewSave and BeforeApprove total the row
 * amounts into the header. AfterApprove then writes one t_fm_recpay_flow record and one t_im_flow
 * row per detail, all in a single save.
 */
#region 命名空间
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
#endregion

namespace EVMETOR.ESHOP5.Application.Fim
{
    public partial class KBAppService : BaseBusinessAppService<KBMasterDTO, KBDetailDTO, KBOrderDTO, KBItemDTO,
        BaseBarcodeQtyDTO, t_kb_sheet_master, t_kb_sheet_detail>
    {
        #region 字段
        #endregion

        #region 构造
        #endregion

        #region 实现基类接口
        protected override KBMasterDTO GetMasterDTO(t_kb_sheet_master master)
        {
            var head = new KBMasterDTO();

            return head;
        }

        /// <summary>
        /// Inner-joins the detail rows with t_bd_item_info on item_no to supply item_name. A detail
        /// whose item_no has no matching item-info row is left out of the result. The query runs
        /// once, at ToList.
        /// </summary>
        protected override List<KBDetailDTO> GetDetailDTO(IQueryable<t_kb_sheet_detail> details)
        {
            IQueryable<KBDetailDTO> temp = (from p in details
                                            join e in base.Repository.t_bd_item_info on p.item_no equals e.item_no
                                            select new KBDetailDTO
                                            {
                                                flow_id = p.flow_id,
                                                row_id = p.row_id,
                                                sheet_no = p.sheet_no,
                                                item_no = p.item_no,
                                                item_name = e.item_name,
                                                kb_amt = p.kb_amt,
                                                kb_qty = p.kb_qty,
                                                new_price = p.new_price,
                                                old_price = p.old_price,
                                                price_balance = p.price_balance
                                            });
            return temp.ToList();
        }

        /// <summary>
        /// Gives the base class the header columns for the approval step: approve_flag, confirm_man
        /// and work_date. These are absent from GetMasterUpdateProperties, so ordinary edits and
        /// approval touch different header columns.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_kb_sheet_master, object>>> GetMasterApproveProperties()
        {
            List<System.Linq.Expressions.Expression<Func<t_kb_sheet_master, object>>> exps = new List<System.Linq.Expressions.Expression<Func<t_kb_sheet_master, object>>>();
            exps.Add(e => e.approve_flag);
            exps.Add(e => e.confirm_man);
            exps.Add(e => e.work_date);
            return exps;
        }

        /// <summary>
        /// Always returns exactly one footer row labelled 合计. When there are details, its kb_amt is
        /// their sum with null amounts counted as 0. For example, 10, null and 5.5 give 15.5.
        /// </summary>
        public override List<KBDetailDTO> GetFooterDTO(List<KBDetailDTO> details)
        {
            List<KBDetailDTO> lst = new List<KBDetailDTO>(); //界面显示数据
            if (details != null && details.Count > 0)
            {
                decimal amt_ct = 0;
                foreach (KBDetailDTO item in details)
                {
                    amt_ct += item.kb_amt ?? 0;
                }
                var footer = new KBDetailDTO() { item_no = "合计", kb_amt = amt_ct };
                lst.Add(footer);
            }
            // Reached with an empty list only when details is null or empty. The footer then has
            // only its label, and kb_amt keeps its default.
            if (lst.Count == 0)
            {
                var footer = new KBDetailDTO() { item_no = "合计" };
                lst.Add(footer);
            }
            return lst;
        }

        /// <summary>
        /// Removes the header and its details and saves once, returning true when any row was
        /// affected. sheetNo must be non-null because it is trimmed first. operId, branchNo and err
        /// are not used.
        /// </summary>
        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            sheetNo = sheetNo.Trim();
            var master = base.Repository.t_kb_sheet_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            base.Repository.t_kb_sheet_master.Remove(master);
            // The whole detail table is loaded with ToList before filtering. The comparison
            // therefore runs in memory on the trimmed stored sheet_no, so stored numbers with
            // trailing spaces still match the trimmed argument.
            var details = from x in base.Repository.t_kb_sheet_detail.ToList()
                          where x.sheet_no.Trim() == sheetNo
                          select x;
            base.Repository.t_kb_sheet_detail.RemoveRange(details);
            return base.Repository.SaveChanges() > 0;
        }

        /// <summary>
        /// 新建
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        protected override void BeforeNewSave(t_kb_sheet_master master, List<t_kb_sheet_detail> details, string operId, string branchNo)
        {
            // Calls the base first, then overwrites sheet_amt with the sum of detail kb_amt,
            // treating null as 0. Details of 12.5 and null give 12.5, and an empty list gives 0.
            base.BeforeNewSave(master, details, operId, branchNo);
            decimal? sheetAmt = 0;
            foreach (var detail in details)
            {
                sheetAmt = sheetAmt + (detail.kb_amt ?? 0);
            }
            master.sheet_amt = sheetAmt;
        }

        /// <summary>
        /// Ignores any price_balance or kb_amt already on the DTO and recomputes both, treating
        /// missing prices as 0. For example, old_price 10, new_price 8 and kb_qty 3 give
        /// price_balance 2 and kb_amt 6.
        /// </summary>
        protected override t_kb_sheet_detail CreateDetail(string sheetNo, KBDetailDTO dto)
        {
            t_kb_sheet_detail newDetail = new t_kb_sheet_detail
              {
                  flow_id = dto.flow_id,
                  row_id = dto.row_id,
                  sheet_no = sheetNo,
                  item_no = dto.item_no,
                  kb_qty = dto.kb_qty,
                  new_price = dto.new_price,
                  old_price = dto.old_price,
                  price_balance = (dto.old_price ?? 0) - (dto.new_price ?? 0),
                  kb_amt = ((dto.old_price ?? 0) - (dto.new_price ?? 0)) * dto.kb_qty
              };
            return newDetail;
        }

        /// <summary>
        /// 更新明细表可以更改的属性列表
        /// </summary>
        /// <returns></returns>
        protected override List<System.Linq.Expressions.Expression<Func<t_kb_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            // old_price is not in this list, and neither are row_id or sheet_no.
            List<System.Linq.Expressions.Expression<Func<t_kb_sheet_detail, object>>> exps = new List<System.Linq.Expressions.Expression<Func<t_kb_sheet_detail, object>>>();
            exps.Add(e => e.item_no);
            exps.Add(e => e.kb_qty);
            exps.Add(e => e.kb_amt);
            exps.Add(e => e.new_price);
            exps.Add(e => e.price_balance);
            return exps;
        }

        /// <summary>
        /// 更新表头可以更改的属性列表
        /// </summary>
        /// <returns></returns>
        protected override List<System.Linq.Expressions.Expression<Func<t_kb_sheet_master, object>>> GetMasterUpdateProperties()
        {
            // The approval columns (approve_flag, confirm_man, work_date) are deliberately not in
            // this list; they are handled by GetMasterApproveProperties.
            List<System.Linq.Expressions.Expression<Func<t_kb_sheet_master, object>>> exps = new List<System.Linq.Expressions.Expression<Func<t_kb_sheet_master, object>>>();
            exps.Add(e => e.voucher_no);
            exps.Add(e => e.branch_no);
            exps.Add(e => e.branch_flag);
            exps.Add(e => e.memo);
            exps.Add(e => e.sheet_amt);
            exps.Add(e => e.supcust_no);

            exps.Add(e => e.oper_id);
            exps.Add(e => e.oper_date);

            return exps;
        }



        /// <summary>
        /// Saves in two steps, details first and then the header, in the order the inline comment
        /// requires. An exception from either save is caught: its message goes to err and the
        /// method returns false. operId and branchNo are not used.
        /// </summary>
        protected override bool SaveNew(t_kb_sheet_master master, List<t_kb_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                if (details != null && details.Count > 0)
                {
                    //请先添加详情，否则，后面更新表头时间戳需要修订详情上的时间戳！
                    base.Repository.Add(details);
                    base.Repository.Save();
                }
                base.Repository.Add(master);
                base.Repository.Save();
                return true;
            }
            catch (Exception exp)
            {
                err = exp.Message;
                return false;
            }

        }

        /// <summary>
        /// Matches sheet_no exactly, without the trimming DeleteSheet does, and orders by row_id.
        /// It then copies kb_qty into real_qty and kb_amt into sub_amt on each loaded row, so code
        /// that reads those generic quantity and amount fields sees this sheet's values.
        /// </summary>
        public override List<t_kb_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            List<t_kb_sheet_detail> details = (from p in this.Repository.t_kb_sheet_detail
                                               where p.sheet_no == sheetNo
                                               orderby p.row_id
                                               select p).ToList();

            foreach (var detail in details)
            {
                detail.real_qty = detail.kb_qty;
                detail.sub_amt = detail.kb_amt;
            }
            return details;
        }
        #endregion

        #region abstract/virtual for scan and popup
        /// <summary>
        /// Mostly a one-to-one copy. The renamed fields are purchase_spec to spec, purchase_tax to
        /// tax and avg_cost to cost_price.
        /// </summary>
        protected override KBItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            KBItemDTO itemDTO = new KBItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                price = item.price,
                cost_price = item.avg_cost,
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name
            };
            return itemDTO;

        }

        /// <summary>
        /// The projection is part of the query, so mapping happens as the rows are read at ToList.
        /// All quantities, amounts and the kb price fields start at 0 and memo at an empty string;
        /// they are filled in by later steps.
        /// </summary>
        protected override List<KBDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            var query = from item in items
                        select new KBDetailDTO
                        {
                            item_no = item.item_no,
                            item_name = item.item_name,
                            item_rem = item.item_rem,
                            item_supcust = item.item_supcust,
                            item_subno = item.item_subno,
                            item_size = item.item_size,
                            spec = item.purchase_spec,
                            tax = item.purchase_tax,
                            unit_no = item.unit_no,
                            item_price = item.item_price,
                            pro_code1 = item.pro_code1,
                            pro_code2 = item.pro_code2,
                            pro_code3 = item.pro_code3,
                            pro_code4 = item.pro_code4,
                            pro_code5 = item.pro_code5,
                            pro_code6 = item.pro_code6,
                            large_qty = 0,
                            real_qty = 0,
                            price = item.price,
                            cost_price = item.avg_cost,
                            sub_amt = 0,
                            tax_amt = 0,
                            memo = "",
                            combine_sta=item.combine_sta,
                            kb_qty = 0,
                            kb_amt = 0,
                            old_price = 0,
                            new_price = 0
                        };
            return query.ToList();
        }

        /// <summary>
        /// Single-item form of the projection above. It sets the same fields to the same defaults,
        /// so both paths produce DTOs of the same shape.
        /// </summary>
        protected override KBDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            KBDetailDTO detailDTO = new KBDetailDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
                item_size = item.item_size,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                item_price = item.item_price,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                large_qty = 0,
                real_qty = 0,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                tax_amt = 0,
                memo = "",
                combine_sta = item.combine_sta,
                kb_qty = 0,
                kb_amt = 0,
                old_price = 0,
                new_price = 0
            };
            return detailDTO;
        }

        /// <summary>
        /// 盘点基本的条件语句构造
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        private List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Always excludes items whose sale_flag is "2" or "3". The main-supplier filter is
            // added only when main-supplier mode is on and a non-empty supplyNo was passed.
            List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> exprLst = new List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>>();
            exprLst.Add(t => t.sale_flag != "2" && t.sale_flag != "3");

            if (_poSetSrv.UseMainSupply() && dicQueryParams.ContainsKey("supplyNo"))
            {
                var supplyNo = SIConverter.TryStr(dicQueryParams["supplyNo"]);
                if (!string.IsNullOrEmpty(supplyNo))
                {
                    exprLst.Add(t => t.main_supcust.Equals(supplyNo));
                }
            }

            return exprLst;
        }
        #endregion

        #region 盘点单行获取相关接口

        /// <summary>
        /// 获取商品信息
        /// </summary>
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo,
          out KBItemDTO itemDTO, ref string msg)
        {
            itemDTO = null;
            // Defaults for missing keys: exact match off, a page size of 200, and empty strings
            // for the text parameters.
            bool isExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;
            int pageSize = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;
            string itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            string filterItemNoType = queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "";
            string requirePlace = queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "";

            #region 鲜食条码处理
            // The fresh-barcode prefix comes from the system setting pos_plu_freshno, with "22"
            // passed as the fallback. Only codes starting with it are parsed. itemNo is replaced
            // by the parsed item code only when FreshItemParse reports the code as fresh. The
            // parsed amount and quantity are kept for getItemsEx.
            string freshNo = base.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22");
            string newItem = "";
            bool bFresh = false;
            bool bFreshWgt = false;
            decimal decFreshAmt = 0;
            decimal decFreshQty = 0;
            if (!string.IsNullOrEmpty(freshNo) && itemNo.StartsWith(freshNo))
            {
                FreshItemParse(freshNo, itemNo.Trim(), ref newItem, ref bFresh, ref bFreshWgt, ref decFreshAmt, ref decFreshQty);
                if (bFresh == true)
                {
                    itemNo = newItem;
                }
            }

            //商品条码查询
            IQueryable<InnerItemInfo> queryable;
            List<InnerItemInfo> dis_items;
            // Only whether requirePlace is empty matters here. Its value is not passed to either
            // query; it just chooses the place-aware query.
            string placeNo = requirePlace;
            if (string.IsNullOrEmpty(placeNo))
            {
                //无附属商品名称空仓位查询
                queryable = GetLikeQueryableItems(stockNo, curOperId, itemNo, isExactMatch);
            }
            else
            {
                //有附属商品名称带仓位查询
                queryable = GetLikeQueryableItemsWithItemNameAndPlaceQuery(stockNo, curOperId, itemNo, isExactMatch);
            }
            #region 自动生成的条件
            // Each extra expression is applied with its own Where call, so all of them must hold
            // (logical AND).
            List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> exprLst = CreateOnItemEnterWhereExpr(queryParams);
            if (exprLst != null && exprLst.Count > 0)
            {
                foreach (var expr in exprLst)
                {
                    queryable = queryable.Where(expr);
                }
            }
            #endregion

            // Caps the rows read at pageSize, 200 unless popPageSizeSet says otherwise. Validation
            // and de-duplication see only these rows.
            List<InnerItemInfo> items = queryable.Take(pageSize).ToList();





            //只有一条商品记录的情况。
            if (items.Count == 1)
            {
                if (_poSetSrv.UseMainSupply())
                {
                    var supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
                    // If supplyNo is missing, it becomes an empty string. The item then passes
                    // only when its main_supcust is also empty.
                    items = items.Where(p => p.main_supcust == supplyNo).ToList();
                    if (items.Count == 0)
                    {
                        msg = "该商品【" + itemNo + "】的主供应商与当前选择的供应商不符！";
                        return 0;
                    }
                }
                #region 鲜食条码
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    // This is a substring test on filterItemNoType. With "12", for example, items
                    // with combine_sta "1" or "2" are both rejected. combine_sta must be non-null,
                    // or Contains throws.
                    items = items.Where(p => !filterItemNoType.Contains(p.combine_sta)).ToList();
                    if (items.Count == 0)
                    {
                        string desc = this.GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + itemNo + "】属于【" + desc + "】,不允许" + desc + "发生业务！";
                        return 0;
                    }
                }
                #endregion
            }


            // A flag of 0 means validation failed and ends the lookup. Otherwise dis_items is what
            // gets de-duplicated into distinct items.
            int validateFlag = this.ValidateItems(items, itemNo, out dis_items, ref msg);
            if (validateFlag == 0)
            {
                return 0;
            }
            List<DistinctInnerItemInfo> item_nos = this.DistinctQueryableItems(dis_items);
            int count = item_nos.Count();
            // Return value: 1 means itemDTO is filled; a larger number is the count of candidates
            // with itemDTO left null; 0 means nothing usable. An empty distinct list also reaches
            // the else branch and returns 0.
            if (count == 1)
            {
                var item = item_nos.First();

                itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, bFresh, bFreshWgt, decFreshAmt, decFreshQty, item);
                return 1;
            }
            #endregion

            #region 多个商品记录
            else
            {
                // 进行商品的筛选、
                var curItem = item_nos.Find(c => c.item_no == itemNo || c.item_subno == itemNo || c.item_rem == itemNo);
                // With several candidates, an exact hit on item_no, item_subno or item_rem still
                // returns that single item. Without a hit, a non-exact search returns the
                // candidate count, and an exact search returns 0 without setting msg.
                if (curItem == null)
                {
                    if (isExactMatch == false)
                    {
                        return count;
                    }
                    else
                    {
                        return 0;
                    }
                }

                itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, bFresh, bFreshWgt, decFreshAmt, decFreshQty, curItem);
                return 1;
            }
            #endregion
        }

        /// <summary>
        /// Prices are completed on the distinct item before it is converted, so the DTO carries
        /// them. The incoming itemDTO argument is replaced. For weighed fresh barcodes, the parsed
        /// quantity is set as real_qty before FreshItem applies the parsed amount; RefreshItemDTO
        /// runs last.
        /// </summary>
        private KBItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo,
            KBItemDTO itemDTO, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty, DistinctInnerItemInfo item)
        {
            this.CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);
            itemDTO = this.Convert2ItemDTO(item);

            if (bFreshItem == true && bFreshWgt == true)
            {
                itemDTO.real_qty = decFreshQty;
            }
            this.FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
            this.RefreshItemDTO(itemDTO);
            return itemDTO;
        }

        /// <summary>
        /// 扫描获取单据明细
        /// </summary>
        public override int GetScanDetail(string stockNo, string itemNo, decimal? count, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo,
            out KBDetailDTO detailDTO, ref string msg)
        {
            // Returns 1 with detailDTO filled, or 0 with detailDTO null; msg is set on the paths
            // that build a message. The fresh-barcode handling matches GetItems.
            detailDTO = null;

            #region 鲜食条码处理
            string freshNo = base.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22");
            string newItem = "";
            bool bFresh = false;
            bool bFreshWgt = false;
            decimal decFreshAmt = 0;
            decimal decFreshQty = 0;
            if (!string.IsNullOrEmpty(freshNo) && itemNo.StartsWith(freshNo))
            {
                FreshItemParse(freshNo, itemNo.Trim(), ref newItem, ref bFresh, ref bFreshWgt, ref decFreshAmt, ref decFreshQty);
                if (bFresh == true)
                {
                    itemNo = newItem;
                }
            }
            #endregion

            // The scan looks the code up as a one-element list, with no page cap and no
            // like-matching.
            List<string> itemDistList = new List<string> { itemNo };
            string requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";
            // If discount is given, it must parse as a decimal, because Convert.ToDecimal throws a
            // FormatException on non-numeric text.
            string discount = dicQueryParams.ContainsKey("discount") ? Convert.ToString(dicQueryParams["discount"]) : "";
            string filterItemNoType = dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "";

            IQueryable<InnerItemInfo> queryable;
            if (string.IsNullOrEmpty(requirePlace))
            {
                queryable = GetInQueryableItems(stockNo, curOperId, itemDistList);
            }
            else
            {
                queryable = GetInQueryableItemsWithPlaces(stockNo, curOperId, itemDistList);
            }

            List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> exprLst = CreateScanWhereExpr(dicQueryParams);
            if (exprLst != null && exprLst.Count > 0)
            {
                foreach (var expr in exprLst)
                {
                    queryable = queryable.Where(expr);
                }
            }

            List<InnerItemInfo> items = queryable.ToList();
            // As in GetItems, the item-type filter applies only to a single-row result and uses
            // the same substring test.
            if (items.Count == 1 && !string.IsNullOrEmpty(filterItemNoType))
            {
                items = items.Where(p => !filterItemNoType.Contains(p.combine_sta)).ToList();
                if (items.Count == 0)
                {
                    string desc = this.GetItemNoTypeDesc(filterItemNoType);
                    msg = "该商品【" + itemNo + "】属于【" + desc + "】,不允许" + desc + "发生业务！";
                    return 0;
                }
            }

            List<InnerItemInfo> dis_items;
            int validateFlag = this.ValidateItems(items, itemNo, out dis_items, ref msg);
            if (validateFlag == 0)
            {
                return 0;
            }

            // GetFirstItem chooses the row for itemNo from the validated rows. A null result leads
            // to the "does not exist" message below.
            InnerItemInfo item = this.GetFirstItem(itemNo, dis_items);
            // For a weighed fresh barcode, the parsed quantity replaces the count the caller
            // passed.
            if (bFresh == true && bFreshWgt == true)
            {
                count = decFreshQty;
            }
            if (item != null)
            {
                if (!string.IsNullOrEmpty(discount))
                {
                    item.num1 = Convert.ToDecimal(discount);
                }
                detailDTO = this.Convert2TDetailDTO(item);
                // Prices are filled before real_qty is set from count. Then FreshDeatil applies
                // the parsed fresh amount, and RefreshScanDetailDTO runs last.
                this.CompletePriceInfo(detailDTO, stockNo, dicQueryParams, curOperId, curBranchNo);
                detailDTO.real_qty = count;
                this.FreshDeatil(detailDTO, bFresh, decFreshAmt, bFreshWgt);
                this.RefreshScanDetailDTO(detailDTO);
                return 1;
            }
            msg = "商品【" + itemNo + "】不存在！";
            return 0;
        }

        /// <summary>
        /// Reads t_pf_sheet_detail rather than this sheet's detail table: rows for sheetNo ordered
        /// by row_id, paged by pageIndex and pageSize, with the unpaged total returned through
        /// total.
        /// </summary>
        protected IQueryable<t_pf_sheet_detail> GetInnerDetails(string sheetNo, int? pageIndex, int? pageSize, out int total)
        {
            var criterions = new List<System.Linq.Expressions.Expression<Func<t_pf_sheet_detail, bool>>>();
            criterions.Add(d => d.sheet_no == sheetNo);

            IQueryable<t_pf_sheet_detail> results = base.Repository.Query(criterions, d => d.row_id, true, pageIndex, pageSize, out total);
            return results;
        }
        #endregion

        #region 盘点与商品导入相关接口

        #endregion

        #region 单据明细导出excel/excel导入盘点明细

        /// <summary>
        /// 审核时
        /// </summary>
        protected override bool BeforeApprove(t_kb_sheet_master master, List<t_kb_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // The total is recomputed from the details being approved, null amounts as 0, before
            // the base approval runs. This way AfterApprove, which reads master.sheet_amt, uses a
            // figure that matches the current rows.
            decimal? sheetAmt = 0;
            foreach (var detail in details)
            {
                sheetAmt = sheetAmt + (detail.kb_amt ?? 0);
            }
            master.sheet_amt = sheetAmt;
            return base.BeforeApprove(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// 审核后（生成账款 t_fm_recpay_flow，流水账 t_im_flow）
        /// </summary>
        protected override bool AfterApprove(t_kb_sheet_master master, List<t_kb_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Nothing is written here unless the base post-approval step succeeded.
            if (!base.AfterApprove(master, details, operId, branchNo, ref err))
            {
                return false;
            }
            
            // should_amt is the negated sheet total, with null counted as 0. For example, a
            // sheet_amt of 6 gives -6. The sheet number is carried as voucher_no.
            t_fm_recpay_flow rec = new t_fm_recpay_flow()
            {
                pay_type = -1,
                voucher_no = master.sheet_no,
                trans_no = "KB",
                should_amt = -1 * (master.sheet_amt ?? 0),
                sheet_amt = 0,
                already_amt = 0,
                tax_amt = 0,
                sale_way = "A",
                oper_date = master.work_date,
                settle_flag = "0",
                supcust_no = master.supcust_no,
                pay_way = "A",
                branch_no = master.branch_no,
                acc_type = "S",
                memo = master.memo,
                check_flag = "0",
                coin_no = "RMB",
                com_flag = "0"
            };
            this.Repository.Add(rec);

            // Adds one flow row per detail. Its price is the negated price_balance, and sheet_amt
            // is kb_qty × price. kb_qty 3 with price_balance 2 gives price -2 and sheet_amt -6. A
            // null price_balance leaves price, and so sheet_amt, null.
            foreach (var detail in details)
            {
                t_im_flow flow = new t_im_flow();
                flow.voucher_no = master.sheet_no;
                flow.oper_date = master.work_date;
                flow.item_no = detail.item_no;
                flow.real_qty = detail.kb_qty;
                flow.price = detail.price_balance == null ? null : -detail.price_balance;
                flow.sheet_amt = flow.real_qty * flow.price;
                flow.branch_no = master.branch_no;
                flow.trans_no = master.trans_no;
                flow.db_no = "+";
                flow.pre_qnty = 0;
                flow.cost_price = detail.new_price;
                flow.supcust_no = string.Empty;
                flow.sale_way = "0";
                flow.oper_id = master.confirm_man;
                flow.com_flag = "0";
                flow.item_barcode = string.Empty;
                this.Repository.Add(flow);
            }
            

            // One save commits the record and all the flow rows together. On an exception, its
            // message goes to err and false is returned.
            try
            {
                base.Repository.Save();
                return true;
            }
            catch (Exception exp)
            {
                err = exp.Message;
                return false;
            }
        }
        #endregion

        #region 数据映射


        #region 价格处理

        /// <summary>
        /// Looks up all prices for the whole list at once, then fills each DTO. Each item_no must
        /// be present in priceLst and in the average-cost list. It must also be in pfPriceLst when
        /// that list is non-empty, or First throws.
        /// </summary>
        public override void CompletePriceInfo(List<KBDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var itemNoLst = items.Select(p => p.item_no).ToList();
            var supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
            var priceLst = base.GetValidPrice(stockNo, supplyNo, itemNoLst);
            
            List<PriceDTON> pfPriceLst = new List<PriceDTON>();
            // 计算平方后的商品价格
            try { pfPriceLst = base.GetValidPriceAfterPF(stockNo, supplyNo, itemNoLst);}
            //数据库迁移过来的表没配置对应的方法，应该能捕获异常吧。
            catch (Exception){}

            getItemPriceBase(itemNoLst, stockNo, "2");
            var inSheetCostPriceLst = GetAvgCost(itemNoLst, stockNo);

            items.ForEach(p =>
            {
                PriceDTON curPF = new PriceDTON();
                // Stock quantity becomes kb_qty, with null read as 0 and negative values raised to
                // 0. For example, -5 becomes 0 and 12 stays 12.
                var curQty = base.getBranchStockQty(p.item_no, stockNo);
                curQty = curQty ?? 0;
                curQty = curQty < 0 ? 0 : curQty;

                if (pfPriceLst != null && pfPriceLst.Count > 0)
                {
                    curPF = pfPriceLst.First(s => s.item_no == p.item_no);
                }
                var curPrice = priceLst.First(s => s.item_no == p.item_no).price;
                p.price = curPrice;
                p.item_price = p.price;
                p.cost_price = inSheetCostPriceLst.First(s => s.item_no == p.item_no).price;
                p.kb_qty = curQty;
                // old_price is the current valid price. new_price takes the price from the second
                // lookup when it has a value, and otherwise the current price, which gives a zero
                // balance.
                p.old_price = p.price;
                p.new_price = (curPF != null && (curPF.price != null && curPF.price.HasValue)) ? curPF.price : p.price;
            });
        }
        #endregion
        #endregion
    }
}
