using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Persistence;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    ///     要货单应用服务类
    /// </summary>
    public partial class DIAppService : BaseFSBusinessAppService<DIMasterDTO, DIDetailDTO, DIOrderDTO, DIItemDTO,
        BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Spec and tax come from the purchase values, and cost comes from the average cost.
        /// Quantity and all amounts start at zero until a refresh fills them.
        /// </summary>
        protected override DIDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item, string itemBarcode)
        {
            return new DIDetailDTO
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
                item_clsname = item.item_clsname,
                real_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt=0,
                sale_total=0,
                tax_amt=0,
                memo = "",
                item_brandname = item.item_brandname,
                item_barcode = itemBarcode,
                color_id = item.color_id,
                color_name = item.color_name,
                size_id = item.size_id,
                size_name = item.size_name,
                fabric_no = item.fabric_no,
                lining_no = item.lining_no,
                item_picture = item.item_picture,
                lining_name=item.lining_name,
                fabric_name=item.fabric_name,
                
            };
        }

        protected override void RefreshScanDetailDTO(DIDetailDTO d)
        {
            // A null spec counts as 1, so 24 units with spec 12 give 2 large units.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0)*d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            // The amounts are tax-inclusive, so this takes the tax share out of the gross: sub_amt
            // 113 at tax 0.13 gives 113 × 0.13 / 1.13 = 13.
            d.tax_amt = d.sub_amt.GetValueOrDefault(0)*d.tax.GetValueOrDefault(0)/(1+d.tax.GetValueOrDefault(0));
            var sa = d.sale_total.GetValueOrDefault(0);
            // This is the margin as a share of the sale total. Sale 100 against cost 80 gives 0.2.
            // When sale_total is zero the divisor becomes 1, so the rate equals -sub_amt instead
            // of failing on a division.
            d.avg_rate = (sa - d.sub_amt.GetValueOrDefault(0))/(sa == 0 ? 1 : sa);
        }

        /// <summary>
        /// This uses the same formulas as a scanned line but leaves large_qty unchanged.
        /// </summary>
        protected override void RefreshItemDTO(DIItemDTO d)
        {
            d.sub_amt = d.price.GetValueOrDefault(0)*d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault(0)*d.real_qty.GetValueOrDefault();
            d.tax_amt = d.sub_amt.GetValueOrDefault(0)*d.tax.GetValueOrDefault(0)/(1+d.tax.GetValueOrDefault(0));
            var sa = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (sa - d.sub_amt.GetValueOrDefault(0))/(sa == 0 ? 1 : sa);
        }

        /// <summary>
        /// This uses the same recalculation as a scanned line, for rows whose values are already
        /// set.
        /// </summary>
        protected override void RefreshImportDetailDTO(DIDetailDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            var sa = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (sa - d.sub_amt.GetValueOrDefault(0)) / (sa == 0 ? 1 : sa);
        }

        /// <summary>
        /// Only the mapped destinations listed below are taken from the row, and other columns are
        /// ignored. The derived fields are then recomputed, so they always match the imported
        /// quantity and price.
        /// </summary>
        protected override void RefreshImportDetailDTO(DIDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (ImportColumnMap map in columnMaps)
            {
                switch (map.dest)
                {
                    case "real_qty":
                        d.real_qty = importData[map.source].TryDec();
                        // A negative imported quantity is stored as 0. A null quantity stays null.
                        if (d.real_qty < 0) d.real_qty = 0;
                        break;
                    case "price":
                        d.price = importData[map.source].TryDec();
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
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            var sa = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (sa - d.sub_amt.GetValueOrDefault(0)) / (sa == 0 ? 1 : sa);
        }

        public override IQueryable<t_im_barcode_stock> LoadBarcodeStock(string branchNo, Dictionary<string, object> dicQueryParams,
            int? pageIndex, int? pageSize, out int total)
        {
            // A four-character branch number gets "01" appended. An empty branch number is left as
            // it is.
            branchNo = branchNo != "" && branchNo.Length == 4 ? branchNo + "01" : branchNo;
            // A non-empty dBranchNo replaces the branch entirely, including the padded one. Its
            // value is read as a JSON token.
            string dNo = dicQueryParams.ContainsKey("dBranchNo") ? ((dynamic)dicQueryParams["dBranchNo"]).ToObject<string>() : "";
            if (!string.IsNullOrEmpty(dNo))
            {
                branchNo = dNo;
            }
            // The branch filter is applied first, and each expression from the query parameters
            // narrows it further.
            var query = Repository.t_im_barcode_stock
                .Where(p => p.branch_no == branchNo);
            var queryWheres = CreateLoadBarcodeStockWhereExpr(dicQueryParams);
            if (queryWheres != null && queryWheres.Count > 0)
            {
                foreach (var whereExp in queryWheres)
                {
                    query = query.Where(whereExp);
                }
            }
            // The total is counted before paging, so it covers all matching rows.
            total = query.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // Here pageIndex is 1-based: page 2 of size 20 skips 20 rows.
                return query.OrderBy(i=>i.item_barcode)
                    .Skip(pageSize.Value * (pageIndex.Value - 1))
                    .Take(pageSize.Value);
            }
            query = query.OrderByDescending(e => e.produce_date).OrderByDescending(e => e.valid_date);
            return query;
        }

        public List<DIDetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo)) throw new ArgumentNullException("sheetNo");
            // A pageIndex of 0 is accepted here, unlike the negative case.
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            var details = new List<DIDetailDTO>();
            var data = GetInnerDetails(sheetNo, pageIndex, pageSize, out total);
            var detailInfos =  GetDetailDTO(data, branchNo);
            // A null or empty result gives an empty list, never null.
            if (detailInfos != null && detailInfos.Any())
            {
                details.AddRange(detailInfos);
            }
            return details;
        }

        public List<DIDetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, string sort, bool asc,
            out int total)
        {
            if (string.IsNullOrEmpty(sheetNo)) throw new ArgumentNullException("sheetNo");
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            var details = new List<DIDetailDTO>();
            var data = GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc,
                out total);
            var detailInfos = GetDetailDTO(data, branchNo);
            if (detailInfos != null && detailInfos.Any())
            {
                details.AddRange(detailInfos);
            }
            // The converted lines are sorted again in memory, by the same key and direction passed
            // to the query.
            details = OrderByDetailDTOList(details)(sort)(asc);
            return details;
        }

        protected override string GetDetailsSqlString(Dictionary<string, object> dicParams, string sheetNo,
            string branchNo, string orderBy)
        {
            StringBuilder sbSql = new StringBuilder();
            // Each sheet line joins its barcode quantities, so one detail row becomes one row per
            // barcode. A line with no barcode rows gets real_qty 0. The amount columns repeat the
            // RefreshScanDetailDTO formulas, rounded to 4 places.
            sbSql.Append(@"
                SELECT detail.flow_id,
		                detail.row_id,
		                RTRIM(detail.item_no) AS item_no,
		                detail.item_no,
		                bd.item_name,
		                bd.item_size,
		                bd.item_subno,
		                bd.item_rem,
		                bd.item_supcust,
		                ISNULL(s1.code_name,'') AS pro_code1,ISNULL(s2.code_name,'') AS pro_code2,ISNULL(s3.code_name,'') AS pro_code3,ISNULL(s4.code_name,'') AS pro_code4,ISNULL(s5.code_name,'') AS pro_code5,ISNULL(s6.code_name,'') AS pro_code6,
		                0.00 AS avg_cost,
		                bd.package_ratio,
		                bd.price AS item_price,
		                bd.purchase_spec AS spec,
		                bd.unit_no,
		                isnull(barcodeQty.qty,0.00) AS real_qty,
		                sup.sup_name,
		                bd.item_clsno,
		                cls.item_clsname,
		                detail.sheet_no,
		                detail.memo,
		                detail.sale_price,
		                master.branch_no,
		                master.d_branch_no,
		                bd.stock_type,
		                (ISNULL(detail.valid_price,0.00) * ISNULL(barcodeQty.qty,0.00)) AS sub_amt,	
		                detail.tax,
		                detail.valid_price AS price,
		                bd.valid_days,
		                isnull((SELECT SUM(stock_qty) FROM t_im_barcode_stock stock WHERE stock.branch_no LIKE RTRIM(master.branch_no) + '%' AND stock.item_barcode = barcode.item_barcode),0.00) AS my_stock,
		                isnull((SELECT SUM(stock_qty) FROM t_im_barcode_stock stock WHERE stock.branch_no LIKE RTRIM(master.d_branch_no) + '%' AND stock.item_barcode = barcode.item_barcode),0.00) AS other_stock,
		                bd.product_area,
		                isnull(target.place_no,'') as place_no,
		                isnull(place.place_name,'') as place_name,
		                barcode.item_barcode,
		                bd.item_brand,
		                brand.item_brandname,
		                bd.item_clsno,
		                cls.item_clsname,
		                bd.main_supcust,
		                color.color_id,
		                color.color_name,
		                size.size_id,
		                size.size_name,
		                bd.lining_no,
		                isnull(lining.lining_name,'') lining_name,
		                bd.fabric_no,
		                isnull(fabric.fabric_name,'') fabric_name,
		                bd.item_picture,
		                round(detail.sale_price * isnull(barcodeQty.qty,0.00),4) AS sale_total,
		                round((ISNULL(detail.valid_price,0.00) * ISNULL(barcodeQty.qty,0.00)) * detail.tax / (1+ detail.tax),4) AS tax_amt,
		                round((detail.sale_price * isnull(barcodeQty.qty,0.00) - ISNULL(detail.valid_price,0.00) * ISNULL(barcodeQty.qty,0.00)) / (CASE WHEN ISNULL(detail.sale_price * isnull(barcodeQty.qty,0.00),0.00) = 0.00 THEN 1 ELSE ISNULL(detail.sale_price * isnull(barcodeQty.qty,0.00),0.00) end ),4) AS avg_rate,
                        isnull(size.sort_no,0) as sort_no
                FROM t_im_sheet_detail detail
                INNER JOIN dbo.t_im_sheet_master master ON master.sheet_no=detail.sheet_no AND detail.sheet_no=@sheetNo
                LEFT JOIN t_im_sheet_barcode_qty barcodeQty ON detail.sheet_no = barcodeQty.sheet_no AND detail.item_no = barcodeQty.item_no
                LEFT JOIN t_bd_item_barcode barcode ON barcodeQty.item_barcode = barcode.item_barcode
                LEFT JOIN t_bd_color_code color ON barcode.color_id=color.color_id
                LEFT JOIN t_bd_size_code size ON barcode.size_id = size.size_id
                LEFT JOIN t_bd_item_info bd ON detail.item_no = bd.item_no
                LEFT JOIN t_bd_fabric_code fabric ON bd.fabric_no = fabric.fabric_id
                LEFT JOIN t_bd_lining_code lining ON bd.lining_no = lining.lining_id
                LEFT JOIN t_bd_item_cls cls ON bd.item_clsno = cls.item_clsno
                LEFT JOIN t_bd_item_brand brand ON bd.item_brand = brand.item_brand
                LEFT JOIN t_bd_supcust_info sup ON bd.main_supcust = sup.supcust_no
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S1') S1 ON BD.pro_code1 = S1.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S2') S2 ON BD.pro_code2 = S2.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S3') S3 ON BD.pro_code3 = S3.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S4') S4 ON BD.pro_code4 = S4.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S5') S5 ON BD.pro_code5 = S5.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S6') S6 ON BD.pro_code6 = S6.code_id
                left join (select branch_no,item_no, item_barcode,max(place_no) AS place_no FROM t_im_stock_target GROUP BY branch_no,item_no, item_barcode) as target on master.d_branch_no = target.branch_no and detail.item_no = target.item_no and barcodeQty.item_barcode = target.item_barcode --只取其中一条
                left join t_bd_item_place place on target.place_no=place.place_no
			");
            if (!string.IsNullOrEmpty(orderBy))
            {
                // orderBy is appended verbatim after the joins, so it must be a complete clause
                // that includes ORDER BY.
                sbSql.Append(orderBy);
            }
            return sbSql.ToString();
        }


        /// <summary>
        ///     这是一种调拨处理模式：先出后入
        ///               （已取消该种方式，直接新建单据，单据信息不关联）
        ///     先将单据出库，反向生成入库单，
        ///     直接生成入库单据信息
        /// </summary>
        protected t_im_sheet_master CreateNewMasterByDiffer(t_im_sheet_master dto, string operId, string branchNo,
            string tranNo, string dbNo)
        {
            // A null source gives a null master.
            if (dto == null) return null;
            var newMaster = new t_im_sheet_master();
            // "+" keeps the source direction. Any other non-empty value swaps branch_no and
            // d_branch_no. A null or empty dbNo leaves both unset.
            if (!string.IsNullOrEmpty(dbNo))
            {
                if (dbNo == "+")
                {
                    newMaster.branch_no = dto.branch_no;
                    newMaster.d_branch_no = dto.d_branch_no;
                }
                else
                {
                    newMaster.branch_no = dto.d_branch_no;
                    newMaster.d_branch_no = dto.branch_no;
                }
            }
            newMaster.order_man = dto.order_man;
            newMaster.memo = dto.memo;
            newMaster.oper_date = DateTime.Now;
            newMaster.oper_id = operId;
            newMaster.time_stamp = dto.time_stamp;
            newMaster.voucher_no = dto.voucher_no;
            // The new sheet number is drawn from tranNo and the caller's branch, which is also
            // stored as branch_flag.
            newMaster.sheet_no = _sheetNoSrv.GetSheetNo(tranNo, branchNo);
            newMaster.branch_flag = branchNo;
            // The sheet is created already approved, with the operator as confirmer and the
            // current time as work date.
            newMaster.approve_flag = ApproveFlag.Approved;
            newMaster.work_date = DateTime.Now;
            newMaster.confirm_man = operId;
            newMaster.order_status = OrderStatus.Not;
            newMaster.db_no = dbNo;
            newMaster.trans_no = tranNo;
            newMaster.md_flag = "0";
            return newMaster;
        }

        /// <summary>
        /// This copies the line values one to one and only moves them onto the new sheet. Fields
        /// not listed keep their defaults.
        /// </summary>
        protected t_im_sheet_detail CreateDetailByDiffer(string sheetNo, t_im_sheet_detail dto)
        {
            var newDetail = new t_im_sheet_detail();
            newDetail.flow_id = dto.flow_id;
            newDetail.row_id = dto.row_id;
            newDetail.item_no = dto.item_no;
            newDetail.memo = dto.memo;
            newDetail.real_qty = dto.real_qty;
            newDetail.sheet_no = sheetNo;
            newDetail.sub_amt = dto.sub_amt;
            newDetail.tax = dto.tax;
            newDetail.sale_price = dto.sale_price;
            newDetail.valid_price = dto.valid_price;
            return newDetail;
        }
    }
}
