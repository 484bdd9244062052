/*
 * Supplies the purchase-order service's overrides and helpers for data-right checks, purchase
 * settings, item filtering, DTO conversion, paged detail lookup and barcode table recalculation.
 * CheckDataGrant turns the operator's data rights into a grant type plus a comma-separated list of
 * single-quoted values. The setting properties read through to _poSetSrv on every access.
 * GetValidItems filters items, and the two converters map each DistinctInnerItemInfo onto an item
 * node or a blank order line. GetDetails loads a page of inner details and converts them with
 * GetDetailDTO, and RefreshBarcodeDetailTable rewrites quantity and subtotal in each barcode row.
 */
namespace EVMETOR.ESHOP5.Application.Pur
{
    #region 命名空间引用

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Common;
    using EVMETOR.ESHOP5.Domain.Pur.Contract;
    using EVMETOR.ESHOP5.Entity;
    using Domain.Admin.Contract;
    using System.Data;
    #endregion 命名空间引用

    /// <summary>
    /// 采购订货单服务类
    /// </summary>
    public partial class POAppService : PurchaseBusinessAppService<
        POMasterDTO,
        PODetailDTO,
        POOrderDTO,
        POItemDTO,
        BaseBarcodeQtyDTO,
        t_pm_sheet_master,
        t_pm_sheet_detail>
    {
        /// <summary>
        /// Returns false only when the operator has no data rights at all. type and grantData start
        /// as ALL and empty, so they stay that way when an ALL right exists or no brand or class
        /// right has values.
        /// </summary>
        protected override bool CheckDataGrant(string operId, out DataRightType type, out string grantData)
        {
            type = DataRightType.ALL;
            grantData = string.Empty;
            List<DataRight> dataRights = _grantSrv.GetDataRights(operId);
            if (!dataRights.Any())
            {
                return false;
            }
            // Any ALL right wins over every brand or class restriction, whatever order the rights
            // come in.
            if (dataRights.Any(e => e.dataRightType == DataRightType.ALL))
            {
                return true;
            }
            // Every BRNAD or CLS entry with a non-empty typeList overwrites type and grantData, so
            // the last such entry in the list decides the result, and the lists are not merged.
            foreach (var item in dataRights)
            {
                if (item.dataRightType == DataRightType.BRNAD && item.typeList.Count > 0)
                {
                    type = DataRightType.BRNAD;
                    // Each value is wrapped in single quotes with embedded quotes doubled, and
                    // null becomes an empty quoted string. For example, ["A", "O'B"] gives
                    // 'A','O''B'.
                    var typeList = item.typeList.Select((e) => { return string.Format("'{0}'", (e ?? string.Empty).Replace("'", "''")); }).ToList();
                    grantData = string.Join(",", typeList);
                }

                if (item.dataRightType == DataRightType.CLS && item.typeList.Count > 0)
                {
                    type = DataRightType.CLS;
                    var typeList = item.typeList.Select((e) => { return string.Format("'{0}'", (e ?? string.Empty).Replace("'", "''")); }).ToList();
                    grantData = string.Join(",", typeList);
                }
            }

            return true;
        }

        #region 采购设置

        /// <summary>
        /// 使用主供应商
        /// </summary>
        public bool UseMainSupply
        {
            // Not cached: each read calls the settings service again, so a changed setting shows
            // up on the next access.
            get { return _poSetSrv.UseMainSupply(); }
        }

        /// <summary>
        /// 进价大于商品主信息进价时，采购提示
        /// </summary>
        public bool PromptInPriceLargerCost
        {
            get { return _poSetSrv.PromptInPriceLargerCost(); }
        }

        /// <summary>
        /// 进价大于采购单价时，采购提示
        /// </summary>
        public bool PromptInPriceLargerInfoIn
        {
            get { return _poSetSrv.PromptInPriceLargerInfoIn(); }
        }

        /// <summary>
        /// 自动计算售价
        /// </summary>
        public bool AutoCalcPrice
        {
            get { return _poSetSrv.AutoCalcPrice(); }
        }

        /// <summary>
        /// 采购订货单录入忽略条形码按批录入
        /// </summary>
        public bool IgnoreItemBatch
        {
            get { return _poSetSrv.IgnoreItemBatch(); }
        }
        #endregion 采购设置

        #region 重载父类方法

        /// <summary>
        /// 获取有效的商品
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Keeps an item only if sale_flag is neither "2" nor "3", item_stock is exactly "1",
            // and combine_sta is neither "1" nor "P". A null sale_flag passes, but a null
            // item_stock drops the item.
            var validItems = items.Where(e => e.sale_flag != "2" && e.sale_flag != "3" && e.item_stock == "1" && e.combine_sta != "1" && e.combine_sta != "P").ToList();
            return validItems;
        }

