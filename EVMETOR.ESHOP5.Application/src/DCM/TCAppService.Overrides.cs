/*
 * Customizes the base bill service for a sheet stored as t_im_sheet_master plus t_im_sheet_detail
 * rows, through hooks the base class calls during save, update, approve, item lookup and import.
 * The update and approve hooks return column lists that limit which fields those operations write.
 * BeforeApprove deletes zero-quantity lines, persists that change, then hands over to the base
 * approval. The item hooks filter and validate lookup results, report rejected items, and project
 * query rows into item and detail DTOs. The Refresh methods recompute the derived quantity,
 * amount, tax and margin fields of a row with the same formulas, so scanned, picked and imported
 * rows total alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Common;
using System.Data;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 门店进货申请应用服务
    /// </summary>
    public partial class TCAppService : BaseBusinessAppService<TCMasterDTO, TCDetailDTO, TCOrderDTO, TCItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
       
        /// <summary>
        /// Both helper services are created with each TCAppService instance rather than passed in,
        /// so each instance holds its own pair.
        /// </summary>
        private IDOSetting _doSetSrv = new DOSetting();
        private ISheetNoService _sheetNoSrv = new SheetNoService();

        #region 实现父类

        /// <summary>
        /// 获取单据主表需要修改的字段。系统提供的实现逻辑详见基类的注释。
        /// </summary>
        /// <returns>单据主表需要修改的字段集合。</returns>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
            // Lists the master columns an update save writes. approve_flag and confirm_man are
            // absent, so editing a sheet cannot change its approval state; those are written only
            // through GetMasterApproveProperties.
            List<Expression<Func<t_im_sheet_master, object>>> expressions = new List<Expression<Func<t_im_sheet_master, object>>>();
            expressions.Add(e => e.branch_no);
            expressions.Add(e => e.memo);
            expressions.Add(e => e.order_man);
            expressions.Add(e => e.sheet_amt);
            expressions.Add(e => e.supcust_no);
            expressions.Add(e=>e.pay_date);
            expressions.Add(e=>e.work_date);
            expressions.Add(e => e.sheet_amt);
            expressions.Add(e => e.voucher_no);
            expressions.Add(e => e.sale_way);
          
            return expressions;
        }

        /// <summary>
        /// 获取单据明细需要修改的字段。系统提供的实现逻辑详见基类的注释。
        /// </summary>
        /// <returns>单据明细需要修改的字段集合。</returns>
        protected override List<Expression<Func<t_im_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            // Lists the detail columns an update save writes. sheet_no and item_barcode are
            // included, so a row's sheet link and barcode follow the incoming data on update.
            List<Expression<Func<t_im_sheet_detail, object>>> expressions = new List<Expression<Func<t_im_sheet_detail, object>>>();
            expressions.Add(e => e.item_no);
            expressions.Add(e => e.large_qty);
            expressions.Add(e => e.memo);
            expressions.Add(e => e.order_qty);
            expressions.Add(e => e.orgi_price);
            expressions.Add(e => e.produce_date);
            expressions.Add(e => e.real_qty);
            expressions.Add(e => e.sale_price);
            expressions.Add(e => e.sheet_no);
            expressions.Add(e => e.sub_amt);
            expressions.Add(e => e.valid_date);
            expressions.Add(e => e.tax);
            expressions.Add(e => e.valid_price);
            expressions.Add(e => e.item_barcode);
           
            return expressions;
        }

        /// <summary>
        /// 按单据保存后进行后续操作
        /// <para>主要用于进行单据审核后的库存重算区域库存汇总等逻辑</para>
        /// </summary>
        /// <param name="master">单据主体信息实体类</param>
        /// <param name="details">单据明细信息列表</param>
        /// <param name="operId">操作员编号</param>
        /// <param name="branchNo">机构编号</param>
        /// <param name="err">返回的错误信息</param>
        /// <returns>操作是否成功</returns>
        protected override bool AfterNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Pure pass-through to the base post-save logic; kept as an override point for this
            // sheet type.
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// 按单据更新后进行后续操作
        /// <para>主要用于进行单据审核后的库存重算区域库存汇总等逻辑</para>
        /// </summary>
        /// <param name="master">单据主体信息实体类</param>
        /// <param name="details">单据明细信息列表</param>
        /// <param name="operId">操作员编号</param>
        /// <param name="branchNo">机构编号</param>
        /// <param name="err">返回的错误信息</param>
        /// <returns>操作是否成功</returns>
        protected override bool AfterUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            // Pure pass-through; the added, deleted and updated line lists reach the base
            // unchanged.
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        /// <summary>
        /// 完成审核后返回主表的DTO对象（用于Approve方法相关的调用）
        /// </summary>
        /// <param name="mstDTO">审核后返回前端的单据主表DTO对象</param>
        /// <param name="master">数据库保存后的主表实体对象</param>
        /// <param name="operId">当前操作员编号</param>
        /// <param name="operName">当前操作员名称</param>
        /// <param name="branchNo">当前机构编号</param>
        /// <param name="branchName">当前机构名称</param>
        protected override void DealApproveReturnMasterDTO(TCMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // work_date and time_stamp are copied from the saved entity, so the client receives
            // the values now held in the database, not the ones it sent.
            mstDTO.work_date = master.work_date;
            //审核人填审核人编号，审核人名称
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            //是否审核成功
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// 获取单据主表中审核时需要修改的字段。系统提供的实现逻辑详见基类的注释。
        /// </summary>
        /// <returns>单据主表需要修改的字段集合。</returns>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterApproveProperties()
        {
            // An approval writes just these three master columns; amounts, branch and other header
            // fields stay as they were saved.
            List<Expression<Func<t_im_sheet_master, object>>> expressions = new List<Expression<Func<t_im_sheet_master, object>>>();
            //审核标志
            expressions.Add(e => e.approve_flag);
            //审核人
            expressions.Add(e => e.confirm_man);
            //工作日期
            expressions.Add(e => e.work_date);

            return expressions;
        }

        /// <summary>
        /// 审核前的处理，若返回false，则中止审核
        /// <para>调用前，已经加锁，已开启事务，如果失败要记得Rollback</para>
        /// </summary>
        /// <param name="master">单据主体信息实体类</param>
        /// <param name="details">单据明细信息列表</param>
        /// <param name="operId">操作员编号</param>
        /// <param name="branchNo">机构编号</param>
        /// <param name="err">异常信息</param>
        /// <returns>操作是否成功</returns>
        protected override bool BeforeApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Lines with real_qty equal to 0 are dropped before approval, both from the in-memory
            // list and from storage, so the base approval only sees lines with a quantity.
            // Example: lines with quantities 5, 0 and 2 leave two lines in details, and the zero
            // line goes to validation and to SaveUpdate as a removed line. When no line is zero,
            // nothing is saved here and control goes straight to the base.
            try
            {
                // ToList never returns null, so of the two checks below only the Count test can
                // ever fail.
                var lstZero = details.Where(x => x.real_qty == 0).ToList();
                //修改主表之前，把明细中不符合要求的删除
                if (lstZero != null && lstZero.Count > 0)
                {
                    foreach (var d in lstZero)
                    {
                        details.Remove(d);
                    }
                    // If every line had zero quantity, approval stops here before anything is
                    // validated or written, so an empty sheet is never approved.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }

                    // The trimmed sheet is validated as an update in which the zero lines are
                    // removed, with the same checks an ordinary update save would run.
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, lstZero, ref err))
                    {
                        return false;
                    }

                  
                    // Persists the removal inside the caller's transaction, so a later failure in
                    // the base approval rolls it back with the rest.
                    if (!SaveUpdate(master, details, null, lstZero, null, operId, branchNo, ref err))
                    {
                        return false;
                    }

                }

               
              
                // The base approval receives the trimmed details list, the same object the loop
                // above changed.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Any exception becomes the error message with a false result, which aborts the
                // approval instead of letting the exception propagate.
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 审核后完成其他处理
        /// </summary>
        /// <param name="master">单据主体信息实体类</param>
        /// <param name="details">单据明细信息列表</param>
        /// <param name="operId">操作员编号</param>
        /// <param name="branchNo">机构编号</param>
        /// <param name="err">异常信息</param>
        /// <returns>审核后的其他处理是否成功</returns>
        protected override bool AfterApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }

        #endregion

        #region 覆盖基类抽象方法

        /// <summary>
        /// 通过单据号来获取单据实体列表
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public override List<t_im_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            // Returns every detail row of the sheet in no set order; an unknown sheet number gives
            // an empty list.
            return Repository.t_im_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }

        /// <summary>
        /// 更新查询结果库存相关信息
        /// </summary>
        /// <param name="obj">参考信息DTO</param>
        /// <param name="loginBranchNo">登录机构</param>
        /// <param name="queryParams">查询条件</param>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // A missing key gives an empty branch number, which is still passed to the stock
            // lookup. branchNo feeds stock_qty and fromBranchNo feeds other_stock.
            var toBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : string.Empty;
            var fromBranchNo = queryParams.ContainsKey("fromBranchNo") ? Convert.ToString(queryParams["fromBranchNo"]) : string.Empty;
            obj.stock_qty = getBranchStockQty(obj.item_no, toBranchNo);
            obj.other_stock = getBranchStockQty(obj.item_no, fromBranchNo);
        }
        /// <summary>
     /// 通过价格政策获取调入机构商品价格
     /// </summary>
     /// <param name="toBranchNo"></param>
     /// <param name="fromBranchNo"></param>
     /// <param name="queryParams"></param>
     /// <param name="itemNos"></param>
     /// <returns></returns>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // queryParams must contain "loginBranchNo": a missing key throws KeyNotFoundException
            // and a value that is not a string throws InvalidCastException. The base method takes
            // the item list first, so the argument order differs from this method's.
            string loginBranchNo = (string)queryParams["loginBranchNo"];
            List<PriceDTO> result= base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, loginBranchNo);

            return result;
        }
        #endregion

        #region QueryItems方法有关

        #endregion

        #region ImportData和QueryItems使用同一where子句

        #endregion

        #region 私有方法

        /// <summary>
        /// Builds two predicates, try_flag "1" and combine_sta not "1"; a caller needs to apply
        /// both to the item query.
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> exprs = new List<Expression<Func<InnerItemInfo, bool>>>();
            exprs.Add(t => t.try_flag == "1");
            exprs.Add(t => t.combine_sta != "1");
            return exprs;
        }

        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // Drops items with sale_flag "2" and items with combine_sta "1"; try_flag is not
            // checked here.
            items = items.Where(e => e.sale_flag != "2");
            items = items.Where(e => e.combine_sta != "1");
            return items;
        }
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // The filtered query is assigned to the local parameter only, so the caller's query is
            // unchanged. An item lands in one group only, checked in the order sale_flag,
            // combine_sta, try_flag, and the groups are then written in the order bundled, trial,
            // retired. Example: A with sale_flag "2" and combine_sta "1", and B with try_flag "0",
            // give "<br>非试用商品：B。<br>已淘汰：A。". The method returns true in every case; a non-empty
            // msg is what reports rejected items.
            items = items.Where(e => e.sale_flag == "2" || e.combine_sta == "1"||e.try_flag!="1");
            List<InnerItemInfo> invalidItems = items.ToList();

            if (invalidItems.Count > 0)
            {
                string cmdMsg = string.Empty;
                string discMsg = string.Empty;
                string tryMsg = string.Empty;
                string saleMsg = string.Empty;
                msg = string.Empty;
                foreach (InnerItemInfo iteminfo in invalidItems)
                {
                    if (iteminfo.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(saleMsg))
                        {
                            saleMsg = "<br>已淘汰：";
                        }
                        saleMsg += "" + iteminfo.item_no + ",";
                        continue;
                    }
                    if (iteminfo.combine_sta == "1")
                    {
                        if (string.IsNullOrWhiteSpace(cmdMsg))
                        {
                            cmdMsg = "<br>捆绑商品：";
                        }
                        cmdMsg += "" + iteminfo.item_no + ",";
                        continue;
                    }
                    if (iteminfo.try_flag != "1")
                    {
                        if (string.IsNullOrWhiteSpace(tryMsg))
                        {
                            tryMsg = "<br>非试用商品：";
                        }
                        tryMsg += "" + iteminfo.item_no + ",";
                        continue;

                    }
                }
                if (!string.IsNullOrWhiteSpace(cmdMsg))
                {
                    // Removes the comma left after the last item number before the full stop is
                    // added.
                    cmdMsg = cmdMsg.Substring(0, cmdMsg.Length - 1);
                    msg += cmdMsg + "。";
                }
                if (!string.IsNullOrWhiteSpace(discMsg))
                {
                    discMsg = discMsg.Substring(0, discMsg.Length - 1);
                    msg += discMsg + "。";
                }
                if (!string.IsNullOrWhiteSpace(tryMsg))
                {
                    tryMsg = tryMsg.Substring(0, tryMsg.Length - 1);
                    msg += tryMsg + "。";
                }
                if (!string.IsNullOrWhiteSpace(saleMsg))
                {
                    saleMsg = saleMsg.Substring(0, saleMsg.Length - 1);
                    msg += saleMsg + "。";
                }
            }
            else
            {
                msg = string.Empty;
            }

            return true;
        }

        /// <summary>
        /// Returns how many usable items matched itemNo and puts them in validItems; 0 means
        /// rejection, with the reason in msg. A null list counts as empty.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            List<InnerItemInfo> results = items ?? new List<InnerItemInfo>();
            if (results.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            else if (results.Count == 1)
            {
                InnerItemInfo iteminfo = results.First();
                if (iteminfo.item_stock != "1" && iteminfo.combine_sta != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生业务！", itemNo);
                    return 0;
                }
                if (iteminfo.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
                

            }


            // An item is kept when it is not retired and is either stock-managed or a bundle. This
            // is the same rule as the single-match checks, so one match that passed them is always
            // kept here.
            validItems = results.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();

            // Reached only with several matches, none of them usable; the message then names no
            // item.
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }

        protected override List<TCItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // Runs as a query projection, so the provider executes it when ToList is called. The
            // purchase_spec and purchase_tax fields become spec and tax, scheme_price becomes
            // price, and avg_cost becomes cost_price.
            var result = from item in items
                         select new TCItemDTO()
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
                             stock_qty=item.stock_qty
                         };
            return result.ToList();
        }
        protected override List<TCDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // Same projection for detail rows, but quantity, amount, sale total and tax fields
            // start at zero and memo starts empty, for the Refresh methods to fill once a quantity
            // is entered. item_price is carried next to the scheme price.
            var result = from item in items
                         select new TCDetailDTO()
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
                             sale_price = item.sale_price,
                             price = item.scheme_price,
                             cost_price = item.avg_cost,
                             sub_amt = 0,
                             sale_total=0,
                             tax_amt=0,
                             memo = ""
                         };
            return result.ToList();
        }

        /// <summary>
        /// 刷新扫描订单明细DTO
        /// </summary>
        /// <param name="d">扫描订单明细DTO</param>
        protected override void RefreshScanDetailDTO(TCDetailDTO d)
        {
            // Derives the row totals from quantity, spec, prices and tax rate, with a missing spec
            // treated as 1 and other missing values as 0. Example: real_qty 24, spec 12, price 5,
            // sale_price 8, tax 0.13 give large_qty 2, sub_amt 120, sale_total 192, tax_amt
            // 120×0.13/1.13 ≈ 13.81 (tax taken out of a tax-inclusive amount) and avg_rate
            // (192−120)/192 = 0.375.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);
            var total = d.sale_total.GetValueOrDefault(0);
            // When sale_total is 0 the divisor becomes 1, so avg_rate equals minus sub_amt rather
            // than causing a division by zero.
            d.avg_rate = (total - d.sub_amt.GetValueOrDefault(0)) / (total == 0 ? 1 : total);
        }

        /// <summary>
        /// Same formulas as RefreshScanDetailDTO applied to the item DTO; a change to one set of
        /// formulas has to be made in every Refresh method.
        /// </summary>
        protected override void RefreshItemDTO(TCItemDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);
            decimal total = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (total - d.sub_amt.GetValueOrDefault(0)) / (total == 0 ? 1 : total);
        }


        /// <summary>
        /// 刷新导入订单明细DTO
        /// </summary>
        /// <param name="d">导入订单明细DTO</param>
        protected override void RefreshImportDetailDTO(TCDetailDTO d)
        {
            // Same formulas again, for an imported detail row whose fields are already filled.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);
            decimal total = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (total - d.sub_amt.GetValueOrDefault(0)) / (total == 0 ? 1 : total);
        }

        /// <summary>
        /// 刷新导入订单明细DTO
        /// </summary>
        /// <param name="d">导入订单明细DTO</param>
        /// <param name="columnMaps">对照表</param>
        /// <param name="importData">导入数据</param>
        protected override void RefreshImportDetailDTO(TCDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // Each map names a source column of the imported row and a DTO field. Only the five
            // listed field names are applied; other names are skipped, and a later map for the
            // same field overwrites an earlier one. A source column missing from the DataRow makes
            // its indexer throw ArgumentException.
            foreach (ImportColumnMap map in columnMaps)
            {
                switch (map.dest)
                {
                    case "real_qty":
                        d.real_qty = importData[map.source].TryDec();
                        break;
                    case "price":
                        d.price =  importData[map.source].TryDec();
                        break;
                    case "item_barcode":
                        d.item_barcode = importData[map.source].TryStr();
                        break;
                    case "produce_date":
                        d.produce_date = importData[map.source].TryDateTime();
                        break;
                    case "valid_date":
                        d.valid_date = importData[map.source].TryDateTime();
                        break;

                }
            }

            // The totals are recomputed after the imported quantity and price are applied, so they
            // reflect the file's values; spec, sale_price and tax still come from the item data
            // already on the DTO.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);
            var total = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (total - d.sub_amt.GetValueOrDefault(0)) / (total == 0 ? 1 : total);
        }

        #endregion

       
    }
}
