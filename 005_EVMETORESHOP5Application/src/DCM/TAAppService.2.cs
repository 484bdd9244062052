using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class TAAppService : BaseBusinessAppService<TAMasterDTO, TADetailDTO, TAOrderDTO, TAItemDTO,
        BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        private IDOSetting _doSetSrv;
        private ITASetting _taSetSrv;
        private ISheetNoService _sheetNoSrv;


        public TAAppService()
            : base(new TAValidator())
        {
            _doSetSrv = new DOSetting();
            _taSetSrv = new TASetting();
            _sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// SheetValidator must be the TAValidator passed in the constructor, or this cast throws.
        /// </summary>
        protected virtual ITAValidator Validator
        {
            get
            {
                return (ITAValidator)SheetValidator;
            }
        }

        #region NEW

        /// <summary>
        /// Returns null for a null DTO. The sheet number is drawn from the "TA" sequence of the
        /// login branch, and every approval flag starts at "0".
        /// </summary>
        protected override t_im_sheet_master CreateNewMaster(TAMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            t_im_sheet_master master = new t_im_sheet_master();

            master.branch_no = dto.branch_no;
            master.order_man = dto.order_man;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.d_branch_no = dto.d_branch_no;
            master.oper_date = System.DateTime.Now;

            // oper_id comes from the DTO, not from the operId argument.
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;
            master.voucher_no = dto.voucher_no;

            master.sheet_no = _sheetNoSrv.GetSheetNo("TA", branchNo);
            master.branch_flag = branchNo;
            master.approve_flag = ApproveFlag.NotApproved;
            master.other_appr_flag = "0";
            master.area_appr_flag = "0";

            //单据的状态
            master.order_status = OrderStatus.Not;

            // db_no and trans_no are fixed for this sheet type.
            master.db_no = "-";

            master.trans_no = "TA";

            return master;
        }

        /// <summary>
        /// Approval and order status are reset, so an edited sheet must be approved again.
        /// </summary>
        protected override t_im_sheet_master CreateUpdateMaster(TAMasterDTO dto, string operId, string branchNo)
        {
            t_im_sheet_master master = new t_im_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;
            master.voucher_no = dto.voucher_no;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;

            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;

            return master;
        }

        protected override void DealNewReturnMasterDTO(TAMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }


        protected override void DealUpdateReturnMasterDTO(TAMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        protected override t_im_sheet_detail CreateDetail(string sheetNo, TADetailDTO dto)
        {
            // order_qty is always 0 on save, and valid_price takes the DTO's price.
            t_im_sheet_detail detail = new t_im_sheet_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                item_no = dto.item_no,
                large_qty = dto.large_qty,
                sale_price = dto.sale_price,
                memo = dto.memo,
                order_qty = 0,
                real_qty = dto.real_qty,
                sheet_no = sheetNo,
                produce_date = dto.produce_date,
                sub_amt = dto.sub_amt,
                tax = dto.tax,
                valid_date = dto.valid_date,
                valid_price = dto.price
            };
            return detail;
        }
        #endregion

        #region UPDATE

        /// <summary>
        /// Lists the master columns handed to the base update. Fields not listed here are not part
        /// of it.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
            List<Expression<Func<t_im_sheet_master, object>>> pArrays = new List<Expression<Func<t_im_sheet_master, object>>>();
            pArrays.Add(e => e.branch_no);
            pArrays.Add(e => e.memo);
            pArrays.Add(e => e.order_man);
            pArrays.Add(e => e.sheet_amt);
            pArrays.Add(e => e.supcust_no);
            pArrays.Add(e => e.pay_date);
            pArrays.Add(e => e.work_date);
            pArrays.Add(e => e.sheet_amt);
            pArrays.Add(e => e.voucher_no);
            pArrays.Add(e => e.sale_way);

            return pArrays;
        }

        protected override List<Expression<Func<t_im_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            List<Expression<Func<t_im_sheet_detail, object>>> pArrays = new List<Expression<Func<t_im_sheet_detail, object>>>();
            pArrays.Add(e => e.item_no);
            pArrays.Add(e => e.large_qty);
            pArrays.Add(e => e.memo);
            pArrays.Add(e => e.order_qty);
            pArrays.Add(e => e.orgi_price);
            pArrays.Add(e => e.produce_date);
            pArrays.Add(e => e.real_qty);
            pArrays.Add(e => e.sale_price);
            pArrays.Add(e => e.sheet_no);
            pArrays.Add(e => e.sub_amt);
            pArrays.Add(e => e.valid_date);
            pArrays.Add(e => e.tax);
            pArrays.Add(e => e.valid_price);

            return pArrays;
        }

        protected override bool AfterNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        protected override bool AfterUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        #endregion

        #region APPROVE

        /// <summary>
        /// The approver is operId, and work_date is the server time at approval.
        /// </summary>
        protected override t_im_sheet_master CreateApproveMaster(TAMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            t_im_sheet_master master = new t_im_sheet_master();

            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;
            master.voucher_no = dto.voucher_no;
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;

            master.confirm_man = operId;
            master.work_date = System.DateTime.Now;

            master.approve_flag = ApproveFlag.Approved;

            return master;
        }

        protected override void DealApproveReturnMasterDTO(TAMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// Only these three columns are written when approving.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterApproveProperties()
        {
            List<Expression<Func<t_im_sheet_master, object>>> pArrays = new List<Expression<Func<t_im_sheet_master, object>>>();
            pArrays.Add(e => e.approve_flag);
            pArrays.Add(e => e.confirm_man);
            pArrays.Add(e => e.work_date);

            return pArrays;
        }

        /// <summary>
        /// Before approval, rows with real_qty 0 are dropped and saved as deletions. Approval is
        /// refused when no rows remain. Any exception is returned through err instead of being
        /// thrown.
        /// </summary>
        protected override bool BeforeApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // 将0数量明细删除
                List<t_im_sheet_detail> deleteDetail = details.Where(x => x.real_qty == 0).ToList();
                // details is changed in place, so the caller's list no longer holds the zero rows
                // after this method returns.
                if (deleteDetail != null && deleteDetail.Count > 0)
                {
                    foreach (t_im_sheet_detail d in deleteDetail)
                    {
                        details.Remove(d);
                    }
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    // 将数量为0的明细视为更新
                    if (
                        !SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, deleteDetail, ref err,
                            null))
                    {
                        return false;
                    }
                    // The zero rows go to both the validator and SaveUpdate as the deleted list,
                    // and the remaining rows as the kept details. Both must pass before base
                    // approval runs.
                    if (!SaveUpdate(master, details, null, deleteDetail, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }
                // This is reached with the list unchanged when no row has quantity 0.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        protected override bool AfterApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }

        private t_im_sheet_master CreateQuickDI(t_im_sheet_master master)
        {
            return new t_im_sheet_master { voucher_no = master.sheet_no };
        }
        #endregion

        #region STOP
        /// <summary>
        /// Stopping writes only order_status, per GetMasterStopProperties.
        /// </summary>
        protected override t_im_sheet_master CreateStopMaster(TAMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            t_im_sheet_master master = new t_im_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;

            //单据的状态为已终止
            master.order_status = "5";
            return master;
        }

        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterStopProperties()
        {
            List<Expression<Func<t_im_sheet_master, object>>> pArrays = new List<Expression<Func<t_im_sheet_master, object>>>();
            pArrays.Add(e => e.order_status);

            return pArrays;
        }

        protected override void DealStopReturnMasterDTO(TAMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.isStop = true;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// isApproved is true only when approve_flag is exactly "1".
        /// </summary>
        protected override TAMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            var mstDTO = new TAMasterDTO()
            {
                sheet_no = master.sheet_no,
                d_branch_no = master.d_branch_no,
                branch_no = master.branch_no,
                branch_flag = master.branch_flag,
                isApproved = master.approve_flag == "1",
                other_appr_flag = master.other_appr_flag,
                area_appr_flag = master.area_appr_flag,
            };

            return mstDTO;
        }

        #endregion

        public override List<t_im_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            return Repository.t_im_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }

        #region 零售模块根据条码时用到
        /// <summary>
        /// 更新单品的零售价和批发价
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="loginBranchNo"></param>
        /// <param name="queryParams"></param>

        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // Missing keys fall back to empty branch numbers. The first two arguments to
            // GetSchemePrice are passed in the order to, from.
            var toBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var fromBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";           

            var schemePriceLst = GetSchemePrice(new List<string> { obj.item_no }, toBranchNo, fromBranchNo, loginBranchNo);
            List<PriceDTO> salePrice = getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "2");

            // 少品 价格为 null
            if (schemePriceLst.Any())
                obj.price = schemePriceLst.First().price;

            // When no price row exists the DTO field keeps its previous value.
            if (salePrice.Any())
                obj.sale_price = salePrice.First().price;
        }

        /// <summary>
        /// 更新单品库存信息
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="loginBranchNo"></param>
        /// <param name="queryParams"></param>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // This reads the source branch from "fromBranchNo", whereas the price lookups read
            // "dBranchNo".
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var fromBranchNo = queryParams.ContainsKey("fromBranchNo") ? Convert.ToString(queryParams["fromBranchNo"]) : "";

            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
            obj.other_stock = getBranchStockQty(obj.item_no, fromBranchNo);
        }
        #endregion


        /// <summary>
        /// queryParams must contain "loginBranchNo" holding a string. Otherwise the indexer throws
        /// KeyNotFoundException, or the cast throws.
        /// </summary>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            var branchNo = (string)queryParams["loginBranchNo"];
            
            var priceLst = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, branchNo);
            return priceLst;
        }


        /// <summary>
        /// Always returns exactly one row labelled 合计. For a null or empty input the totals on that
        /// row stay null.
        /// </summary>
        public override List<TADetailDTO> GetFooterDTO(List<TADetailDTO> details)
        {
            List<TADetailDTO> totalDetails = new List<TADetailDTO>();
            if (details != null && details.Count > 0)
            {
                // The accumulators start at 0 and null row values add 0, so a row with missing
                // amounts does not blank the total.
                decimal? large_qty = 0;
                decimal? real_qty = 0;
                decimal? sub_amt = 0;
                decimal? sale_total = 0;
                decimal? tax_amt = 0;

                foreach (TADetailDTO tmp in details)
                {
                    large_qty = large_qty + tmp.large_qty.GetValueOrDefault();
                    real_qty = real_qty + tmp.real_qty.GetValueOrDefault();
                    sub_amt = sub_amt + tmp.sub_amt.GetValueOrDefault();
                    sale_total = sale_total + tmp.sale_total.GetValueOrDefault();
                    tax_amt = tax_amt + tmp.tax_amt.GetValueOrDefault();
                }
                TADetailDTO total = new TADetailDTO();
                total.item_no = "合计";
                total.large_qty = large_qty;
                total.real_qty = real_qty;
                total.sub_amt = sub_amt;
                total.sale_total = sale_total;
                total.tax_amt = tax_amt;
                totalDetails.Add(total);
            }

            if (totalDetails.Count == 0)
            {
                TADetailDTO total = new TADetailDTO();
                total.item_no = "合计";
                totalDetails.Add(total);
            }
            return totalDetails;
        }

        #region 明细条码扫描

        /// <summary>
        /// 单条codeitem查询条件表达式
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Unlike the list overload, a missing price leaves the item's existing value untouched.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var fromBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var toBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            List<PriceDTO> priceLst = GetSchemePrice(new List<string> { item.item_no }, fromBranchNo, toBranchNo, curBranchNo);
            List<PriceDTO> salePriceLst = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");

            if (priceLst.Any())
                item.scheme_price = priceLst.First().price;

            if (salePriceLst.Any())
                item.sale_price = salePriceLst.First().price;
        }
        /// <summary>
        /// 扫描条码查询条件表达式
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 选择商品查询条件表达式
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Every item number must have a row in both price lists, otherwise First throws
        /// InvalidOperationException. Items with duplicate numbers all get the same prices.
        /// </summary>
        public override void CompletePriceInfo(List<TADetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId,
            string curBranchNo)
        {
            var itemNos = items.Select(p => p.item_no).ToList();

            // Missing query keys fall back to empty branch numbers.
            var fromBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var toBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            var priceLst = GetSchemePrice(itemNos, fromBranchNo, toBranchNo, curBranchNo);
            var salePriceLst = getItemPriceBase(itemNos, stockNo, "2");

            items.ForEach(p =>
            {
                p.price = priceLst.First(s => s.item_no == p.item_no).price;
                p.sale_price = salePriceLst.First(s => s.item_no == p.item_no).price;
            });
        }
        /// <summary>
        ///  导入表格查询条件表达式
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }


        /// <summary>
        /// Shared by scan, single entry, item selection and import: only trial-sale items (try_flag
        /// "1") that are not bundles.
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> lst = new List<Expression<Func<InnerItemInfo, bool>>>();
            //试销商品
            lst.Add(t => t.try_flag == "1");
            //禁止捆绑
            lst.Add(t => t.combine_sta != "1");
            return lst;
        }

        /// <summary>
        /// Area approval is always off for this sheet type.
        /// </summary>
        public bool TransApprArea
        {
            get
            {
                return false;
            }
        }

        public bool TransApprHQ
        {
            get
            {
                return _taSetSrv.SaleToTryApprHQ();
            }
        }

        public bool DcmInOut
        {
            get
            {
                return _doSetSrv.DcmInOut();
            }
        }

        /// <summary>
        /// This does not filter on try_flag. That rule comes from CreateBaseWhereExpr.
        /// </summary>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            IQueryable<InnerItemInfo> vItems = items
                .Where(e => e.sale_flag != "2")
                .Where(e => e.combine_sta != "1");
            return vItems;
        }

        /// <summary>
        /// This always returns true. It only builds msg listing the rejected items and never blocks
        /// the caller. An empty msg means nothing was rejected.
        /// </summary>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // An item rejected for several reasons is listed once. Obsolete (sale_flag "2") wins
            // over bundle, and bundle wins over not trial-sale.
            IQueryable<InnerItemInfo> nvItems = items
                .Where(e => e.sale_flag == "2" || e.combine_sta == "1" || e.try_flag != "1");
            var nvs = nvItems.ToList();
            if (nvs.Count <= 0)
            {
                msg = string.Empty;
                return true;
            }

            var uBindMsg = string.Empty;
            var nSaleMsg = string.Empty;
            var nTrySaleMsg = string.Empty;

            msg = string.Empty;

            foreach (var t in nvs)
            {
                // Each group starts with an HTML line break and its label, followed by item
                // numbers with a trailing comma.
                if (t.sale_flag == "2")
                {
                    if (string.IsNullOrWhiteSpace(nSaleMsg))
                    {
                        nSaleMsg = "<br>已淘汰：";
                    }
                    nSaleMsg += string.Format("{0},", t.item_no);
                }
                else if (t.combine_sta == "1")
                {
                    if (string.IsNullOrWhiteSpace(uBindMsg))
                    {
                        uBindMsg = "<br>捆绑商品：";
                    }
                    uBindMsg += string.Format("{0},", t.item_no);
                }
                else if (t.try_flag != "1")
                {
                    if (string.IsNullOrWhiteSpace(nTrySaleMsg))
                    {
                        nTrySaleMsg = "<br>非试用商品：";
                    }
                    nTrySaleMsg += string.Format("{0},", t.item_no);
                }
            }

            // The trailing comma is cut and a full stop added. The group order in msg is bundle,
            // then non-trial, then obsolete, whatever order the items came in.
            if (!string.IsNullOrWhiteSpace(uBindMsg))
            {
                // 结尾去掉逗号
                uBindMsg = uBindMsg.Substring(0, uBindMsg.Length - 1);
                msg += uBindMsg + "。";
            }

            if (!string.IsNullOrWhiteSpace(nTrySaleMsg))
            {
                // 结尾去掉逗号
                nTrySaleMsg = nTrySaleMsg.Substring(0, nTrySaleMsg.Length - 1);
                msg += nTrySaleMsg + "。";
            }

            if (!string.IsNullOrWhiteSpace(nSaleMsg))
            {
                // 结尾去掉逗号
                nSaleMsg = nSaleMsg.Substring(0, nSaleMsg.Length - 1);
                msg += nSaleMsg + "。";
            }

            return true;
        }

        /// <summary>
        /// Returns the number of usable items and fills validItems. 0 means msg explains why. A
        /// null list is treated as empty.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            var its = items ?? new List<InnerItemInfo>();
            if (its.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            // 仅扫描的情况下，需要做以下检查
            if (its.Count == 1)
            {
                // A single match gets a specific message naming the reason. With several matches,
                // invalid ones are filtered silently below.
                var it = its.First();
                // 捆绑商品 管理库存 可使用
                if (it.item_stock != "1" && it.combine_sta != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生业务！", itemNo);
                    return 0;
                }
                if (it.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
            }
            // An item is usable when it is not obsolete and either manages stock or is a bundle.
            validItems = its.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }

        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Together these filters keep only items that are not obsolete and have item_stock
            // "1".
            List<InnerItemInfo> items1 = items
                .Where(e => e.sale_flag != "2")
                //管理库存可以使用
                .Where(e => e.item_stock == "1")
                .Where(e => e.item_stock == "1" || e.combine_sta == "1")
                .ToList();
            return items1;
        }

        /// <summary>
        /// Checks run in this order and the first failure sets msg: status must be "1", then stock
        /// or bundle, then not stopped (sale_flag "3"), then not obsolete (sale_flag "2").
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }
            // 捆绑商品 管理库存 可使用
            if (item.item_stock != "1" && item.combine_sta != "1")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }
            if (item.sale_flag == "3")
            {
                msg = string.Format("商品【{0}】已停购，禁止发生采购业务！", item.item_no);
                return false;
            }
            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }

        #endregion 明细条码扫描

        #region Convert2ItemDTO

        /// <summary>
        /// This projection runs inside the query provider, so only members it can translate may be
        /// used.
        /// </summary>
        protected override List<TAItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            var retItems = items.Select(item => new TAItemDTO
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
                stock_qty = item.stock_qty
            }).ToList();
            return retItems;
        }

        protected override TAItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            var retItem = new TAItemDTO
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
                stock_type = item.stock_type,
                price = item.scheme_price,   // 价格
                cost_price = item.avg_cost,  // 成本价
                sale_price = item.sale_price,  // 零售价
                product_area = item.product_area,
                stock_qty = item.stock_qty,
            };
            return retItem;
        }

        #endregion Convert2ItemDTO

        #region Convert2TDetailDTO

        protected override List<TADetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            var retItems = items.Select(item => new TADetailDTO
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
                sale_total = 0,
                tax_amt = 0,
                memo = "",
            }).ToList();
            return retItems;
        }

        protected override TADetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            var retItem = new TADetailDTO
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
                stock_type = item.stock_type,
                product_area = item.product_area,
                large_qty = 0,
                real_qty = 0,
                sale_price = item.sale_price,
                price = item.scheme_price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
            };
            return retItem;
        }

        /// <summary>
        /// Recomputes every derived field of a scanned row from real_qty, price, sale_price, spec
        /// and tax. Null inputs count as 0. RefreshItemDTO and both RefreshImportDetailDTO
        /// overloads use the same formulas, so change them together.
        /// </summary>
        protected override void RefreshScanDetailDTO(TADetailDTO d)
        {
            // A null spec counts as 1, so large_qty equals real_qty. Example: real_qty 10 with
            // spec 5 gives large_qty 2.
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            // Tax is treated as included in sub_amt. Example: price 11.30 × real_qty 10 = sub_amt
            // 113.00; tax 0.13 gives 113 × 0.13 / 1.13 = 13.00.
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
            decimal tmpSaleTotal = d.sale_total.GetValueOrDefault();
            // avg_rate is the margin as a share of sale_total. Example: sale_price 15 × 10 = 150,
            // so (150 − 113) / 150 ≈ 0.2467. When sale_total is 0 the divisor becomes 1, so
            // avg_rate equals −sub_amt rather than failing.
            d.avg_rate = (tmpSaleTotal - d.sub_amt.GetValueOrDefault()) / (tmpSaleTotal == 0 ? 1 : tmpSaleTotal);
        }

        protected override void RefreshItemDTO(TAItemDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 +
                        d.tax.GetValueOrDefault());
            var tmpSaleTotal = d.sale_total.GetValueOrDefault();
            d.avg_rate = (tmpSaleTotal - d.sub_amt.GetValueOrDefault()) /
                         (tmpSaleTotal == 0 ? 1 : tmpSaleTotal);
        }

        protected override void RefreshImportDetailDTO(TADetailDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 +
                        d.tax.GetValueOrDefault());
            var tmpSaleTotal = d.sale_total.GetValueOrDefault();
            d.avg_rate = (tmpSaleTotal - d.sub_amt.GetValueOrDefault()) /
                         (tmpSaleTotal == 0 ? 1 : tmpSaleTotal);
        }

        /// <summary>
        /// Only the five destination names below are read from the row. Any other mapping is
        /// ignored, and unmapped fields keep their prior values.
        /// </summary>
        protected override void RefreshImportDetailDTO(TADetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // The DataRow indexer throws if columnMap.source is not a column of importData.
            foreach (var columnMap in columnMaps)
            {
                switch (columnMap.dest)
                {
                    case "real_qty":
                        d.real_qty = SIConverter.TryDec(importData[columnMap.source]);
                        break;

                    case "price":
                        d.price = SIConverter.TryDec(importData[columnMap.source]);
                        break;

                    case "item_barcode":
                        d.item_barcode = SIConverter.TryStr(importData[columnMap.source]);
                        break;

                    case "produce_date":
                        d.produce_date = SIConverter.TryDateTime(importData[columnMap.source]);
                        break;

                    case "valid_date":
                        d.valid_date = SIConverter.TryDateTime(importData[columnMap.source]);
                        break;
                }
            }

            // The derived fields are recomputed after the mapped values are applied, using the
            // same formulas as RefreshScanDetailDTO.
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 +
                        d.tax.GetValueOrDefault());
            decimal tmpSaleTotal = d.sale_total.GetValueOrDefault();
            d.avg_rate = (tmpSaleTotal - d.sub_amt.GetValueOrDefault()) /
                         (tmpSaleTotal == 0 ? 1 : tmpSaleTotal);
        }
        #endregion Convert2TDetailDTO

        #region 公共方法
        /// <summary>
        /// 获取当前配送中心
        /// </summary>
        /// <param name="logingBranch"></param>
        /// <param name="loginTradeType"></param>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <returns></returns>
        public virtual BranchDTO GetCurrentTryStock(string logingBranch, string loginTradeType, bool isArea, string areaNo, string currentOperId)
        {
            var comSrv = new EVMETOR.ESHOP5.Application.Common.CommonAppService();
            int totalCount;
            var brachs = comSrv.QueryBranches(logingBranch, loginTradeType,
                isArea, areaNo,
                String.Empty, "6", String.Empty, string.Empty, null, null,
                out totalCount, currentOperId, "0", "0");

            // Never returns null. When no branch matches, the result is an empty BranchDTO.
            return brachs.Count > 0 ? brachs[0] : new BranchDTO();
        }
      #endregion
        #region 同意操作

        /// <summary>
        /// 同意和分销同意操作
        /// </summary>
        public TAMasterDTO AgreeOrDisagreeSheet(string loginBranchNo, string operId, string operName, TAMasterDTO mstDTO,
            bool isAreaOper, ref string error)
        {
            // Only branch "0000" writes agreement flags. Any other branch gets null with error
            // left untouched, so callers cannot tell this case from a failed validation by the
            // message.
            if (mstDTO == null) throw new System.ArgumentNullException("mstDTO");
            if (string.IsNullOrEmpty(operId)) throw new System.ArgumentNullException("operId");
            if (string.IsNullOrEmpty(loginBranchNo)) throw new System.ArgumentNullException("loginBranchNo");
            if ("0000".Equals(loginBranchNo))
            {
                // The entity is loaded tracked, so the flag changes below are saved by the
                // SaveChanges call inside the transaction.
                t_im_sheet_master master = Repository.t_im_sheet_master.SingleOrDefault(t => t.sheet_no == mstDTO.sheet_no);
                //审核检查
                if (!ValidateBeforeAgree(mstDTO, ref error)) return null;


                // With these values the area-manager precondition never applies. For a non-area
                // operator only other_appr_flag, other_appr_date and other_appr_man are written.
                // For an area operator no field changes.
                bool isTryTransfer = true;
                bool isSaleToTry = false;

                //零售转试销和库存试销都需要审核  
                //区域审核开启时, 需要优先进行区域审核
                if (isTryTransfer || isSaleToTry)
                {
                    if (isSaleToTry && (!isAreaOper && (master.area_appr_flag != "1")))
                    {
                        error = "请先进行区域经理审批，总部才可以审批！";
                        return null;
                    }
                }


                if (isAreaOper)
                {
                    // 区域同意
                    if (isSaleToTry)
                    {
                        master.area_appr_flag = mstDTO.area_appr_flag;
                        master.area_appr_date = DateTime.Now;
                        master.area_appr_man = operId;
                    }
                }
                else
                {
                    //其他审批  库存试销  和 零售试销 都需要审批
                    //只有库存试销存在分配标识
                    if (isTryTransfer || isSaleToTry)
                    {
                        master.other_appr_flag = mstDTO.other_appr_flag;
                        master.other_appr_date = DateTime.Now;
                        master.other_appr_man = operId;
                    }
                    
                }
                // A concurrency conflict and any other save failure both roll back and return null
                // with a message. AfterAgree runs only after a successful commit.
                using (DbContextTransaction trans = Repository.Database.BeginTransaction())
                {
                    try
                    {
                        Repository.SaveChanges();
                        trans.Commit();
                    }
                    catch (OptimisticConcurrencyException)
                    {
                        trans.Rollback();
                        error = "此单据已被其它用户修改，请重新打开！";
                        return null;
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        error = ex.Message;
                        return null;
                    }
                }
                if (!AfterAgree(master, operId, mstDTO, ref error))
                {
                    return null;
                }
                // Copies the stored flags, dates and time_stamp back into the caller's DTO, so the
                // client holds the values as saved.
                DealAgreeReturnMasterDTO(mstDTO, master, operId, operName);
                return mstDTO;
            }
            else
            {
                return null;
            }
        }


        private void DealAgreeReturnMasterDTO(TAMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName)
        {
            mstDTO.other_appr_flag = master.other_appr_flag;
            mstDTO.other_appr_date = master.other_appr_date;
            mstDTO.other_appr_man = master.other_appr_man;
            mstDTO.area_appr_flag = master.area_appr_flag;
            mstDTO.area_appr_date = master.area_appr_date;
            mstDTO.area_appr_man = master.area_appr_man;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// Approval is judged from the caller's DTO flag, not from the stored approve_flag.
        /// </summary>
        private bool ValidateBeforeAgree(TAMasterDTO mstDTO, ref string error)
        {
            var isApproved = mstDTO.isApproved;

            if (!isApproved)
            {
                error = "请先审核单据，才可以进行同意和不同意操作！";
                return false;
            }
            return true;
        }

        private bool AfterAgree(t_im_sheet_master master, string operId, TAMasterDTO mstDTO, ref string error)
        {
            return true;
        }
        #endregion

        /// <summary>
        /// 是否加盟店
        /// </summary>
        /// <param name="branchNo">门店编号</param>
        /// <returns></returns>
        public bool IsJiaMengStore(string branchNo)
        {
            // branchNo must have at least four characters after trimming, or Substring throws.
            // Only the first four are compared.
            branchNo = branchNo.Trim().Substring(0, 4);
            using (var repo = new EvmetorRepository())
            {
                // The branch counts only when a branch_info row with trade_type "8" matches those
                // four characters.
                var branch = repo.t_bd_branch_info.FirstOrDefault(t => t.branch_no == branchNo && t.trade_type == "8");
                return branch != null;
            }
        }
    }
}
