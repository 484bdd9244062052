/*
 * Handles one sheet type's save, approval, pricing, item selection and import, using
 * t_im_sheet_master and t_im_sheet_detail rows by overriding hooks of the shared
 * BaseBusinessAppService. Create, update and approve hand the base class lists of columns to write
 * and fill the returned master DTO from the saved entity. Before approval, detail rows whose
 * real_qty is zero are removed and saved as deletions. Item lookups on every entry path share one
 * filter: try_flag "1" and not bundled. Scheme prices and sale prices are fetched per item and
 * copied onto items or detail rows, whose amounts, tax and margin rate are then recomputed with
 * one formula.
 */
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class TNAppService : BaseBusinessAppService<TNMasterDTO, TNDetailDTO, TNOrderDTO, TNItemDTO, BaseBarcodeQtyDTO,
        t_im_sheet_master, t_im_sheet_detail>
    {

        /// <summary>
        /// Casts the base SheetValidator to ITNValidator on each access, so it throws
        /// InvalidCastException if the base holds a validator of another type.
        /// </summary>
        protected virtual ITNValidator Validator { get { return (ITNValidator)SheetValidator; } }

        #region 采购单据增删改

        /// <summary>
        /// Runs after a new sheet is saved. It copies the sheet number, operator, time_stamp,
        /// amount and print count back onto the DTO, so the caller sees the values stored with the
        /// row.
        /// </summary>
        protected override void DealNewReturnMasterDTO(TNMasterDTO mstDTO, t_im_sheet_master master,
            string operId, string operName,
            string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// Only the listed master columns are written when an existing sheet is updated; any other
        /// column keeps its stored value.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
            var returnValue = new List<Expression<Func<t_im_sheet_master, object>>>
            {
                e => e.branch_no,
                e => e.memo,
                e => e.order_man,
                e => e.sheet_amt,
                e => e.supcust_no,
                e => e.pay_date,
                e => e.work_date,
                e => e.sheet_amt,
                e => e.voucher_no,
                e => e.sale_way
            };
            return returnValue;
        }

        /// <summary>
        /// Detail columns written on update. A detail property not listed here keeps its stored
        /// value even if the DTO changed it.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            var returnValue = new List<Expression<Func<t_im_sheet_detail, object>>>
            {
                e => e.item_no,
                e => e.large_qty,
                e => e.memo,
                e => e.order_qty,
                e => e.orgi_price,
                e => e.produce_date,
                e => e.real_qty,
                e => e.sale_price,
                e => e.sheet_no,
                e => e.sub_amt,
                e => e.valid_date,
                e => e.tax,
                e => e.valid_price,
                e => e.item_barcode
            };

            return returnValue;
        }

        /// <summary>
        /// Adds nothing to the base behaviour; it exists as a hook for this sheet type.
        /// </summary>
        protected override bool AfterNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details,
            string operId, string branchNo, ref string err)
        {
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// Passes the full, added, deleted and updated detail lists through to the base unchanged.
        /// </summary>
        protected override bool AfterUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details,
            List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails,
            string operId, string branchNo, ref string err)
        {
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }
        #endregion

        #region 审核

        /// <summary>
        /// Fills the DTO returned after approval. The confirmer is the approving operator, and
        /// isApproved is set to true without reading approve_flag from the entity.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(TNMasterDTO mstDTO, t_im_sheet_master master,
            string operId, string operName,
            string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// Approval writes only these three master columns, so detail or amount changes made in the
        /// same request are not stored by this step.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterApproveProperties()
        {
            var returnValue = new List<Expression<Func<t_im_sheet_master, object>>>
            {
                e => e.approve_flag,
                e => e.confirm_man,
                e => e.work_date
            };
            return returnValue;
        }

        /// <summary>
        /// Returns false with err set when approval must stop. Rows with real_qty 0 are removed
        /// first and saved as deletions, and only then does the base check run.
        /// </summary>
        protected override bool BeforeApprove(t_im_sheet_master master, List<t_im_sheet_detail> details,
            string operId, string branchNo, ref string err)
        {
            // Any exception from validation, saving or the base check is turned into a false
            // result with its message in err.
            try
            {
                // A null real_qty does not equal 0 under nullable comparison, so rows with no
                // quantity are kept.
                var delDetails = details.Where(x => x.real_qty == 0).ToList();
                // When no row is zero, nothing is validated or saved here and control goes
                // straight to the base check.
                if (delDetails != null && delDetails.Count > 0)
                {
                    // Removes from the caller's own list, so after this call the caller's details
                    // no longer hold the zero rows.
                    foreach (var detaile in delDetails)
                    {
                        //删除list中真实数量为0的表体
                        details.Remove(detaile);
                    }
                    // If every row had zero quantity, approval stops with an error before anything
                    // is saved.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    // The removed rows are checked as deletions with the rule used for a normal
                    // update before they are stored.
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, delDetails, ref err))
                    {
                        return false;
                    }
                    // Persists the deletion now so the base approval sees the sheet without the
                    // zero rows.
                    if (!SaveUpdate(master,details, null, delDetails, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }

                // Runs only after any zero rows have been removed and saved.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Adds nothing to the base behaviour after approval.
        /// </summary>
        protected override bool AfterApprove(t_im_sheet_master master, List<t_im_sheet_detail> details,
            string operId, string branchNo, ref string err)
        {
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }
        #endregion

        #region 快速入库
       
        #endregion

        #region GetDetail
        /// <summary>
        /// 根据单据号取单据明细列表
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public override List<t_im_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            // Runs the query on ToList and returns every detail row of the sheet in store order;
            // an unknown sheet number gives an empty list.
            return Repository.t_im_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }
        #endregion

        #region export

        /// <summary>
        /// 生成输出文件名：前缀+base.Filename
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            // The prefix goes in front of whatever name the base builds for this sheet number.
            string fileName = base.GenerateItemNoExportFileName(sheetNo);
            fileName = "正品转使用品" + fileName;
            return fileName;
        }
        #endregion


        #region referenceInfo价格信息
        /// <summary>
        /// 更新商品价格信息
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="loginBranchNo"></param>
        /// <param name="queryParams"></param>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // In this method branchNo is the scheme key and dBranchNo the scheme price key; a
            // missing key becomes an empty string.
            string schemeNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            string schemePriceNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            // Both lookups ask for this one item. The scheme price goes to price and the sale
            // price to sale_price.
            List<PriceDTO> itemSchemePriceLst = GetSchemePrice(new List<string>() { obj.item_no }, schemeNo, schemePriceNo, loginBranchNo);
            List<PriceDTO> itemSalePriceLst = getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "2"); //2.	配送价
            // An empty result leaves obj.price unchanged; when several prices come back, the first
            // one is used.
            if (itemSchemePriceLst.Any())
            {
                obj.price = itemSchemePriceLst.First().price;
            }
            if (itemSalePriceLst.Any())
            {
                obj.sale_price = itemSalePriceLst.First().price;
            }
        }


        /// <summary>
        /// 获取门店柜组里的价格
        /// </summary>
        /// <param name="toBranchNo"></param>
        /// <param name="fromBranchNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="itemNos"></param>
        /// <returns></returns>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo,
            Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // The indexer throws KeyNotFoundException if loginBranchNo is missing, and the cast
            // throws if the value is not a string.
            string loginBranchNo = (string)queryParams["loginBranchNo"];
            // Passes toBranchNo and fromBranchNo, in that order, as the scheme and scheme price
            // arguments of the base lookup.
            List<PriceDTO> itemSchemePrices = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, loginBranchNo);
            
            return itemSchemePrices;
        }

        /// <summary>
        /// Always returns exactly one summary row with item_no "合计", so the footer is never empty.
        /// </summary>
        public override List<TNDetailDTO> GetFooterDTO(List<TNDetailDTO> details)
        {
            List<TNDetailDTO> ft = new List<TNDetailDTO>();

            // Null amounts count as zero. For example, real_qty values 3, null and 2 give a footer
            // real_qty of 5.
            if (details != null && details.Count > 0)
            {
                decimal l_qty = 0.0m, r_qty = 0.0m, s_amt = 0.0m, s_total = 0.0m, t_amt = 0.0m;

                foreach (var t_dto in details)
                {
                    l_qty += t_dto.large_qty.GetValueOrDefault(0);
                    r_qty += t_dto.real_qty.GetValueOrDefault(0);
                    s_amt += t_dto.sub_amt.GetValueOrDefault(0);
                    s_total += t_dto.sale_total.GetValueOrDefault(0);
                    t_amt += t_dto.tax_amt.GetValueOrDefault(0);
                }

                TNDetailDTO m_dto = new TNDetailDTO();
                m_dto.item_no = "合计";
                m_dto.large_qty = l_qty;
                m_dto.real_qty = r_qty;
                m_dto.sub_amt = s_amt;
                m_dto.sale_total = s_total;
                m_dto.tax_amt = t_amt;

                ft.Add(m_dto);
            }

            // For a null or empty input the footer row carries only the label; all its totals stay
            // null rather than zero.
            if (ft.Count == 0)
            {
                TNDetailDTO ftDto = new TNDetailDTO();
                ftDto.item_no = "合计";

                ft.Add(ftDto);
            }

            return ft;
        }
        #endregion


        /// <summary>
        /// Item search on entry uses the shared base filter; the query parameters are not read.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<Application.Core.InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Unlike UpdatePriceInfoForReferenceInfo, dBranchNo is the scheme key here and branchNo
        /// the scheme price key.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo
            , Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            string schemeNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            string schemePriceNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            List<PriceDTO> itemSchemePricesLst = GetSchemePrice(new List<string> { item.item_no }, schemeNo, schemePriceNo
                , curBranchNo);
            // The sale price is looked up by stockNo, while the scheme price uses the operator's
            // current branch.
            List<PriceDTO> itemSalePricesLst = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2"); //2.	配送价
            // Fields stay unchanged when a lookup finds nothing; otherwise the first result is
            // used.
            if (itemSchemePricesLst.Any())
            {
                item.scheme_price = itemSchemePricesLst.First().price;
            }
            if (itemSalePricesLst.Any())
            {
                item.sale_price = itemSalePricesLst.First().price;
            }
        }

        /// <summary>
        /// Barcode scans are limited by the same base filter as item entry.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<Application.Core.InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// The item picker dialog applies the same base filter.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<Application.Core.InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// An item_no with no entry in a price list keeps its old price, as in the single-item
        /// paths.
        /// </summary>
        public override void CompletePriceInfo(List<TNDetailDTO> items, string stockNo, Dictionary<string, object> queryParams
            , string curOperId, string curBranchNo)
        {
            // Both price lists are fetched once for all item numbers and then matched per row,
            // instead of one query per row.
            List<string> itemNos = items.Select(p => p.item_no).ToList();
            string schemeNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            string schemePriceNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var priceLst = GetSchemePrice(itemNos, schemeNo, schemePriceNo, curBranchNo);
            var salePriceLst = getItemPriceBase(itemNos, stockNo, "2");
            items.ForEach(p =>
            {
                // If an item number appears more than once in a list, the first entry wins.
                // Repeated rows in items all get that same price.
                var schemePrice = priceLst.FirstOrDefault(s => s.item_no == p.item_no);
                if (schemePrice != null)
                {
                    p.price = schemePrice.price;
                }
                var salePrice = salePriceLst.FirstOrDefault(s => s.item_no == p.item_no);
                if (salePrice != null)
                {
                    p.sale_price = salePrice.price;
                }
            });
        }

        /// <summary>
        /// Imported rows are checked against the same base filter as the other entry paths.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<Application.Core.InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 基本查询条件：试用商品;非捆绑商品
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Each expression is a separate condition. A caller that applies all of them keeps
            // only items with try_flag "1" and combine_sta other than "1".
            var whereExprLst = new List<System.Linq.Expressions.Expression<Func<Application.Core.InnerItemInfo, bool>>>();
            whereExprLst.Add(t => t.try_flag == "1");
            whereExprLst.Add(t => t.combine_sta != "1");
            return whereExprLst;
        }

        #region query
        /// <summary>
        /// Lists approved sheets of the requested type with a page of sheet numbers, and reports in
        /// total the full match count.
        /// </summary>
        public override List<object> QuerySheetNoList(string sheetType, string tradeType,
            string query, int? pageIndex, int? pageSize, out int total)
        {
            var conditions = new List<Expression<Func<t_im_sheet_master, bool>>>();
            // Matches trans_no against sheetType.
            conditions.Add(m => m.trans_no == sheetType);
            // A blank or whitespace query adds no filter on the sheet number; otherwise the
            // trimmed text must appear within sheet_no.
            if (!string.IsNullOrEmpty(query.Trim()))      //说明前端传过来查询条件
            {
                conditions.Add(m => m.sheet_no.Contains(query.Trim()));
            }
            // Sheets whose order_status is null, "0" or "1" pass; any other status is left out.
            conditions.Add(m => m.order_status == null || m.order_status == "0" || m.order_status == "1");
            conditions.Add(m => m.approve_flag == "1");

            bool areaFlag = true;
            bool agentFlag = false;
            if (agentFlag)
            {
                conditions.Add(t => t.area_appr_flag == "1");
            }
            // As the two flags are set here, other_appr_flag must be "1" and area_appr_flag is not
            // checked.
            if (areaFlag)
            {
                conditions.Add(t => t.other_appr_flag == "1");
            }

            // Sorts by sheet_no and pages with pageIndex and pageSize before the rows are turned
            // into sheet number DTOs.
            var posIshList = Repository.Query<t_im_sheet_master, string>(conditions, m => m.sheet_no, false, pageIndex, pageSize, out total);
            List<object> rtnSheetNoLst = Convert2SheetNoDTO(posIshList);
            return rtnSheetNoLst;
        }

        #endregion

        #region 选择商品
        /// <summary>
        /// Drops items with sale_flag "2" and bundled items from the queryable; try_flag is not
        /// checked here.
        /// </summary>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            IQueryable<InnerItemInfo> qItems = items;
            qItems = qItems.Where(e => e.sale_flag != "2" && e.combine_sta != "1");
            return qItems;
        }

        /// <summary>
        /// Always returns true; msg only lists the rejected items for display. An empty msg means
        /// nothing was rejected.
        /// </summary>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            IQueryable<InnerItemInfo> qItems = items;
            // Selects the opposite of the valid set plus items with try_flag other than "1", so
            // every item that the base filter or GetValidQueryableItems would drop is reported.
            qItems = qItems.Where(e => e.sale_flag == "2" || e.combine_sta == "1" || e.try_flag != "1");

            List<InnerItemInfo> itemLst = qItems.ToList();

            if (itemLst.Count <= 0)
            {
                msg = string.Empty;
                return true;
            }

            string disableComb = string.Empty;
            string discontinue = string.Empty;
            string disableItems = string.Empty;
            string disableSale = string.Empty;
            msg = string.Empty;
            foreach (var item_ in itemLst)
            {
                // An item with sale_flag "2" is listed only in this group, even if it is also
                // bundled or not a trial item.
                if (item_.sale_flag == "2")
                {
                    if (string.IsNullOrWhiteSpace(disableSale))
                    {
                        disableSale = "<br>已淘汰：";
                    }
                    disableSale += string.Format("{0},", item_.item_no);
                }
                else
                {
                    // Bundled items go in one group, and only items that are not bundled can land
                    // in the non-trial group.
                    if (item_.combine_sta == "1")
                    {
                        if (string.IsNullOrWhiteSpace(disableComb))
                        {
                            disableComb = "<br>捆绑商品：";
                        }
                        disableComb += string.Format("{0},", item_.item_no);
                    }
                    else if (item_.try_flag != "1")
                    {
                        if (string.IsNullOrWhiteSpace(disableItems))
                        {
                            disableItems = "<br>非试用商品：";
                        }
                        disableItems += string.Format("{0},", item_.item_no);
                    }
                }
            }

            // Each group loses its trailing comma and ends with "。". For example, A with sale_flag
            // "2" and B bundled give "<br>捆绑商品：B。<br>已淘汰：A。".
            if (!string.IsNullOrWhiteSpace(disableComb))
            {
                disableComb = disableComb.Substring(0, disableComb.Length - 1);
                msg += disableComb + "。";
            }
            if (!string.IsNullOrWhiteSpace(discontinue))
            {
                discontinue = discontinue.Substring(0, discontinue.Length - 1);
                msg += discontinue + "。";
            }
            if (!string.IsNullOrWhiteSpace(disableItems))
            {
                disableItems = disableItems.Substring(0, disableItems.Length - 1);
                msg += disableItems + "。";
            }
            if (!string.IsNullOrWhiteSpace(disableSale))
            {
                disableSale = disableSale.Substring(0, disableSale.Length - 1);
                msg += disableSale + "。";
            }
            return true;
        }

        /// <summary>
        /// Keeps items whose sale_flag is not "2" and whose item_stock is "1"; the result is a new
        /// list and the input is not changed.
        /// </summary>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            List<InnerItemInfo> returnValue = items.Where(e => e.sale_flag != "2" && e.item_stock == "1" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return returnValue;
        }
        #endregion

        #region 选择商品---route void

        /// <summary>
        /// 批量转换为ItemDTO
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected override List<TNItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // The projection runs inside the query and is executed by ToList. The scheme price
            // becomes price, avg_cost becomes cost_price, and the purchase spec and tax become
            // spec and tax.
            IQueryable<TNItemDTO> dtos = items.Select(item => new TNItemDTO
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
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                price = item.scheme_price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                valid_days = item.valid_days, //保质期
                stock_qty = item.stock_qty,//库存数量
            });

            return dtos.ToList();
        }

        /// <summary>
        /// 批量转换为TDetailDTO
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected override List<TNDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // New detail rows start with zero quantities and amounts and an empty memo; the
            // Refresh methods fill the amounts once a quantity is set.
            IQueryable<TNDetailDTO> dtos = items.Select(item => new TNDetailDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
                valid_days = item.valid_days,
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

                large_qty = 0.0m,
                real_qty = 0.0m,
                sale_price = item.sale_price,
                price = item.scheme_price,
                cost_price = item.avg_cost,
                sub_amt = 0.0m,
                sale_total = 0.0m,
                tax_amt = 0.0m,
                memo = ""
            });

            return dtos.ToList();
        }

        /// <summary>
        /// 更新扫描时会影响的TNDetailDTO属性
        /// </summary>
        /// <param name="d"></param>
        protected override void RefreshScanDetailDTO(TNDetailDTO d)
        {
            // Null fields count as 0, and a null spec counts as 1. For example, real_qty 12, spec
            // 6, price 5, sale_price 8 and tax 0.13 give large_qty 2, sub_amt 60, sale_total 96,
            // tax_amt 60*0.13/1.13 ≈ 6.90 and avg_rate (96-60)/96 = 0.375.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1); //“大包装”数量
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);//金额
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);//进价合计额
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            decimal st = d.sale_total.GetValueOrDefault(0);
            // When sale_total is 0 the divisor becomes 1, so the rate equals -sub_amt instead of
            // dividing by zero.
            d.avg_rate = (st - d.sub_amt.GetValueOrDefault(0)) / (st == 0 ? 1 : st);  //进销差价率
        }

        /// <summary>
        /// 更新商品选择对话框时会影响的TNDetailDTO属性
        /// </summary>
        /// <param name="d"></param>
        protected override void RefreshItemDTO(TNItemDTO d)
        {
            // Same formulas as RefreshScanDetailDTO, applied to a row in the item picker, so
            // totals agree between scanning and picking.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);//“大包装”数量
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);//金额
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);//进价合计额
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            decimal st = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (st - d.sub_amt.GetValueOrDefault(0)) / (st == 0 ? 1 : st);  //进销差价率
        }

        protected override void RefreshImportDetailDTO(TNDetailDTO d)
        {
            // Recomputes the derived amounts from the current quantity, price and tax, with no
            // imported columns applied.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            decimal st = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (st - d.sub_amt.GetValueOrDefault(0)) / (st == 0 ? 1 : st);  //进销差价率
        }

        /// <summary>
        /// Copies mapped import columns onto the row, then recomputes the derived amounts from the
        /// new values.
        /// </summary>
        protected override void RefreshImportDetailDTO(TNDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // Only these five destination names are applied; any other map entry is skipped. A
            // later map with the same dest overwrites an earlier one.
            foreach (var map in columnMaps)
            {
                switch (map.dest)
                {
                    case "real_qty":
                        // The DataRow indexer throws ArgumentException if the source column is not
                        // in the imported table.
                        d.real_qty = SIConverter.TryDec(importData[map.source]);
                        break;
                    case "price":
                        d.price = SIConverter.TryDec(importData[map.source]);
                        break;
                    case "item_barcode":
                        d.item_barcode = SIConverter.TryStr(importData[map.source]);
                        break;
                    case "produce_date":
                        d.produce_date = SIConverter.TryDateTime(importData[map.source]);
                        break;
                    case "valid_date":
                        d.valid_date = SIConverter.TryDateTime(importData[map.source]);
                        break;
                    default:
                        break;
                }
            }

            // Runs after all mapped values are set, so an imported real_qty or price feeds into
            // every derived amount.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            decimal st = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (st - d.sub_amt.GetValueOrDefault(0)) / (st == 0 ? 1 : st);  //进销差价率
        }
        #endregion

        #region 获取当前试用仓
        #endregion
    }
}
