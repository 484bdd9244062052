/*
 * Supports the CH sheet service's import and lookup work. It gathers into one message the items
 * that cannot be used, grouped by reason, and rebuilds the import query conditions through the
 * shared base filter. It recomputes the derived quantities and amounts on imported detail rows,
 * fetches a master or its details by sheet number, and maps an item row to an item DTO. Both
 * import overloads use the same arithmetic, so a change to one must be matched in the other.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class CHAppService : BaseFSBusinessAppService<CHMasterDTO, CHDetailDTO, CHOrderDTO, CHItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Builds msg from the items that match any rejection rule and always returns true. msg is
        /// empty when no item matches, so callers have to check msg rather than the return value.
        /// </summary>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // Lists the component item numbers of combination items whose combine_sta is "4". It
            // is read into memory first so that the Contains in the next filter runs against a
            // plain list.
            var itemList = (from i in this.Repository.t_bd_item_info
                            join c in this.Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                            where i.combine_sta == "4"
                            select c.item_no).ToList();
            // An item is rejected if its status is "0", its item_sup_flag is "C", its sale_flag is
            // "2", or it is one of the components found above.
            items = items.Where(e => e.status == "0" || e.item_sup_flag == "C" || e.sale_flag == "2" || itemList.Contains(e.item_no));
            var oldItems = items.ToList();
            if (oldItems.Count <= 0)
            {
                msg = string.Empty;
            }
            else
            {
                string msgNoPurchase = string.Empty;
                string msgTurned = string.Empty;
                string msgJointSales = string.Empty;
                string msgReprodction = string.Empty;
                msg = string.Empty;
                // Each item goes into exactly one group, tested in the order status,
                // item_sup_flag, sale_flag. Anything left over can only be a combination
                // component. An item with status "0" and flag "C" is listed only in the first
                // group.
                foreach (InnerItemInfo item in oldItems)
                {
                    if (item.status == "0")
                    {
                        // The group header is added only when the first item reaches that group,
                        // so empty groups never appear in msg.
                        if (string.IsNullOrWhiteSpace(msgNoPurchase))
                        {
                            msgNoPurchase = "<br>不允许采购：";
                        }
                        msgNoPurchase += string.Format("{0},", item.item_no);
                        continue;
                    }
                    else if (item.item_sup_flag == "C")
                    {
                        if (string.IsNullOrWhiteSpace(msgJointSales))
                        {
                            msgJointSales = "<br>联营的商品：";
                        }
                        msgJointSales += string.Format("{0},", item.item_no);
                        continue;
                    }
                    else if (item.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(msgReprodction))
                        {
                            msgReprodction = "<br>已淘汰：";
                        }
                        msgReprodction += string.Format("{0},", item.item_no);
                        continue;
                    }
                    else
                    {
                        if (string.IsNullOrWhiteSpace(msgTurned))
                        {
                            msgTurned = "<br>自动转换的成分商品：";
                        }
                        msgTurned += string.Format("{0},", item.item_no);
                        continue;
                    }
                }
                // Groups are appended in a fixed order that differs from the order of the loop
                // branches. Each group loses its trailing comma and gets a closing mark, e.g.
                // items A and B with status "0" give the header, then "A,B", then the mark.
                if (!string.IsNullOrWhiteSpace(msgNoPurchase))
                {
                    msgNoPurchase = msgNoPurchase.Substring(0, msgNoPurchase.Length - 1);
                    msg += msgNoPurchase + "。";
                }
                if (!string.IsNullOrWhiteSpace(msgTurned))
                {
                    msgTurned = msgTurned.Substring(0, msgTurned.Length - 1);
                    msg += msgTurned + "。";
                }
                if (!string.IsNullOrWhiteSpace(msgJointSales))
                {
                    msgJointSales = msgJointSales.Substring(0, msgJointSales.Length - 1);
                    msg += msgJointSales + "。";
                }
                if (!string.IsNullOrWhiteSpace(msgReprodction))
                {
                    msgReprodction = msgReprodction.Substring(0, msgReprodction.Length - 1);
                    msg += msgReprodction + "。";
                }
            }
            return true;
        }
        /// <summary>
        /// 创建导入数据的查询条件，与【业务商品数量】中GetQuery方法一致，从界面构建需要被查询的条件
        /// </summary>
        /// <returns>
        /// 查询条件的集合
        /// </returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Import uses the same conditions as the normal item query, so imported rows are
            // filtered the same way.
            return CreateBaseWhereExpr(dicQueryParams);
        }
        /// <summary>
        /// 调整导入明细的某些字段的值，例如通过单价、数量来计算金额、销售总金额
        /// </summary>
        /// <param name="detDTO">待调整的明细DTO</param>
        protected override void RefreshImportDetailDTO(CHDetailDTO detDTO)
        {
            // Missing spec counts as 1, e.g. real_qty 24 with spec 12 gives large_qty 2, and with
            // no spec gives 24.
            detDTO.large_qty = detDTO.real_qty.GetValueOrDefault() / detDTO.spec.GetValueOrDefault(1);
            detDTO.sub_amt = detDTO.price.GetValueOrDefault() * detDTO.real_qty.GetValueOrDefault();
            detDTO.sale_total = detDTO.sale_price.GetValueOrDefault() * detDTO.real_qty.GetValueOrDefault();
            // Takes the tax out of a tax-inclusive amount, e.g. sub_amt 113 at tax 0.13 gives 113
            // × 0.13 / 1.13 = 13.
            detDTO.tax_amt = detDTO.sub_amt.GetValueOrDefault() * detDTO.tax.GetValueOrDefault(0) / (1 + detDTO.tax.GetValueOrDefault(0));
            var total = detDTO.sale_total.GetValueOrDefault();
            // Margin as a share of the sale total, e.g. sale_total 150 and sub_amt 113 give 37 /
            // 150 ≈ 0.247. A zero total divides by 1 instead, so the result becomes the negative
            // sub_amt.
            detDTO.avg_rate = (total - detDTO.sub_amt.GetValueOrDefault()) / (total == 0 ? 1 : total);
        }
        /// <summary>
        /// 调整导入明细的字段的值（继承会重写）
        /// </summary>
        protected override void RefreshImportDetailDTO(CHDetailDTO detDTO, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // Only five destination columns are read from the import row and every other mapping
            // is ignored. If two mappings share a destination, the later one wins.
            foreach (var colmap in columnMaps)
            {
                switch (colmap.dest)
                {
                    case "real_qty":
                        detDTO.real_qty = importData[colmap.source].TryDec();
                        break;
                    case "price":
                        detDTO.price = importData[colmap.source].TryDec();
                        break;
                    case "item_barcode":
                        detDTO.item_barcode = importData[colmap.source].TryStr();
                        break;
                    case "produce_date":
                        detDTO.produce_date = importData[colmap.source].TryDateTime();
                        break;
                    case "valid_date":
                        detDTO.valid_date = importData[colmap.source].TryDateTime();
                        break;
                    default:
                        break;
                }
            }
            // Recomputed after mapping so the amounts use the imported quantity and price. These
            // lines repeat the one-argument overload and must stay in step with it.
            detDTO.large_qty = detDTO.real_qty.GetValueOrDefault() / detDTO.spec.GetValueOrDefault(1);
            detDTO.sub_amt = detDTO.price.GetValueOrDefault() * detDTO.real_qty.GetValueOrDefault();
            detDTO.sale_total = detDTO.sale_price.GetValueOrDefault() * detDTO.real_qty.GetValueOrDefault();
            detDTO.tax_amt = detDTO.sub_amt.GetValueOrDefault() * detDTO.tax.GetValueOrDefault(0) / (1 + detDTO.tax.GetValueOrDefault(0));
            var total = detDTO.sale_total.GetValueOrDefault();
            detDTO.avg_rate = (total - detDTO.sub_amt.GetValueOrDefault()) / (total == 0 ? 1 : total);
        }
        /// <summary>
        /// 根据单据编号GetMasterDTOBySheetNo
        /// </summary>
        public override List<CHMasterDTO> GetMasterDTOBySheetNo(string sheetNo)
        {
            // A null or empty sheet number throws instead of returning an empty list.
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }

            // The list holds zero or one master, depending on whether GetMaster found the sheet.
            List<CHMasterDTO> result = new List<CHMasterDTO>();
            CHMasterDTO oneDTO = this.GetMaster(sheetNo);
            if (oneDTO != null)
            {
                result.Add(oneDTO);
            }
            return result;
        }
        /// <summary>
        /// 根据单据编号GetAllDetailDTOBySheetNo
        /// </summary>
        public override List<CHDetailDTO> GetDetailDTOBySheetNo(string sheetNo)
        {
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }
            // The detail query is still unexecuted here and is handed to GetDetailDTO for
            // conversion.
            var q = this.Repository.t_im_sheet_detail.Where(t => t.sheet_no.Equals(sheetNo));
            var result = this.GetDetailDTO(q);
            return result;
        }
        /// <summary>
        /// 根据单号，获取明细
        /// </summary>
        /// <param name="sheetNo">单据编号GetAllDetailDTOBySheetNo</param>
        /// <returns>明细列表</returns>
        public override List<t_im_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }
            // Same filter as GetDetailDTOBySheetNo, but the raw entity rows are returned without
            // conversion to DTOs.
            var q = this.Repository.t_im_sheet_detail.Where(t => t.sheet_no.Equals(sheetNo));

            List<t_im_sheet_detail> result = q.ToList();
            return result;
        }

        /// <summary>
        /// Most fields are copied under the same names. The exceptions are that spec and tax come
        /// from the purchase spec and purchase tax, and cost_price comes from avg_cost.
        /// </summary>
        protected override CHItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {

            CHItemDTO dto = new CHItemDTO()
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
                sale_price = item.sale_price,
                product_area = item.product_area,
                valid_days = item.valid_days,
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name
            };
            return dto;
        }
    }
}