        /// <summary>
        /// 转成Item节点信息
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected List<POItemDTO> Convert2ItemDTO2New(List<DistinctInnerItemInfo> items)
        {
            // Builds one new POItemDTO per input, in input order, and an empty input gives an
            // empty list.
            var doc = items.Select((item) =>
            {
                POItemDTO newItem = new POItemDTO();
                newItem.item_no = item.item_no;
                newItem.item_name = item.item_name;
                newItem.item_brand = item.item_brand;
                newItem.item_brandname = item.item_brandname;
                newItem.item_clsname = item.item_clsname;
                newItem.item_clsno = item.item_clsno;
                newItem.item_rem = item.item_rem;
                newItem.item_supcust = item.item_supcust;
                newItem.item_subno = item.item_subno;
                newItem.item_size = item.item_size;
                newItem.item_price = item.item_price;
                // spec and purchase_spec both take the same purchase_spec value, tax comes from
                // purchase_tax, and cost_price comes from avg_cost.
                newItem.spec = item.purchase_spec;
                newItem.tax = item.purchase_tax;
                newItem.unit_no = item.unit_no;
                newItem.pro_code1 = item.pro_code1;
                newItem.pro_code2 = item.pro_code2;
                newItem.pro_code3 = item.pro_code3;
                newItem.pro_code4 = item.pro_code4;
                newItem.pro_code5 = item.pro_code5;
                newItem.pro_code6 = item.pro_code6;
                newItem.stock_type = item.stock_type;
                newItem.price = item.price;
                newItem.cost_price = item.avg_cost;
                newItem.sale_price = item.sale_price;
                newItem.stock_qty = item.stock_qty;
                newItem.place_no = item.place_no;
                newItem.place_name = item.place_name;
                newItem.purchase_spec = item.purchase_spec;
                newItem.item_barcode = item.item_barcode;
                newItem.color_id = item.color_id;
                newItem.color_name = item.color_name;
                newItem.size_id = item.size_id;
                newItem.item_picture = item.item_picture;
                newItem.size_name = item.size_name;
                newItem.fabric_no = item.fabric_no;
                newItem.lining_no = item.lining_no;
                newItem.fabric_name = item.fabric_name;
                newItem.lining_name = item.lining_name;
                newItem.package_ratio = item.package_ratio;
                return newItem;
            }).ToList();
            return doc;
        }

        /// <summary>
        /// 转成明细节点实体
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override PODetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // Produces a blank line for a new order. Product, price and place fields are copied,
            // while large_qty, real_qty, send_qty, sub_amt, sale_total and tax_amt start at 0 and
            // memo starts empty. Unlike Convert2ItemDTO2New, this method also carries combine_sta.
            PODetailDTO detailDTO = new PODetailDTO()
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
                large_qty = 0,
                real_qty = 0,
                send_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
                place_no = item.place_no,
                place_name = item.place_name,
                combine_sta = item.combine_sta,
                package_ratio = item.package_ratio,
                purchase_spec = item.purchase_spec,
                item_brandname = item.item_brandname,
                item_clsname = item.item_clsname,
                lining_name = item.lining_name,
                fabric_name = item.fabric_name,
                item_picture = item.item_picture
            };

            return detailDTO;
        }

        /// <summary>
        /// Throws on an empty sheetNo or an invalid page argument before any lookup. A null
        /// pageIndex or pageSize is passed on unchecked, pageIndex 0 is allowed, and pageSize must
        /// be at least 1. total is whatever GetInnerDetails reports.
        /// </summary>
        public List<PODetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }

            if (pageIndex.HasValue && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }

            if (pageSize.HasValue && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }

            List<PODetailDTO> detailDTOs = new List<PODetailDTO>();
            var details = GetInnerDetails(sheetNo, pageIndex, pageSize, out total);
            var dtoList = GetDetailDTO(details, branchNo);
            // Copying into a fresh list means callers get an empty list, never null, even when
            // GetDetailDTO returns null.
            if (dtoList != null && dtoList.Any())
            {
                detailDTOs.AddRange(dtoList);
            }

            return detailDTOs;
        }

        /// <summary>
        /// Works like the other overload, but also forwards sort and asc to GetInnerDetails.
        /// </summary>
        public List<PODetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }

            if (pageIndex.HasValue && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }

            if (pageSize.HasValue && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }

            List<PODetailDTO> detailDTOs = new List<PODetailDTO>();
            var details = GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);
            var dtoList = GetDetailDTO(details, branchNo);
            if (dtoList != null && dtoList.Any())
            {
                detailDTOs.AddRange(dtoList);
            }

            // After conversion, the list is ordered again in memory. OrderByDetailDTOList is
            // curried: it takes the list, then the sort key, then the direction.
            detailDTOs = OrderByDetailDTOList(detailDTOs)(sort)(asc);

            return detailDTOs;
        }

        /// <summary>
        /// 刷新barcodeDetailTable
        /// </summary>
        /// <param name="bdTable"></param>
        protected override void RefreshBarcodeDetailTable(DataTable bdTable)
        {
            // Rewrites each row in place and adds or removes no rows.
            for (int i = 0; i < bdTable.Rows.Count; i++)
            {
                DataRow item = bdTable.Rows[i];
                // Each TryDec call passes its own fallback: 1 for real_qty, 0 for the others.
                decimal real_qty = SIConverter.TryDec(item["real_qty"], 1.0m);
                decimal qty = SIConverter.TryDec(item["qty"], 0.0m);
                decimal subAmt = SIConverter.TryDec(item["sub_amt"], 0.0m);
                decimal tax = SIConverter.TryDec(item["tax"], 0.0m);
                decimal validPrice = SIConverter.TryDec(item["valid_price"], 0.0m);
                // real_qty is overwritten with qty, and sub_amt becomes qty times valid_price. For
                // example, qty 3 and valid_price 2.5 give real_qty 3 and sub_amt 7.5, whatever
                // these columns held before.
                item["real_qty"] = qty;
                item["sub_amt"] = qty * validPrice;
            }
        }

        #endregion 重载父类方法
    }
}
