/*
 * Maps DY sheet DTOs to t_pm_sheet_master and t_pm_sheet_detail rows for the shared FS business
 * base class, which calls these overrides when it creates, edits, approves or stops a sheet. It
 * also builds the SQL that reads a sheet's details one barcode-quantity row at a time, joined with
 * item, color, size, class, brand, supplier and stock data. The price helpers fill in the scheme
 * price and the base sale price for single items and for lists. Item-selection rules come from a
 * where-fragment built from system and DY settings and from a per-item validity check. The
 * settings properties read _dySetSrv on every access.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;
using System.Data;
using System.Dynamic;
using System.Text;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DYAppService : BaseFSBusinessAppService<DYMasterDTO, DYDetailDTO, DYOrderDTO, DYItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// Source of every DY setting this class reads: the public setting properties and the
        /// supply rules in GetExtraWhereSQL.
        /// </summary>
        private IDYSetting _dySetSrv = new DYSetting();
        /// <summary>
        /// Used only by CreateNewMaster to ask for a new sheet number for the "DY" prefix and the
        /// operator's branch.
        /// </summary>
        private ISheetNoService _sheetNoSrv = new SheetNoService();
        private IOperGrantService _grantSrv = new OperGrantService();
        private ICache _cache = new Cache();

        /// <summary>
        /// Casts the base SheetValidator to the DY interface, so an InvalidCastException is thrown
        /// if the base holds a validator of another type.
        /// </summary>
        protected virtual IDYValidator Validator
        {
            get
            {
                return (IDYValidator)base.SheetValidator;
            }
        }


        /// <summary>
        /// Builds the master row for a new sheet. A null dto returns null. Values the client must
        /// not choose are set here instead of being copied from the dto: the operator, the server
        /// time, a freshly requested sheet number and the initial status flags.
        /// </summary>
        protected override t_pm_sheet_master CreateNewMaster(DYMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            t_pm_sheet_master m = new t_pm_sheet_master();
            m.branch_no = dto.branch_no;
            m.order_man = dto.order_man;
            m.memo = dto.memo;
            m.supcust_no = dto.sup_no;
            m.d_branch_no = dto.d_branch_no;
            m.valid_date = dto.valid_date;
            m.order_man = dto.order_man;
            // oper_date comes from the server clock, not from the client.
            m.oper_date = DateTime.Now;
            m.oper_id = operId;
            m.time_stamp = dto.time_stamp;
            // A number is requested on each call, so the number belongs to this master from the
            // start and CreateDetail gets it through its sheetNo argument.
            m.sheet_no = this._sheetNoSrv.GetSheetNo("DY", branchNo);
            // branch_flag records the operator's branchNo argument, which can differ from
            // dto.branch_no.
            m.branch_flag = branchNo;
            // New sheets start unapproved with order status Not. db_no and trans_no are fixed
            // markers for this sheet type.
            m.approve_flag = ApproveFlag.NotApproved;
            m.order_status = OrderStatus.Not;
            m.db_no = "+";
            m.trans_no = "DY";
            return m;
        }

        /// <summary>
        /// Builds the master used for an edit, with only the editable header fields plus modifier
        /// and time. sheet_no and time_stamp come from the dto and identify the row. dto is
        /// dereferenced directly, so a null dto throws NullReferenceException.
        /// </summary>
        protected override t_pm_sheet_master CreateUpdateMaster(DYMasterDTO dto, string operId, string branchNo)
        {
            t_pm_sheet_master m = new t_pm_sheet_master();
            m.sheet_no = dto.sheet_no;
            m.branch_no = dto.branch_no;
            m.d_branch_no = dto.d_branch_no;
            m.memo = dto.memo;
            m.supcust_no = dto.sup_no;
            m.order_man = dto.order_man;
            m.time_stamp = dto.time_stamp;
            m.valid_date = dto.valid_date;
            m.modified_id = operId;
            m.modified_date = DateTime.Now;
            // Saving an edit always sets approve_flag back to NotApproved.
            m.approve_flag = ApproveFlag.NotApproved;
            return m;
        }

        /// <summary>
        /// Copies one detail DTO into a row under the given sheetNo, so details follow the master's
        /// number and not any number in the dto.
        /// </summary>
        protected override t_pm_sheet_detail CreateDetail(string sheetNo, DYDetailDTO dto)
        {
            t_pm_sheet_detail d = new t_pm_sheet_detail();
            d.flow_id = dto.flow_id;
            d.row_id = dto.row_id;
            d.item_no = dto.item_no;
            d.large_qty = dto.large_qty;
            d.memo = dto.memo;
            d.real_qty = dto.real_qty;
            d.sale_price = dto.sale_price;
            d.send_qty = dto.send_qty;
            d.sheet_no = sheetNo;
            d.sub_amt = dto.sub_amt;
            d.tax = dto.tax;
            // A null dto.price is stored as a valid_price of 0.
            d.valid_price = dto.price ?? 0;
            d.package_ratio = dto.package_ratio;
            return d;
        }

        /// <summary>
        /// Builds the master used for approval. The operator becomes confirm_man, work_date takes
        /// the server time and approve_flag is set to Approved. A null dto returns null.
        /// </summary>
        protected override t_pm_sheet_master CreateApproveMaster(DYMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            t_pm_sheet_master m = new t_pm_sheet_master();
            m.sheet_no = dto.sheet_no;
            m.branch_no = dto.branch_no;
            m.d_branch_no = dto.d_branch_no;
            m.supcust_no = dto.sup_no;
            m.valid_date = dto.valid_date;
            m.order_man = dto.order_man;
            m.time_stamp = dto.time_stamp;
            m.confirm_man = operId;
            m.work_date = DateTime.Now;
            m.approve_flag = ApproveFlag.Approved;
            return m;
        }

        /// <summary>
        /// Builds the master used to stop a sheet. Only the key fields, the dto's time_stamp and
        /// order_status Stop are set. A null dto returns null.
        /// </summary>
        protected override t_pm_sheet_master CreateStopMaster(DYMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            t_pm_sheet_master m = new t_pm_sheet_master();
            m.sheet_no = dto.sheet_no;
            m.branch_no = dto.branch_no;
            m.supcust_no = dto.sup_no;
            m.order_man = dto.order_man;
            m.time_stamp = dto.time_stamp;
            m.order_status = OrderStatus.Stop;
            return m;
        }

        /// <summary>
        /// Updates the DTO sent back after a stop. time_stamp is copied from the master passed in,
        /// so the client's next request carries that stamp.
        /// </summary>
        protected override void DealStopReturnMasterDTO(DYMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.isStop = true;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// Returns a new empty DTO whatever master is passed. No master field is copied.
        /// </summary>
        protected override DYMasterDTO GetMasterDTO(t_pm_sheet_master master)
        {
            return new DYMasterDTO();
        }

        protected override string GetDetailsSqlString(Dictionary<string, object> dicParams, string sheetNo, string branchNo, string orderBy)
        {
            StringBuilder sb = new StringBuilder();
            // Each detail row is repeated once per matching barcode-quantity row. A detail with
            // none appears once, with real_qty 0. sub_amt is valid_price × qty. tax_amt takes the
            // tax out of a tax-inclusive amount: price 10, qty 3, tax 0.13 gives 30 × 0.13 / 1.13
            // ≈ 3.4513. avg_rate is (sale − valid) × qty over the sale total, and the divisor
            // becomes 1 when that total is 0: sale 20, valid 10, qty 3 gives 30 / 60 = 0.5. The
            // stock columns sum barcode stock over every branch whose number starts with the
            // master's branch (LIKE prefix).
            sb.Append(@"
                SELECT detail.flow_id,
		                master.branch_no,
		                master.d_branch_no,
		                detail.item_no,
		                bd.item_name,
		                bd.item_size,
		                bd.item_subno,
		                bd.item_rem,
		                bd.item_supcust,
		                ISNULL(s1.code_name,'') AS pro_code1,ISNULL(s2.code_name,'') AS pro_code2,ISNULL(s3.code_name,'') AS pro_code3,ISNULL(s4.code_name,'') AS pro_code4,ISNULL(s5.code_name,'') AS pro_code5,ISNULL(s6.code_name,'') AS pro_code6,
		                bd.package_ratio,
		                bd.price AS item_price,
		                bd.purchase_spec AS spec,
		                bd.unit_no,
		                isnull(barcodeQty.qty,0.00) AS real_qty,
		                detail.row_id,
		                detail.sheet_no,
		                detail.memo,
		                detail.sale_price,
		                (ISNULL(detail.valid_price,0.00) * ISNULL(barcodeQty.qty,0.00)) AS sub_amt,
		                detail.tax,
		                detail.valid_price AS price,
		                detail.real_qty AS po_real_qty,
		                detail.valid_price AS po_price,
		                (SELECT isnull(SUM(isnull(stock_qty,0)),0) FROM t_im_barcode_stock stock WHERE stock.branch_no LIKE master.branch_no + '%' AND stock.item_barcode = barcode.item_barcode) AS my_stock,
		                (SELECT isnull(SUM(isnull(stock_qty,0)),0) FROM t_im_barcode_stock stock WHERE stock.branch_no LIKE master.d_branch_no + '%' AND stock.item_barcode = barcode.item_barcode) AS other_stock,
		                (SELECT isnull(SUM(isnull(stock_qty,0)),0) FROM t_im_barcode_stock stock WHERE stock.branch_no LIKE master.d_branch_no + '%' AND stock.item_barcode = barcode.item_barcode) AS dyqty,
		                bd.product_area,
		                brand.item_brandname,
		                bd.item_clsno,
		                cls.item_clsname,
		                bd.main_supcust,
		                ISNULL(sup.sup_name,'') AS main_supcustname,
		                barcode.item_barcode,
		                color.color_id,
		                color.color_name,
		                size.size_id,
		                size.size_name,
		                bd.lining_no,
		                isnull(lining.lining_name,'') lining_name,
		                bd.fabric_no,
		                isnull(fabric.fabric_name,'') fabric_name,
		                bd.item_picture,
		                round(detail.sale_price * ISNULL(barcodeQty.qty,0.00),4) AS sale_total,
		                round(ISNULL(detail.valid_price,0.00) * ISNULL(barcodeQty.qty,0.00) * detail.tax / (1+ detail.tax),4) AS tax_amt,
		                round((detail.sale_price * ISNULL(barcodeQty.qty,0.00) - ISNULL(detail.valid_price,0.00) * ISNULL(barcodeQty.qty,0.00)) / (CASE WHEN ISNULL(detail.sale_price * ISNULL(barcodeQty.qty,0.00),0.00) = 0.00 THEN 1 ELSE ISNULL(detail.sale_price * ISNULL(barcodeQty.qty,0.00),0.00) end ),4) AS avg_rate,
                        isnull(size.sort_no,0) as sort_no
                FROM t_pm_sheet_detail detail
                INNER JOIN dbo.t_pm_sheet_master master ON master.sheet_no=detail.sheet_no AND detail.sheet_no=@sheetNo
                LEFT JOIN t_im_sheet_barcode_qty barcodeQty ON detail.sheet_no = barcodeQty.sheet_no AND detail.item_no = barcodeQty.item_no
                LEFT JOIN t_bd_item_barcode barcode ON barcodeQty.item_barcode = barcode.item_barcode
                LEFT JOIN t_bd_color_code color ON barcode.color_id=color.color_id
                LEFT JOIN t_bd_size_code size ON barcode.size_id = size.size_id
                LEFT JOIN t_bd_item_info bd ON detail.item_no = bd.item_no
                LEFT JOIN t_bd_fabric_code fabric ON bd.fabric_no = fabric.fabric_id
                LEFT JOIN t_bd_lining_code lining ON bd.lining_no = lining.lining_id
                LEFT JOIN t_bd_item_cls cls ON bd.item_clsno = cls.item_clsno
                LEFT JOIN t_bd_item_brand brand ON bd.item_brand = brand.item_brand
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S1') S1 ON BD.pro_code1 = S1.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S2') S2 ON BD.pro_code2 = S2.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S3') S3 ON BD.pro_code3 = S3.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S4') S4 ON BD.pro_code4 = S4.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S5') S5 ON BD.pro_code5 = S5.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S6') S6 ON BD.pro_code6 = S6.code_id
                LEFT JOIN (SELECT * FROM t_bd_supcust_info WHERE supcust_flag ='S') sup ON bd.main_supcust = sup.supcust_no
                LEFT JOIN (SELECT ISNULL(d_branch_no,'') AS d_branch_no, item_no,sum(pDetail.real_qty - ISNULL(pDetail.order_qty,0.00)) AS dyqty 
			                FROM t_pm_sheet_detail pDetail 
			                LEFT JOIN t_pm_sheet_master pMaster ON pDetail.sheet_no = pMaster.sheet_no
			                WHERE pMaster.approve_flag = '1' AND pMaster.valid_date >= GETDATE() AND pDetail.real_qty > ISNULL(pDetail.order_qty,0.00)
			                AND ISNULL((SELECT sys_var_value FROM dbo.t_sys_system WHERE sys_var_id='DYqty'),'')='1' 
			                GROUP BY ISNULL(d_branch_no,''),pDetail.item_no
			                ) QueryDY ON master.d_branch_no = QueryDY.d_branch_no AND detail.item_no = QueryDY.item_no

			");
            // Appended after the closing FROM/JOIN text, with no separator added.
            if (!string.IsNullOrEmpty(orderBy))
            {
                sb.Append(orderBy);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 从调拨带入
        /// </summary>
        /// <param name="dicParams"></param>
        /// <param name="sheetNo"></param>
        /// <param name="branchNo"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="sort"></param>
        /// <param name="asc"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<DYDetailDTO> ImportFromDY(Dictionary<string, object> dicParams, string sheetNo, string branchNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            // Empty sheetNo, a negative pageIndex and a pageSize of 0 or less are rejected before
            // anything runs. The defaults of 1 and 60 only feed GetDetailsParams. The SQL text
            // below has no paging clause, so every matching row is returned and total is the row
            // count.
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

            List<DYDetailDTO> dtos = new List<DYDetailDTO>();
            List<DYDetailDTO> dtosFromDB = new List<DYDetailDTO>();
            total = 0;

            pageIndex = pageIndex.HasValue ? pageIndex : 1;
            pageSize = pageSize.HasValue ? pageSize : 60;

            // Parameters come from the base GetDetailsParams. The query text only references
            // @sheetNo.
            List<SqlParameter> sqlParams = GetDetailsParams(dicParams, sheetNo, branchNo, pageIndex, pageSize);
            string sqlOrder = string.Empty;

            // The order clause from CreateDetailDTOOrderBy is appended after the WHERE clause.
            sqlOrder = this.CreateDetailDTOOrderBy(sort, asc);

            StringBuilder sb = new StringBuilder();
            // This differs from GetDetailsSqlString in two ways. The quantity is qty minus qty2,
            // so qty 5 and qty2 2 give real_qty 3, and sub_amt, sale_total and tax_amt use that
            // net value. The WHERE clause keeps only detail lines whose real_qty exceeds
            // order_qty, with a null order_qty counted as 0: real 10 with order 10 is dropped,
            // real 10 with order 4 is kept. avg_rate still uses the gross qty.
            sb.Append(@"SELECT detail.flow_id,
master.branch_no,
master.d_branch_no,
detail.item_no,
bd.item_name,
bd.item_size,
bd.item_subno,
bd.item_rem,
bd.item_supcust,
ISNULL(s1.code_name,'') AS pro_code1,ISNULL(s2.code_name,'') AS pro_code2,ISNULL(s3.code_name,'') AS pro_code3,ISNULL(s4.code_name,'') AS pro_code4,ISNULL(s5.code_name,'') AS pro_code5,ISNULL(s6.code_name,'') AS pro_code6,
bd.package_ratio,
bd.price AS item_price,
bd.purchase_spec AS spec,
bd.unit_no,
isnull(barcodeQty.qty,0.00) - isnull(barcodeQty.qty2,0.00) AS real_qty,
detail.row_id,
detail.sheet_no,
detail.memo,
detail.sale_price,
(ISNULL(detail.valid_price,0.00) * (ISNULL(barcodeQty.qty,0.00) - isnull(barcodeQty.qty2,0.00))) AS sub_amt,
detail.tax,
detail.valid_price AS price,
detail.real_qty AS po_real_qty,
detail.valid_price AS po_price,
(SELECT isnull(SUM(isnull(stock_qty,0)),0) FROM t_im_barcode_stock stock WHERE stock.branch_no LIKE master.branch_no + '%' AND stock.item_barcode = barcode.item_barcode) AS my_stock,
(SELECT isnull(SUM(isnull(stock_qty,0)),0) FROM t_im_barcode_stock stock WHERE stock.branch_no LIKE master.d_branch_no + '%' AND stock.item_barcode = barcode.item_barcode) AS other_stock,
(SELECT isnull(SUM(isnull(stock_qty,0)),0) FROM t_im_barcode_stock stock WHERE stock.branch_no LIKE master.d_branch_no + '%' AND stock.item_barcode = barcode.item_barcode) AS dyqty,
bd.product_area,
brand.item_brandname,
bd.item_clsno,
cls.item_clsname,
bd.main_supcust,
ISNULL(sup.sup_name,'') AS main_supcustname,
barcode.item_barcode,
color.color_id,
color.color_name,
size.size_id,
size.size_name,
bd.lining_no,
isnull(lining.lining_name,'') lining_name,
bd.fabric_no,
isnull(fabric.fabric_name,'') fabric_name,
bd.item_picture,
round(detail.sale_price * (ISNULL(barcodeQty.qty,0.00) - isnull(barcodeQty.qty2,0.00)),4) AS sale_total,
round(ISNULL(detail.valid_price,0.00) * (ISNULL(barcodeQty.qty,0.00) - isnull(barcodeQty.qty2,0.00)) * detail.tax / (1+ detail.tax),4) AS tax_amt,
round((detail.sale_price * ISNULL(barcodeQty.qty,0.00) - ISNULL(detail.valid_price,0.00) * ISNULL(barcodeQty.qty,0.00)) / (CASE WHEN ISNULL(detail.sale_price * ISNULL(barcodeQty.qty,0.00),0.00) = 0.00 THEN 1 ELSE ISNULL(detail.sale_price * ISNULL(barcodeQty.qty,0.00),0.00) end ),4) AS avg_rate,
isnull(size.sort_no,0) as sort_no
FROM t_pm_sheet_detail detail
INNER JOIN dbo.t_pm_sheet_master master ON master.sheet_no=detail.sheet_no AND detail.sheet_no=@sheetNo
LEFT JOIN t_im_sheet_barcode_qty barcodeQty ON detail.sheet_no = barcodeQty.sheet_no AND detail.item_no = barcodeQty.item_no
LEFT JOIN t_bd_item_barcode barcode ON barcodeQty.item_barcode = barcode.item_barcode
LEFT JOIN t_bd_color_code color ON barcode.color_id=color.color_id
LEFT JOIN t_bd_size_code size ON barcode.size_id = size.size_id
LEFT JOIN t_bd_item_info bd ON detail.item_no = bd.item_no
LEFT JOIN t_bd_fabric_code fabric ON bd.fabric_no = fabric.fabric_id
LEFT JOIN t_bd_lining_code lining ON bd.lining_no = lining.lining_id
LEFT JOIN t_bd_item_cls cls ON bd.item_clsno = cls.item_clsno
LEFT JOIN t_bd_item_brand brand ON bd.item_brand = brand.item_brand
LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S1') S1 ON BD.pro_code1 = S1.code_id
LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S2') S2 ON BD.pro_code2 = S2.code_id
LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S3') S3 ON BD.pro_code3 = S3.code_id
LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S4') S4 ON BD.pro_code4 = S4.code_id
LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S5') S5 ON BD.pro_code5 = S5.code_id
LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S6') S6 ON BD.pro_code6 = S6.code_id
LEFT JOIN (SELECT * FROM t_bd_supcust_info WHERE supcust_flag ='S') sup ON bd.main_supcust = sup.supcust_no
WHERE detail.real_qty > ISNULL(detail.order_qty, 0)
");

            if (!string.IsNullOrEmpty(sqlOrder))
            {
                sb.Append(sqlOrder);
            }

            // Each SqlParameter is cloned because an ADO.NET parameter can belong to only one
            // command's collection at a time. Reusing the instances from sqlParams in another
            // command would throw ArgumentException.
            var newsqlparams = new List<SqlParameter>();
            sqlParams.ForEach(r =>
            {
                SqlParameter p = (SqlParameter)((ICloneable)r).Clone();
                // add to list
                newsqlparams.Add(p);
            });
            // A null result returns null with total left at 0. An empty list gives total 0 and
            // still runs the post-query step.
            dtosFromDB = Repository.QueryReadUncommitted<DYDetailDTO>(sb.ToString(), newsqlparams.ToArray());
            if (dtosFromDB == null)
            {
                return null;
            }
            total = dtosFromDB.Count;
            // The base post-query step runs on the list before it is returned.
            QueryAfterHanddler(dtosFromDB);
            dtos = dtosFromDB;
            return dtos;
        }

        /// <summary>
        /// Puts a fixed label in front of the name produced by the base class.
        /// </summary>
        public override string GenerateItemBarcodeExportFileName(string sheetNo)
        {
            string fileName = base.GenerateItemBarcodeExportFileName(sheetNo);

            fileName = "要货单-" + fileName;

            return fileName;
        }

        /// <summary>
        /// 基于表中的参照字段，为其他字段动态补全信息
        /// </summary>
        /// <param name="obj"></param>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // The local names are crossed over. fromBranchNo reads the "branchNo" key and branchId
            // reads "fromBranchNo". Either one becomes "" when its key is absent.
            var fromBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var branchId = queryParams.ContainsKey("fromBranchNo") ? Convert.ToString(queryParams["fromBranchNo"]) : "";

            // The scheme price is looked up with the loginBranchNo argument as passed. The
            // fallback below only affects the base-price lookup.
            List<PriceDTO> schemePriceLst = GetSchemePrice(new List<string> { obj.item_no }, fromBranchNo, branchId, loginBranchNo);

            // When no login branch is passed in, the "CurrentLoginBranchNo" query parameter is
            // used, or "" if that key is absent too.
            if (string.IsNullOrEmpty(loginBranchNo))
            {
                loginBranchNo = queryParams.ContainsKey("CurrentLoginBranchNo") ? Convert.ToString(queryParams["CurrentLoginBranchNo"]) : "";
            }

            // Base price of type "0" for the login branch. Only the first entry of each list is
            // used. An empty list leaves obj.price or obj.scheme_price unchanged.
            var result = getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "0");

            if (result.Any())
            {
                obj.price = result.First().price;
            }
            if (schemePriceLst.Any())
            {
                obj.scheme_price = schemePriceLst.First().price;
            }
        }

        /// <summary>
        /// Always returns exactly one footer row, with item_no set to a fixed label. Six quantity
        /// and amount fields are summed, with null counted as 0: real_qty values 3, null and 2 give
        /// 5. A null or empty list gives a row with only the label set.
        /// </summary>
        public override List<DYDetailDTO> GetFooterDTO(List<DYDetailDTO> details)
        {
            List<DYDetailDTO> footerDetails = new List<DYDetailDTO>();

            if (details != null && details.Count > 0)
            {
                decimal totalLargeQty = 0, totalQty = 0, totalSendQty = 0, totalSubAmt = 0, totalSaleTotal = 0, totalTaxAmt = 0;

                foreach (DYDetailDTO detailDTO in details)
                {
                    totalLargeQty += detailDTO.large_qty ?? 0;
                    totalQty += detailDTO.real_qty ?? 0;
                    totalSendQty += detailDTO.send_qty ?? 0;
                    totalSubAmt += detailDTO.sub_amt ?? 0;
                    totalSaleTotal += detailDTO.sale_total ?? 0;
                    totalTaxAmt += detailDTO.tax_amt ?? 0;
                }

                DYDetailDTO dto = new DYDetailDTO();
                dto.item_no = "合计";
                dto.large_qty = totalLargeQty;
                dto.real_qty = totalQty;
                dto.send_qty = totalSendQty;
                dto.sub_amt = totalSubAmt;
                dto.sale_total = totalSaleTotal;
                dto.tax_amt = totalTaxAmt;
                footerDetails.Add(dto);
            }

            if (footerDetails.Count == 0)
            {
                DYDetailDTO dto = new DYDetailDTO();
                dto.item_no = "合计";
                footerDetails.Add(dto);
            }
            return footerDetails;
        }


        /// <summary>
        /// price takes the scheme price for branchNo → dBranchNo as seen from curBranchNo.
        /// sale_price takes the type "2" base price at stockNo. Missing query keys become "". A
        /// lookup that returns nothing leaves that field unchanged.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            List<PriceDTO> result = GetSchemePrice(new List<string> { item.item_no }, branchNo, dBranchNo, curBranchNo);
            var result2 = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");
            if (result.Any())
            {
                item.price = result.First().price;
            }
            if (result2.Any())
            {
                item.sale_price = result2.First().price;
            }
        }
        
        /// <summary>
        /// Scanning adds no extra expression filters, because CreateBaseWhereExpr returns an empty
        /// list.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Item numbers are made distinct so each price lookup receives one list of numbers and
        /// makes a single call. Every item, duplicates included, then takes the first matching
        /// entry, found by a linear search of each price list.
        /// </summary>
        public override void CompletePriceInfo(List<DYDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var itemNos = (from p in items
                           select p.item_no).Distinct().ToList();
            var dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            List<PriceDTO> priceLst = GetSchemePrice(itemNos, branchNo, dBranchNo, curBranchNo);
            var salePriceLst = getItemPriceBase(itemNos, stockNo, "2");

            items.ForEach(p =>
            {
                // An item_no with no entry in a price list keeps its old price, as in the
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

        /// <summary>
        /// Same lookups as the DYDetailDTO overload, applied to InnerItemInfo entries.
        /// </summary>
        public override void CompletePriceInfo(List<InnerItemInfo> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var itemNos = (from p in items
                           select p.item_no).Distinct().ToList();
            var dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            List<PriceDTO> priceLst = GetSchemePrice(itemNos, branchNo, dBranchNo, curBranchNo);
            var salePriceLst = getItemPriceBase(itemNos, stockNo, "2");

            // Same rule as the DTO overload.
            items.ForEach(p =>
            {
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
        /// Returns a new empty list on every call. dicQueryParams is not read.
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> exprLst = new List<Expression<Func<InnerItemInfo, bool>>>();
            return exprLst;
        }

        #region 参数

        /// <summary>
        /// These properties call the settings service on every access. Nothing is cached here.
        /// </summary>
        public bool DYqty
        {
            get
            {
                return _dySetSrv.DYqty();
            }
        }

        public bool CurStockDisplay
        {
            get
            {
                return _dySetSrv.CurStockDisplay();
            }
        }

        public bool TargetStockDisplay
        {
            get
            {
                return _dySetSrv.TargetStockDisplay();
            }
        }

        public bool ChangeSheetPrice
        {
            get
            {
                return _dySetSrv.ChangeSheetPrice();
            }
        }


        /// <summary>
        /// Returned as read from the settings service, with no range check here.
        /// </summary>
        public int QueryDayRange
        {
            get
            {
                return _dySetSrv.QueryDayRange();
            }
        }

        #endregion

        /// <summary>
        /// Keeps only items whose sale_flag is not "2" and whose item_stock is "1". A bundle item
        /// with combine_sta "1" and item_stock other than "1" is dropped here, although
        /// CheckItemIsValid accepts it.
        /// </summary>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            var list = items.Where(e => e.sale_flag != "2" && e.item_stock == "1" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return list;
        }

        /// <summary>
        /// The checks run in order and the first failure sets msg and returns false. Example:
        /// status "1", item_stock "0", combine_sta "1" and sale_flag "0" passes every check.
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


            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }

            return true;
        }

        //数据合并
        protected override List<DYItemDTO> Convert2ItemDTO2(DistinctInnerItemInfo item, List<InnerItemInfo> items)
        {
            // Expands one item into one DTO per barcode row in items with the same item_no.
            // Item-level fields come from item, and barcode, color and size come from each
            // matching row.
            List<DYItemDTO> dtos = new List<DYItemDTO>();

            // With no rows, or no row for this item_no, the single-argument base overload builds
            // the result instead.
            if (items == null || items.Count <= 0)
            {
                return Convert2ItemDTO2(item);
            }

            var subs = items.Where(m => m.item_no == item.item_no).ToList();

            if (subs == null || subs.Count <= 0)
            {
                return Convert2ItemDTO2(item);
            }

            foreach (var sub in subs)
            {

                // main_supcustname comes from sup_name, and tax comes from the purchase tax.
                dtos.Add(new DYItemDTO()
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
                    stock_qty = item.stock_qty,
                    item_clsno = item.item_clsno,
                    main_supcust = item.main_supcust,
                    item_brand = item.item_brand,
                    item_brandname = item.item_brandname,
                    item_picture = item.item_picture,

                    item_barcode = sub.item_barcode,
                    color_id = sub.color_id,
                    color_name = sub.color_name,
                    size_id = sub.size_id,
                    size_name = sub.size_name,
                    package_ratio = item.package_ratio,
                    item_clsname = item.item_clsname,
                    main_supcustname = item.sup_name,
                    lining_no = item.lining_no,
                    lining_name = item.lining_name,
                    fabric_no = item.fabric_no,
                    fabric_name = item.fabric_name
                });
            }

            return dtos;
        }

        /// <summary>
        /// Detail DTO for an item without a barcode. Quantities and amounts start at 0 and memo at
        /// "", and no barcode, color or size field is set.
        /// </summary>
        protected override DYDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            return new DYDetailDTO()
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
                send_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                package_ratio = item.package_ratio,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
                item_clsno = item.item_clsno,
                item_clsname = item.item_clsname,
                main_supcust = item.main_supcust,
                main_supcustname = item.main_supcust,
                fabric_name = item.fabric_name,
                lining_name = item.lining_name,
                item_picture = item.item_picture
            };
        }

        /// <summary>
        /// Detail DTO for one barcode. item_barcode comes from the argument, while color and size
        /// come from item. large_qty and send_qty are not set here.
        /// </summary>
        protected override DYDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item, string itemBarcode)
        {
            return new DYDetailDTO()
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
                package_ratio = item.package_ratio,
                real_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
                item_clsno = item.item_clsno,
                item_clsname = item.item_clsname,
                main_supcust = item.main_supcust,
                main_supcustname = item.sup_name,
                item_barcode = itemBarcode,
                color_id = item.color_id,
                color_name = item.color_name,
                size_id = item.size_id,
                size_name = item.size_name,
                fabric_no = item.fabric_no,
                lining_no = item.lining_no,
                item_picture = item.item_picture,
                lining_name = item.lining_name,
                fabric_name = item.fabric_name
            };
        }


        /// <summary>
        /// 过滤商品的时候，排除掉套件商品
        /// </summary>
        public override string GetExtraWhereSQL(Dictionary<string, object> dicQueryParams)
        {
            // Builds a fragment that is appended to an item query using the alias ii. Each part
            // starts with "and", so the caller must already have a WHERE clause. When setting
            // dy_bundle_noinclu is "1", only stock-managed items pass. Otherwise bundle items
            // (combine_sta '1') pass too. Items with status '0' or sale_flag '2' are always
            // excluded.
            string extraWhereSQL = "";
            //订货开单商品过滤
            bool isEnableCombineNoStock = sysSetSrv.GetSystemValByVarId("dy_bundle_noinclu", "0") == "1";
            if (isEnableCombineNoStock)
            {
                extraWhereSQL = " and ii.status != '0' and ii.sale_flag != '2' and ii.item_stock = '1' ";
            }
            else
            {
                extraWhereSQL = " and ii.status != '0' and ii.sale_flag != '2' and (ii.item_stock = '1' or ii.combine_sta = '1') ";
            }
            //过滤是否包含捆绑商品,是1，否0
            string filterItemNoType = (string)dicQueryParams.ToList().Find(u => u.Key == "filterItemNoType").Value;
            if (!string.IsNullOrEmpty(filterItemNoType.Trim()))
            {
                // CHARINDEX(...) <= 0 excludes an item whose combine_sta occurs in the filter
                // text, so "1" removes bundle items. Single quotes are doubled before the text is
                // embedded in the SQL.
                extraWhereSQL = extraWhereSQL + " and CHARINDEX(ii.combine_sta,'" + filterItemNoType.Replace("'", "''") + "')<=0 ";
            }
            //排除发货分店的淘汰商品
            string dBranchNo = (string)dicQueryParams.ToList().Find(u => u.Key == "dBranchNo").Value;
            // A null dBranchNo becomes "", and single quotes are doubled before it is embedded in
            // the SQL.
            string safeBranchNo = (dBranchNo ?? "").Replace("'", "''");
            // Items marked sale_flag '2' in the delivering branch's price rows are always
            // excluded. Flag '3' is excluded too when AllowBranchDeliveryHeaderSBuying is false.
            var noFlag1 = "and ii.item_no not in (select item_no from t_pc_branch_price where sale_flag = '2' and branch_no = '" + safeBranchNo + "')";
            if (!_dySetSrv.AllowBranchDeliveryHeaderSBuying())
            {
                noFlag1 = "and ii.item_no not in (select item_no from t_pc_branch_price where (sale_flag = '2' or sale_flag = '3') and branch_no = '" + safeBranchNo + "')";
            }
            if (!_dySetSrv.AllowBranchHeaderSBuying())
            {
                // This adds the same exclusion for the branch bound to @branchno, so the calling
                // query must define that parameter whenever this setting is false.
                noFlag1 = noFlag1 + " and ii.item_no not in (select item_no from t_pc_branch_price where (sale_flag = '2' or sale_flag = '3') and branch_no = @branchno)";
            }
            extraWhereSQL = extraWhereSQL + noFlag1;
            return extraWhereSQL;
        }

        private List<DYItemDTO> Convert2ItemDTO_New(List<DYItemDTO> items)
        {
            // Projects each item into a new DYItemDTO. spec comes from purchase_spec, null
            // pro_code7 to pro_code9 become "", and main_supcustname falls back to main_supcust
            // when sup_name is null.
            var dtos = (from b in items
                        select new DYItemDTO()
                        {
                            item_no = b.item_no,
                            item_name = b.item_name,
                            item_rem = b.item_rem,
                            item_supcust = b.item_supcust,
                            item_subno = b.item_subno,
                            item_size = b.item_size,
                            spec = b.purchase_spec,
                            tax = b.tax,
                            unit_no = b.unit_no,
                            pro_code1 = b.pro_code1,
                            pro_code2 = b.pro_code2,
                            pro_code3 = b.pro_code3,
                            pro_code4 = b.pro_code4,
                            pro_code5 = b.pro_code5,
                            pro_code6 = b.pro_code6,
                            pro_code7 = b.pro_code7 ?? "",
                            pro_code8 = b.pro_code8 ?? "",
                            pro_code9 = b.pro_code9 ?? "",
                            stock_type = b.stock_type,
                            product_area = b.product_area,
                            price = b.price,
                            sale_price = b.sale_price,
                            package_ratio = b.package_ratio,
                            item_price = b.item_price,
                            cost_price = b.cost_price,
                            stock_qty = b.stock_qty,
                            item_clsno = b.item_clsno,
                            item_clsname = b.item_clsname,
                            main_supcust = b.main_supcust,
                            main_supcustname = b.sup_name ?? b.main_supcust,
                            item_barcode = b.item_barcode,
                            color_id = b.color_id,
                            color_name = b.color_name,
                            size_id = b.size_id,
                            size_name = b.size_name,
                            item_picture = b.item_picture,
                            fabric_no = b.fabric_no,
                            lining_no = b.lining_no,
                            combine_sta = b.combine_sta,
                            fabric_name = b.fabric_name,
                            lining_name = b.lining_name
                        });
            return dtos.ToList();
        }

        public bool OnlyShowAreaBranch
        {
            get { return _dySetSrv.OnlyShowAreaBranch(); }
        }

        /// <summary>
        /// Rewrites every row in place: real_qty becomes qty and sub_amt becomes qty × valid_price,
        /// with values that fail conversion taken as 0. qty 4 and valid_price 2.5 give sub_amt 10.
        /// The table must have all four columns.
        /// </summary>
        protected override void RefreshBarcodeDetailTable(DataTable bdTable)
        {
            for (int i = 0; i < bdTable.Rows.Count; i++)
            {
                DataRow row = bdTable.Rows[i];
                decimal qty = SIConverter.TryDec(row["qty"], 0);
                decimal valid_price = SIConverter.TryDec(row["valid_price"], 0);

                row["real_qty"] = qty;
                row["sub_amt"] = qty * valid_price;
            }
        }

        /// <summary>
        /// Only item_no, valid_price, real_qty and memo are compared. A row that differs only in
        /// fields such as sub_amt, tax or sale_price counts as unchanged.
        /// </summary>
        protected override bool CheckSheetDetailChange(t_pm_sheet_detail originModel, t_pm_sheet_detail model)
        {
            if (originModel.item_no != model.item_no)
            {
                return true;
            }
            if (originModel.valid_price != model.valid_price)
            {
                return true;
            }
            if (originModel.real_qty != model.real_qty)
            {
                return true;
            }

            if (originModel.memo != model.memo)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Changes originModel in place and returns it. Five fields are copied, sub_amt among them,
        /// and every other column keeps its stored value.
        /// </summary>
        protected override t_pm_sheet_detail CreateUpdateDetail(t_pm_sheet_detail originModel, t_pm_sheet_detail model)
        {
            originModel.item_no = model.item_no;
            originModel.valid_price = model.valid_price;
            originModel.real_qty = model.real_qty;
            originModel.sub_amt = model.sub_amt;
            originModel.memo = model.memo;

            return originModel;
        }
    }
}
