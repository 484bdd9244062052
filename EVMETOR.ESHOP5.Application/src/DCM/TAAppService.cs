/*
 * Turns "TA" sheet DTOs into t_im_sheet_master and t_im_sheet_detail entities for the new, update,
 * approve and stop steps. Each Create… method fills only the header fields that step needs, and
 * the paired Deal…ReturnMasterDTO method copies values such as time_stamp from the master it
 * receives back onto the DTO. The class also fills scheme and sale prices and branch stock
 * quantities into items and reference info, reading branch numbers from a query-parameter
 * dictionary. It filters items by their stock-management, bundle and sale flags. Three setting and
 * numbering services are created with each instance.
 */
using Microsoft.CSharp.RuntimeBinder;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class TAAppService : BaseBusinessAppService<TAMasterDTO, TADetailDTO, TAOrderDTO, TAItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// _doSetSrv is read only by DcmInOut, _taSetSrv only by TransApprHQ, and _sheetNoSrv only
        /// by CreateNewMaster when it numbers a new sheet.
        /// </summary>
        private IDOSetting _doSetSrv = new DOSetting();
        private ITASetting _taSetSrv = new TASetting();
        private ISheetNoService _sheetNoSrv = new SheetNoService();

        /// <summary>
        /// The cast throws InvalidCastException if base.SheetValidator holds a non-null object that
        /// does not implement ITAValidator.
        /// </summary>
        protected virtual ITAValidator Validator
        {
            get { return (ITAValidator)base.SheetValidator; }
        }

        /// <summary>
        /// Returns null for a null dto. Otherwise the sheet number always comes from the numbering
        /// service with prefix "TA" and the caller's branchNo, so any sheet_no on the DTO is
        /// ignored here.
        /// </summary>
        protected override t_im_sheet_master CreateNewMaster(TAMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            t_im_sheet_master entity = new t_im_sheet_master();

            entity.branch_no = dto.branch_no;
            entity.order_man = dto.order_man;
            entity.memo = dto.memo;
            entity.supcust_no = dto.sup_no;
            entity.d_branch_no = dto.d_branch_no;
            // oper_date comes from the server's local clock, not from the DTO.
            entity.oper_date = DateTime.Now;
            entity.oper_id = operId;
            entity.time_stamp = dto.time_stamp;
            entity.voucher_no = dto.voucher_no;

            //产生正单号
            entity.sheet_no = _sheetNoSrv.GetSheetNo("TA", branchNo);
            // branch_flag stores the login branchNo used for numbering, which can differ from
            // dto.branch_no stored in branch_no.
            entity.branch_flag = branchNo;
            // Every new sheet starts unapproved, with the other and area approval flags at "0" and
            // order status Not. The approve and stop builders later overwrite approve_flag and
            // order_status.
            entity.approve_flag = ApproveFlag.NotApproved;
            entity.other_appr_flag = "0";
            entity.area_appr_flag = "0";
            entity.order_status = OrderStatus.Not;
            // db_no and trans_no are fixed literals for every new TA sheet.
            entity.db_no = "-";
            entity.trans_no = "TA";
            return entity;
        }

        /// <summary>
        /// Builds a fresh entity with only the editable header fields, sheet_no and time_stamp.
        /// Unlike the new, approve and stop builders, it does not test dto for null, so a null dto
        /// throws NullReferenceException.
        /// </summary>
        protected override t_im_sheet_master CreateUpdateMaster(TAMasterDTO dto, string operId, string branchNo)
        {
            t_im_sheet_master entity = new t_im_sheet_master();

            entity.sheet_no = dto.sheet_no;
            entity.branch_no = dto.branch_no;
            entity.d_branch_no = dto.d_branch_no;
            entity.voucher_no = dto.voucher_no;
            entity.memo = dto.memo;
            entity.supcust_no = dto.sup_no;
            entity.order_man = dto.order_man;
            // time_stamp is copied from the DTO on the update, approve and stop paths, so the
            // value the client last read goes along with the change.
            entity.time_stamp = dto.time_stamp;

            // Saving an edit puts the sheet back to not approved and order status Not.
            entity.approve_flag = ApproveFlag.NotApproved;
            entity.order_status = OrderStatus.Not;

            return entity;
        }

        /// <summary>
        /// Sends the server-assigned sheet number, stored time_stamp, amount and print count back,
        /// so the caller sees values it did not send.
        /// </summary>
        protected override void DealNewReturnMasterDTO(TAMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// Only the modifier name and new time_stamp are refreshed; every other DTO field stays as
        /// the client sent it.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(TAMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// The sheetNo argument, not anything on the DTO, links the row to its master. valid_price
        /// takes dto.price, while sale_price is copied as its own field.
        /// </summary>
        protected override t_im_sheet_detail CreateDetail(string sheetNo, TADetailDTO dto)
        {
            t_im_sheet_detail entity = new t_im_sheet_detail();
            entity.flow_id = dto.flow_id;
            entity.row_id = dto.row_id;
            entity.item_no = dto.item_no;
            entity.large_qty = dto.large_qty;
            entity.sale_price = dto.sale_price;
            entity.memo = dto.memo;
            entity.order_qty = 0;//EF的update乐观锁校验的时候，数据库为null，entity的值传入为null，EF会理解为没有改变，因此这里不校验，但是会导致订货数量为null
            entity.real_qty = dto.real_qty;
            entity.sheet_no = sheetNo;
            entity.produce_date = dto.produce_date;
            entity.sub_amt = dto.sub_amt;
            entity.tax = dto.tax;
            entity.valid_date = dto.valid_date;
            entity.valid_price = dto.price;
            return entity;
        }

        /// <summary>
        /// Returns null for a null dto. Approval records operId as confirm_man and the current
        /// server time as work_date. Memo and voucher-independent fields such as remarks are not
        /// carried.
        /// </summary>
        protected override t_im_sheet_master CreateApproveMaster(TAMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            t_im_sheet_master entity = new t_im_sheet_master();

            entity.sheet_no = dto.sheet_no;
            entity.branch_no = dto.branch_no;
            entity.d_branch_no = dto.d_branch_no;
            entity.voucher_no = dto.voucher_no;
            entity.supcust_no = dto.sup_no;
            entity.order_man = dto.order_man;
            entity.time_stamp = dto.time_stamp;
            entity.confirm_man = operId;
            entity.work_date = DateTime.Now;
            entity.approve_flag = ApproveFlag.Approved;
            return entity;
        }

        /// <summary>
        /// confirm_man is set from operId rather than read from the master, and isApproved is
        /// forced true.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(TAMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        private t_im_sheet_master CreateQuickDI(t_im_sheet_master master)
        {
            t_im_sheet_master entity = new t_im_sheet_master()
            {
                voucher_no = master.sheet_no
            };
            return entity;
        }

        /// <summary>
        /// Returns null for a null dto. A stop sets order_status to the literal "5" and leaves
        /// approve_flag unset on this entity.
        /// </summary>
        protected override t_im_sheet_master CreateStopMaster(TAMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            t_im_sheet_master entity = new t_im_sheet_master();

            entity.sheet_no = dto.sheet_no;
            entity.branch_no = dto.branch_no;
            entity.d_branch_no = dto.d_branch_no;
            entity.supcust_no = dto.sup_no;
            entity.order_man = dto.order_man;
            entity.time_stamp = dto.time_stamp;

            entity.order_status = "5";
            return entity;
        }

        /// <summary>
        /// Marks the DTO as stopped and records the operator as modifier, with the time_stamp from
        /// the stored master.
        /// </summary>
        protected override void DealStopReturnMasterDTO(TAMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.isStop = true;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// Reads "branchNo" and "dBranchNo" from queryParams, with a missing key becoming an empty
        /// string. It then fetches the scheme price and the type "2" item price for the one item
        /// and takes the first entry of each list. An empty list leaves obj.price or obj.sale_price
        /// unchanged.
        /// </summary>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // Convert.ToString returns an empty string for a null value, so both a missing key and
            // a null entry give "".
            string loginStockNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            string dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            List<PriceDTO> priceLst = GetSchemePrice(new List<string> { obj.item_no }, loginStockNo, dBranchNo, loginBranchNo);
            List<PriceDTO> salePriceLst = base.getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "2");

            if (priceLst.Any())
            {
                obj.price = priceLst.First().price;
            }
            if (salePriceLst.Any())
            {
                obj.sale_price = salePriceLst.First().price;
            }
        }

        /// <summary>
        /// The stock at the "branchNo" branch goes to stock_qty and the stock at "fromBranchNo"
        /// goes to other_stock. For example, {"branchNo":"01"} queries branch "01" and then branch
        /// "".
        /// </summary>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            string loginStockNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            string fromStockNo = queryParams.ContainsKey("fromBranchNo") ? Convert.ToString(queryParams["fromBranchNo"]) : "";
            obj.stock_qty = getBranchStockQty(obj.item_no, loginStockNo);
            obj.other_stock = getBranchStockQty(obj.item_no, fromStockNo);
        }

        /// <summary>
        /// Unlike the other readers, this one indexes "loginBranchNo" directly. A missing key
        /// throws KeyNotFoundException, and a non-string value throws InvalidCastException.
        /// Arguments go to the base lookup in the order itemNos, toBranchNo, fromBranchNo, login
        /// branch.
        /// </summary>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            string curBranchNo = (string)queryParams["loginBranchNo"];
            List<PriceDTO> priceLst = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, curBranchNo);

            return priceLst;
        }

        /// <summary>
        /// Purpose:退货和退货单的myget保持一致，传的参数保持一致
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Queries scheme prices with dBranchNo, then branchNo, then curBranchNo, and the type "2"
        /// price at stockNo. The results land in scheme_price and sale_price, which Convert2ItemDTO
        /// later maps to price and sale_price.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            string dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            string loginBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            List<PriceDTO> priceLst = GetSchemePrice(new List<string> { item.item_no }, dBranchNo, loginBranchNo, curBranchNo);
            List<PriceDTO> salePriceLst = base.getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");
            if (priceLst.Any())
            {
                item.scheme_price = priceLst.First().price;
            }
            if (salePriceLst.Any())
            {
                item.sale_price = salePriceLst.First().price;
            }
        }

        /// <summary>
        /// Scanning, selecting, item entry and import all use the same CreateBaseWhereExpr filter,
        /// so a change there affects all four lookups.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        public override void CompletePriceInfo(List<TADetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Makes one batched query per price list for the whole item list instead of one per
            // item.
            List<string> itemNos = items.Select(p => p.item_no).ToList();

            string dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            string loginBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            // Matching is by item_no with FirstOrDefault. If the price list repeats an item, the
            // first row wins, and repeated items in the input all get that same price. For
            // example, with items A and B and scheme prices only for A, A.price is updated and
            // B.price is kept.
            List<PriceDTO> priceLst = GetSchemePrice(itemNos, dBranchNo, loginBranchNo, curBranchNo);
            List<PriceDTO> salePriceLst = base.getItemPriceBase(itemNos, stockNo, "2");
            items.ForEach(p =>
            {
                // An item with no matching row in a price list keeps its old price, as in the
                // single-item paths.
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

        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Area approval is never required for TA sheets.
        /// </summary>
        public bool TransApprArea { get { return false; } }


        /// <summary>
        /// 是否需要总部审核
        /// </summary>
        public bool TransApprHQ
        {
            // Asks the setting service on every read; the result is not cached.
            get
            {
                return _taSetSrv.SaleToTryApprHQ();
            }
        }

        /// <summary>
        /// 是否需要进销系统
        /// </summary>
        public bool DcmInOut
        {
            get
            {
                return _doSetSrv.DcmInOut();
            }
        }

        /// <summary>
        /// Returns the number of usable items, or 0 with msg set. A null list counts as empty, and
        /// validItems is an empty list, never null, on every early return.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            List<InnerItemInfo> query = items ?? new List<InnerItemInfo>();
            //无任何数据时条码不存在提示
            if (query.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            else if (query.Count == 1)
            {
                InnerItemInfo fq = query.First();
                //不管理库存，不是捆绑商品
                if (fq.item_stock != "1" && fq.combine_sta != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生业务！", itemNo);
                    return 0;
                }
                //商品已淘汰
                if (fq.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
            }

            //过滤商品
            validItems = query.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }

        /// <summary>
        /// Checks run in order and the first failure sets msg and returns false. This is stricter
        /// than ValidateItems: it also requires status "1" and rejects sale_flag "3". For example,
        /// status "1", item_stock "1", sale_flag "3" fails with the stopped-purchase message.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }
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

        /// <summary>
        /// spec and tax come from the purchase fields, and price comes from scheme_price, so
        /// CompletePriceInfo must run first or the DTO carries whatever scheme_price already held.
        /// </summary>
        protected override TAItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            TAItemDTO dto = new TAItemDTO()
            {
                item_no = item.item_no,//商品编码
                item_name = item.item_name,//商品名称
                item_rem = item.item_rem,//拼音简称
                item_supcust = item.item_supcust,//供货商
                item_subno = item.item_subno,//商品小类
                item_size = item.item_size,//商品规格
                item_price = item.item_price,//商品零售价
                spec = item.purchase_spec,
                tax = item.purchase_tax,//税码
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                price = item.scheme_price,//采购进价
                cost_price = item.avg_cost,//成本价
                sale_price = item.sale_price,//零售价
                product_area = item.product_area,//货位
                stock_qty = item.stock_qty//库存量
            };
            return dto;
        }

        /// <summary>
        /// 进行其他审核相关的处理
        /// </summary>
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
        /// 同意之后进行相关处理
        /// </summary>
        private bool AfterAgree(t_im_sheet_master master, string operId, TAMasterDTO mstDTO, ref string error)
        {
            return true;
        }
    }
}
