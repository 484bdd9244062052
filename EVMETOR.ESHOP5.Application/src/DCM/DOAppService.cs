/*
 * Backs the direct transfer-out sheet screens on top of a generic sheet service: the base class
 * drives create, save, approve and stop, and calls back into the overrides here to shape the
 * master DTO returned to the client, validate items, build the detail SQL and map items to detail
 * and item DTOs. Micro-order lines can be pulled in as detail rows. QuerySheetNoListForWOrder
 * lists orders that no sheet references yet, ImportVoucherOrderDetails turns one into detail DTOs,
 * and UploadWOrder marks the order as handled. Box creation, Bluetooth print text and a set of
 * parameter flags round it out. The flags are read through the settings services on every access,
 * and raw SQL runs through Repository.Database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Domain.SendBack.Contract;
using EVMETOR.ESHOP5.Domain.SendBack.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Cache;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 直调出库应用层服务
    /// </summary>
    public partial class DOAppService : BaseFSBusinessAppService<DOMasterDTO, DODetailDTO, DOOrderDTO, DOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Settings reader behind every direct-transfer parameter property below; each property
        /// calls it again on every read, so a changed setting shows up without rebuilding the
        /// service.
        /// </summary>
        private IDOSetting _doSetSrv = new DOSetting();  //直调参数
        private EVMETOR.ESHOP5.Domain.Common.Contract.ISheetNoService _sheetNoSrv = new SheetNoService();
        private CHAppService _chAppSrv = new CHAppService();  //换打服务  
        private ICache _cache = new Cache();

        //是否查询商品售价
        private bool isQuerySalePrice;
        //直调参数
        private bool isZBInOut;
        /// <summary>
        /// Read-only view of the isZBInOut field.
        /// </summary>
        public bool IsZBInOut { get { return isZBInOut; } }

        /// <summary>
        /// 直调出库 领域层单据校验器
        /// </summary>
        protected virtual IDOValidator Validator { get { return (IDOValidator)this.SheetValidator; } }

        #region 基础操作

        /// <summary>
        /// 处理单据终止的返回前端主表DTO
        /// </summary>
        protected override void DealStopReturnMasterDTO(DOMasterDTO mstDTO, t_im_sheet_master master,
            string operId, string operName, string branchNo, string branchName)
        {
            // Only the stop-related fields are written back. The time stamp is taken from the
            // saved master, so the client holds the stamp the stored row now carries.
            mstDTO.isStop = true;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }


        /// <summary>
        /// 处理新建单据的返回前端主表DTO
        /// </summary>
        protected override void DealNewReturnMasterDTO(DOMasterDTO mstDTO, t_im_sheet_master master,
            string operId, string operName, string branchNo, string branchName)
        {
            // A new sheet gets its number and totals on the server side, so these values are
            // copied from the saved master into the DTO the client receives.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// 处理修改单据的返回前端主表DTO
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(DOMasterDTO mstDTO, t_im_sheet_master master,
            string operId, string operName, string branchNo, string branchName)
        {
            // After an edit, only the modifier name and the refreshed time stamp change on the
            // client copy.
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }


        /// <summary>
        /// 处理单据审核的返回前端主表DTO
        /// </summary>
        protected override void DealApproveReturnMasterDTO(DOMasterDTO mstDTO, t_im_sheet_master master,
            string operId, string operName, string branchNo, string branchName)
        {
            // work_date is read from the master because approval sets it there. The confirming
            // operator is the caller's operator id and name.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        #region 特殊处理

        #region 快速调货

        /// <summary>
        /// 刷新DI调货单行的价格及金额
        /// </summary>
        protected void RefreshDIDetailPrice(t_im_sheet_master master, List<t_im_sheet_detail> details)
        {
            // Each item number is priced once, even when several detail rows share it.
            var itemNos = details.Select(p => p.item_no).Distinct().ToList();
            // Price type "2" is looked up for the receiving branch (d_branch_no) and becomes the
            // row sale price.
            var salePrice = getItemPriceBase(itemNos, master.d_branch_no, "2");
            // When no price rows come back, the existing sale prices are left unchanged.
            if (salePrice.Any())
            {
                // First throws InvalidOperationException if some prices were found but one of the
                // row items has none, so every item in the list needs a price row once any does.
                details.ForEach(p => { p.sale_price = salePrice.First(s => s.item_no == p.item_no).price; });
            }
        }

        /// <summary>
        /// 创建快速调货中 生成的审核的DI单据指令
        /// </summary>
        private t_im_sheet_master CreateQuickApproveDIMaster(t_im_sheet_master master, string operId)
        {
            // Builds an in-memory approved master that reuses the source sheet number, branches
            // and time stamp. The approver is the caller and the approval time is the current
            // server time. Nothing is saved here.
            var diMaster = new t_im_sheet_master()
            {
                sheet_no = master.sheet_no,
                branch_no = master.branch_no,
                d_branch_no = master.d_branch_no,
                confirm_man = operId,
                order_man = master.order_man,
                work_date = DateTime.Now,
                time_stamp = master.time_stamp,
                approve_flag = ApproveFlag.Approved
            };

            return diMaster;
        }

        #endregion


        /// <summary>
        /// 生成微订单的发送记录
        /// </summary>
        private void UploadWOrder(t_im_sheet_master master, string operId, string branchNo, ref string error)
        {
            // Marks the micro-order whose number equals master.voucher_no as downloaded, paid and
            // status 1, and records this sheet as its source along with the operator and settling
            // branch. Once IsDownload is '1', QuerySheetNoListForWOrder no longer lists the order.
            string sql = @"UPDATE t_order_bill_weixin SET
IsDownload = '1', paystatus = '1', status = '1', dealtime = GETDATE(),
source_id = @source_id, modify_oper = @modify_oper, settle_branch = @settle_branch 
WHERE sheet_no = @sheet_no";

            var parms = new SqlParameter[] {
                new SqlParameter("@source_id", SqlDbType.VarChar){ Value = master.sheet_no},
                new SqlParameter("@modify_oper", SqlDbType.VarChar){ Value = operId},
                new SqlParameter("@settle_branch", SqlDbType.VarChar){ Value = branchNo},
                new SqlParameter("@sheet_no", SqlDbType.VarChar){ Value = master.voucher_no}
        };

            // The statement runs directly against the database, outside any entity tracking in
            // Repository.
            Repository.Database.ExecuteSqlCommand(sql, parms);
        }

        #endregion

        /// <summary>
        /// 根据主表实体 和 单据Id 获取主表DTO
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        protected override DOMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            DOMasterDTO mstDTO = new DOMasterDTO();
            return mstDTO;
        }

        #endregion

        #region 查询指定单据的打印条码数据
        /// <summary>
        /// 生成商品条码导出的文件名
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public override string GenerateItemBarcodeExportFileName(string sheetNo)
        {
            // Prefixes the base file name with the sheet type label, so exports from this screen
            // are told apart from other sheet types.
            string fileName= base.GenerateItemBarcodeExportFileName(sheetNo);
            fileName = "直调出库" + fileName;
            return fileName;
        }
        #endregion

        #region 查询价格权限或库存权限
        /// <summary>
        /// 更新引用信息中的 价格
        /// </summary>
        /// <param name="obj"></param>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // A missing key yields an empty branch number rather than an exception. The same holds
            // for dBranchNo below.
            string branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            string dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            // The scheme price is looked up for this single item with the receiving branch passed
            // first, then the out branch, then the login branch.
            var priceLst = GetSchemePrice(new List<string>() { obj.item_no }, dBranchNo, branchNo, loginBranchNo);
            // The retail price (type "2") comes from the login branch, not from either branch on
            // the sheet.
            var salePriceLst = getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo, "2");
            // When a lookup returns several rows, only the first is used. When it returns none,
            // the existing value on obj is kept.
            if (priceLst.Any())
            {
                obj.scheme_price = priceLst.First().price;
            }
            if (salePriceLst.Any())
            {
                obj.sale_price = salePriceLst.First().price;
            }
            
        }

        /// <summary>
        /// 更新引用信息中 库存数据
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="loginBranchNo"></param>
        /// <param name="queryParams"></param>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // Missing keys give empty strings, and those are passed to the stock lookups as they
            // are.
            string branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            string dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";

            // stock_qty holds the receiving branch's stock and other_stock holds the out branch's
            // stock.
            obj.stock_qty = getBranchStockQty(obj.item_no, dBranchNo);
            obj.other_stock = getBranchStockQty(obj.item_no, branchNo);

            // When another store's stock is being shown, entries belonging to the receiving branch
            // are removed. The match is by prefix, so with dBranchNo "01" the branches "0101" and
            // "012" are both dropped.
            if ((!string.IsNullOrWhiteSpace(dBranchNo)) && obj.isOtherStore)
            {
                obj.StoreStock = obj.StoreStock.Where(p => !p.branch_no.StartsWith(dBranchNo)).ToList();
            }
        }
        #endregion

        #region 微订单引用
        /// <summary>
        /// 引用来源单据的明细
        /// </summary>
        public List<DODetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, string branchNo, string dBranchNo, string curBranchNo)
        {
            // voucherNo, sheetType, branchNo and dBranchNo are required. curBranchNo is not
            // checked here.
            if (string.IsNullOrEmpty(voucherNo))
            {
                throw new ArgumentNullException("voucherNo");
            }
            if (string.IsNullOrEmpty(sheetType))
            {
                throw new ArgumentNullException("sheetType");
            }
            if (string.IsNullOrEmpty(branchNo))
            {
                throw new ArgumentNullException("branchNo");
            }
            if (string.IsNullOrEmpty(dBranchNo))
            {
                throw new ArgumentNullException("dBranchNo");
            }

            // Any sheet type other than "WORD" returns an empty list without touching the
            // database.
            List<DODetailDTO> detailList = new List<DODetailDTO>();
            if (sheetType == "WORD")
            {
                // The out branch is passed as the warehouse, so cost and storage place come from
                // the branch the goods leave.
                detailList = GetDetailDTOFromWOrder(voucherNo, branchNo, dBranchNo, curBranchNo, branchNo);
            }
            return detailList;
        }

        /// <summary>
        /// 根据微订单生成直调出库明细
        /// </summary>
        private List<DODetailDTO> GetDetailDTOFromWOrder(string sheetNo, string fromBranchNo, string toBranchNo, string loginBranchNo, string whNo)
        {
            // The order line's item_no is joined to item_barcode, so micro-order lines are keyed
            // by barcode. Item, colour, size, class, brand, supplier, fabric and lining data hang
            // off that barcode. Cost comes from the warehouse branch stock, and the storage place
            // is the lowest place_no stocked for the barcode in that warehouse, so each line stays
            // a single row. Rows keep the order's flow_id sequence.
            string sql = @"SELECT a.price AS sale_price, a.real_qty,
c.item_no, c.item_name, c.item_subno, c.item_size, c.unit_no, c.item_rem, c.item_supcust, c.purchase_spec, c.purchase_tax,
c.stock_type, c.valid_days, c.product_area, c.item_picture, c.fabric_no, c.lining_no, c.price AS item_price,
c.pro_code1, c.pro_code2, c.pro_code3, c.pro_code4, c.pro_code5, c.pro_code6,
b.item_barcode, b.color_id, b.size_id, d.color_name, e.size_name, f.item_clsname, g.item_brandname, h.sup_name, i.fabric_name, j.lining_name,
k.avg_cost, m.place_no, n.place_name
FROM t_order_bill_weixin a WITH(NOLOCK)
INNER JOIN t_bd_item_barcode b WITH(NOLOCK) ON a.item_no = b.item_barcode
INNER JOIN t_bd_item_info c WITH(NOLOCK) ON b.item_no = c.item_no
LEFT JOIN t_bd_color_code d WITH(NOLOCK) ON b.color_id = d.color_id
LEFT JOIN t_bd_size_code e WITH(NOLOCK) ON b.size_id = e.size_id
LEFT JOIN t_bd_item_cls f WITH(NOLOCK) ON c.item_clsno = f.item_clsno
LEFT JOIN t_bd_item_brand g WITH(NOLOCK) ON c.item_brand = g.item_brand
LEFT JOIN t_bd_supcust_info h WITH(NOLOCK) ON c.main_supcust = h.supcust_no AND h.supcust_flag = 'S'
LEFT JOIN t_bd_fabric_code i WITH(NOLOCK) ON c.fabric_no = i.fabric_id
LEFT JOIN t_bd_lining_code j WITH(NOLOCK) ON c.lining_no = j.lining_id
LEFT JOIN t_im_branch_stock k WITH(NOLOCK) ON c.item_no = k.item_no AND k.branch_no = @wh_no
LEFT JOIN (
  SELECT item_barcode, MIN(place_no) AS place_no
  FROM t_im_stock_target WITH(NOLOCK)
  WHERE branch_no = @wh_no
  GROUP BY item_barcode
) m ON b.item_barcode = m.item_barcode
LEFT JOIN t_bd_item_place n WITH(NOLOCK) ON m.place_no = n.place_no
WHERE a.sheet_no = @sheet_no
ORDER BY a.flow_id";

            // Both values are bound as parameters; only the fixed statement text is sent as SQL.
            var parms = new SqlParameter[] {
                new SqlParameter("@sheet_no", SqlDbType.VarChar){ Value = sheetNo},
                new SqlParameter("@wh_no", SqlDbType.VarChar){ Value = whNo}
            };

            List<DODetailDTO> detailList = new List<DODetailDTO>();
            // Row numbers are reassigned from 1 in query order; the micro-order's own numbering is
            // not carried over.
            int rowId = 1;
            using (DataTable table = Repository.Database.SqlQueryForDatatable(sql, CommandType.Text, parms))
            {
                // An order with no matching lines, or with lines whose barcode is unknown (the
                // inner joins drop those), yields an empty list.
                if (table == null || table.Rows.Count == 0)
                {
                    return detailList;
                }
                foreach (DataRow row in table.Rows)
                {
                    var detail = new DODetailDTO();
                    detail.row_id = rowId++;
                    // Text columns are trimmed, and database nulls turn into empty strings through
                    // ToString.
                    detail.item_no = row["item_no"].ToString().Trim();
                    detail.item_name = row["item_name"].ToString().Trim();
                    detail.item_size = row["item_size"].ToString().Trim();
                    detail.unit_no = row["unit_no"].ToString().Trim();
                    detail.item_subno = row["item_subno"].ToString().Trim();
                    detail.item_rem = row["item_rem"].ToString().Trim();
                    detail.item_supcust = row["item_supcust"].ToString().Trim();
                    // Numeric columns go through SIConverter.TryDec, so nulls and unparsable
                    // values do not throw here.
                    detail.item_price = SIConverter.TryDec(row["item_price"]);
                    detail.spec = SIConverter.TryDec(row["purchase_spec"]);
                    detail.stock_type = row["stock_type"].ToString().Trim();
                    detail.valid_days = SIConverter.TryDec(row["valid_days"]);
                    detail.product_area = row["product_area"].ToString().Trim();
                    detail.item_picture = row["item_picture"].ToString().Trim();
                    detail.fabric_no = row["fabric_no"].ToString().Trim();
                    detail.lining_no = row["lining_no"].ToString().Trim();
                    detail.pro_code1 = row["pro_code1"].ToString().Trim();
                    detail.pro_code2 = row["pro_code2"].ToString().Trim();
                    detail.pro_code3 = row["pro_code3"].ToString().Trim();
                    detail.pro_code4 = row["pro_code4"].ToString().Trim();
                    detail.pro_code5 = row["pro_code5"].ToString().Trim();
                    detail.pro_code6 = row["pro_code6"].ToString().Trim();
                    detail.tax = SIConverter.TryDec(row["purchase_tax"]);
                    detail.memo = string.Empty;
                    detail.item_barcode = row["item_barcode"].ToString().Trim();
                    detail.color_id = row["color_id"].ToString().Trim();
                    detail.size_id = row["size_id"].ToString().Trim();
                    detail.color_name = row["color_name"].ToString().Trim();
                    detail.size_name = row["size_name"].ToString().Trim();
                    detail.sup_name = row["sup_name"].ToString().Trim();
                    detail.item_clsname = row["item_clsname"].ToString().Trim();
                    detail.item_brandname = row["item_brandname"].ToString().Trim();
                    detail.fabric_name = row["fabric_name"].ToString().Trim();
                    detail.lining_name = row["lining_name"].ToString().Trim();
                    detail.place_no = row["place_no"].ToString().Trim();
                    detail.place_name = row["place_name"].ToString().Trim();
                    detail.cost_price = SIConverter.TryDec(row["avg_cost"]);
                    // The sale price is the price recorded on the micro-order line, not a branch
                    // retail price.
                    detail.sale_price = SIConverter.TryDec(row["sale_price"]);
                    detail.real_qty = SIConverter.TryDec(row["real_qty"]);
                    // sub_amt is computed from detail.price, which this mapping does not set.
                    detail.sub_amt = detail.price * detail.real_qty;
                    detailList.Add(detail);
                }
            }
            return detailList;
        }

        /// <summary>
        /// 查询可引用的微订单列表
        /// </summary>
        public List<object> QuerySheetNoListForWOrder(string curBranchNo, string query, string sort, bool isASC, int? pageIndex, int? pageSize, out int total)
        {
            // With paging, a count query runs first, then a paged data query. Both apply the same
            // filters: the order is not downloaded, its status is null, 0 or 3, its branch starts
            // with curBranchNo, and no sheet master has it as voucher_no.
            List<object> result = new List<object>();
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append(@"SELECT COUNT(1)
FROM t_order_bill_weixin a WITH(NOLOCK)
WHERE a.IsDownload = '0'
AND ISNULL(a.status, 0) IN (0, 3)
AND a.branch_no LIKE @branch_no
AND NOT EXISTS (
  SELECT 1 FROM t_im_sheet_master m WITH(NOLOCK)
  WHERE m.voucher_no = a.sheet_no
)
");
            if (!string.IsNullOrEmpty(query))
            {
                // The search term is matched as a substring against order number, customer name
                // and phone.
                sbSql.Append("AND (a.sheet_no LIKE @con OR a.orderman LIKE @con OR a.ordertel LIKE @con) ");
            }
            else
            {
                // A null query becomes empty, so the parameter below becomes "%%". The parameter
                // is always supplied, even when the filter is not appended.
                query = string.Empty;
            }

            total = 0;
            // The count runs only when both paging values are given. Otherwise total stays 0 and
            // every matching row is returned.
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                total = Repository.Database.SqlQuery<int>(sbSql.ToString(),
                    new SqlParameter("@branch_no", curBranchNo + "%"),
                    new SqlParameter("@con", "%" + query + "%")).First();
                // An empty count skips the data query entirely.
                if (total == 0)
                {
                    return result;
                }
            }

            sbSql.Clear();
            // Row numbers are assigned in sheet_no order, and pay type and pay status codes are
            // turned into display text inside the query.
            sbSql.Append(@"SELECT *
FROM (
  SELECT ROW_NUMBER() OVER(ORDER BY a.sheet_no ASC) AS rn,
  a.sheet_no, a.orderman, a.ordertel, a.oper_date, a.send_address, a.memo, a.branch_no, b.branch_name,
  CASE a.pay_type
    WHEN '0' THEN '线下支付'
    WHEN '1' THEN '储值卡支付'
    WHEN '2' THEN '微信支付'
    ELSE ''
  END AS pay_type,
  CASE a.paystatus
    WHEN '0' THEN '未支付'
    WHEN '1' THEN '已支付'
    ELSE ''
  END AS paystatus
  FROM t_order_bill_weixin a WITH(NOLOCK)
  LEFT JOIN t_bd_branch_info b WITH(NOLOCK) ON a.branch_no = b.branch_no
  WHERE a.IsDownload = '0'
  AND ISNULL(a.status, 0) IN (0, 3)
  AND a.branch_no LIKE @branch_no
  AND NOT EXISTS (
    SELECT 1 FROM t_im_sheet_master m WITH(NOLOCK)
    WHERE m.voucher_no = a.sheet_no
  )
");
            if (!string.IsNullOrEmpty(query))
            {
                sbSql.Append("AND (a.sheet_no LIKE @con OR a.orderman LIKE @con OR a.ordertel LIKE @con) ");
            }
            sbSql.Append(") t ");
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // Pages are cut on that sheet_no row number. With pageIndex 2 and pageSize 20,
                // rows 21 to 40 are returned. pageIndex is treated as 1-based here.
                sbSql.AppendFormat("WHERE t.rn > {0} AND t.rn <= {1} ", (pageIndex.Value - 1) * pageSize.Value, pageIndex.Value * pageSize.Value);
            }

            //排序字段只允许结果集中的列
            var sortFields = new[] { "rn", "sheet_no", "orderman", "ordertel", "oper_date", "send_address", "memo", "branch_no", "branch_name", "pay_type", "paystatus" };
            // Only listed result columns may be spliced into ORDER BY. Any other value falls back
            // to newest oper_date first. The sort applies to the rows already chosen for the page,
            // not to the page selection.
            if (!string.IsNullOrEmpty(sort) && sortFields.Contains(sort))
            {
                sbSql.AppendFormat("ORDER BY t.{0} {1}", sort, isASC ? "ASC" : "DESC");
            }
            else
            {
                sbSql.Append("ORDER BY oper_date DESC");
            }

            var parms = new SqlParameter[] {
                new SqlParameter("@branch_no", curBranchNo + "%"),
                new SqlParameter("@con", "%" + query + "%")
            };

            // Both parameters are bound again because the builder was cleared and a new command is
            // sent.
            using (DataTable table = Repository.Database.SqlQueryForDatatable(sbSql.ToString(), CommandType.Text, parms))
            {
                if (table == null || table.Rows.Count == 0)
                {
                    return result;
                }
                // Rows are added once per order number. If the branch join repeats an order, only
                // the first row appears in the result.
                List<string> sheetNos = new List<string>();
                foreach (DataRow row in table.Rows)
                {
                    string sheetNo = row["sheet_no"].ToString().Trim();
                    if (!sheetNos.Contains(sheetNo))
                    {
                        // Each row is returned as an anonymous object with a fixed sheet_type
                        // label, so the caller gets a ready-made list entry.
                        result.Add(new
                        {
                            sheet_no = sheetNo,
                            orderman = row["orderman"].ToString().Trim(),
                            ordertel = row["ordertel"].ToString().Trim(),
                            oper_date = row["oper_date"],
                            send_address = row["send_address"].ToString().Trim(),
                            sheet_type = "引用微订单",
                            branch_no = row["branch_no"].ToString().Trim(),
                            branch_name = row["branch_name"].ToString().Trim(),
                            pay_type = row["pay_type"].ToString().Trim(),
                            paystatus = row["paystatus"].ToString().Trim()
                        });
                        sheetNos.Add(sheetNo);
                    }
                }
            }
            return result;
        }
        #endregion

        #region POS打印单据实现80
        #endregion

        #region 蓝牙打印
        /// <summary>
        /// 生成蓝牙打印的内容 -- 主要计算各个 金额 数量
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        public override string CreateBluetoothPrintContent(DOMasterDTO master, List<DODetailDTO> details)
        {
            // The printout is built as a byte list from helper-made fragments: a title, a header
            // block between dash lines, two-column item rows, a total and signature spaces.
            List<byte> content = new List<byte>();
            BluetoothPrintHelper help = new BluetoothPrintHelper();
            content.AddRange(help.GetText("直调出库单\n"));
            StringBuilder sb = new StringBuilder();
            sb.Append(help.DashLine);
            sb.Append("No:" + master.sheet_no + "\n");
            // branch_name and d_branch_name must be non-null, because Trim is called on them
            // directly.
            sb.Append("调出:" + master.branch_name.Trim() + "\n");
            sb.Append("调入:" + master.d_branch_name.Trim() + "\n");
            // A missing approval time prints as an empty value rather than failing.
            sb.Append("审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "\n");
            sb.Append("审核人:" + master.confirm_manName + "\n");
            sb.Append("制单人:" + master.oper_name + "\n");
            sb.Append(help.DashLine);
            content.AddRange(help.GetText(sb.ToString()));

            /************一行一行的打印*************/
            decimal qtytotal = 0;
            // Each item takes two printed lines: item number and name on one line, then the
            // quantity right-hand with two decimals.
            content.AddRange(help.GetTwoColumn("款号/品名", "数量\n"));
            foreach (var det in details)
            {
                content.AddRange(help.GetText(det.item_no.Trim() + "/" + det.item_name + "\n"));
                // A null real_qty converts to 0, so blank rows print 0.00 and add nothing to the
                // total.
                content.AddRange(help.GetTwoColumn("", Convert.ToDecimal(det.real_qty).ToString("0.00") + "\n"));
                // The total adds each quantity rounded to 2 decimals, the same value that is
                // printed. Quantities 1.005 and 2 give 3.00 on the total line rather than 3.005.
                qtytotal += Math.Round(Convert.ToDecimal(det.real_qty), 2);
            }
            content.AddRange(help.GetText(help.DashLine));

            content.AddRange(help.GetTwoColumn("合计:", qtytotal.ToString() + "\n"));
            content.AddRange(help.GetText("备注:" + master.memo + "\n"));

            // The trailing blank lines leave room for handwritten signatures.
            content.AddRange(help.GetText("取货人签名:\n\n\n\n"));
            content.AddRange(help.GetText("收货人签名:\n\n\n\n"));

            // The assembled bytes are read back as UTF-8 text, so the caller receives a string and
            // not raw printer bytes.
            string result = System.Text.Encoding.UTF8.GetString(content.ToArray());
            return result;
        }
        #endregion
        #region 直调参数
        /// <summary>
        /// 单据允许下划区域
        /// </summary>
        public bool TransApprArea
        {
            get
            {
                // Whether the sheet may be passed down to an area, as read from the
                // direct-transfer settings.
                return _doSetSrv.TransApprArea();
            }
        }
        /// <summary>
        /// 单据允许发起调拨HQ
        /// </summary>
        public bool TransApprHQ
        {
            get
            {
                return _doSetSrv.TransApprHQ();
            }
        }

        /// <summary>
        /// 自动发送DI指令
        /// </summary>
        public bool DcmInOut
        {
            get
            {
                // Whether an inbound instruction is sent automatically, as read from the
                // direct-transfer settings.
                return _doSetSrv.DcmInOut();
            }
        }

        /// <summary>
        /// 快速调货
        /// </summary>
        public bool DcmFastIn
        {
            get
            {
                // Whether fast transfer is enabled. The quick box and quick-approve helpers in
                // this class serve that mode.
                return _doSetSrv.DcmFastIn();
            }
        }

        /// <summary>
        /// 单据允许发送打开调拨口
        /// </summary>
        public bool TransOutBySend
        {
            get
            {
                return _doSetSrv.TransOutBySend();
            }
        }

        /// <summary>
        /// 单据审核控制调拨发送单打开调拨口
        /// </summary>
        public bool TransOutBySheet
        {
            get
            {
                return _doSetSrv.TransOutBySheet();
            }
        }

        /// <summary>
        /// 调拨发送单打开调拨口类型
        /// </summary>
        public bool TransOutType
        {
            get
            {
                return _doSetSrv.TransOutType();
            }
        }
        /// <summary>
        /// 无零售价提示
        /// </summary>
        public bool NoPriceWarning
        {
            get
            {
                return _doSetSrv.NoPriceWarning();
            }
        }
        /// <summary>
        /// 用户参数：审核时显示应收或应退提示信息
        /// </summary>
        public bool IsShowRecpayMsg
        {
            get
            {
                // Read from the system settings rather than the direct-transfer settings. The
                // value is on only when it is "1", and the default is "0".
                return this.sysSetSrv.GetSystemValByVarId("IsShowRecpayMsg", "0") == "1";
            }
        }

        /// <summary>
        /// 是否自动计算价格
        /// </summary>
        public bool AutoCalcPrice
        {
            get
            {
                return _doSetSrv.AutoCalcPrice();
            }
        }

        /// <summary>
        /// 单据终止
        /// </summary>
        public bool DOCanStopSheet
        {
            get
            {
                return _doSetSrv.DOCanStopSheet();
            }
        }

        /// <summary>
        /// 忽略商品波次
        /// </summary>
        public bool IgnoreItemBatch
        {
            get
            {
                return _doSetSrv.IgnoreItemBatch();
            }
        }
        #endregion
        #region 制单的方法

        #region 获取有效的单据明细

        #endregion

        #region CheckItemIsValid
        /// <summary>
        /// 校验商品是否合法
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            // The checks run in order and stop at the first failure, which also sets msg. The
            // status must be "1".
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }

            // An item must manage stock ("1") or be a combined item with combine_sta "1" or "P".
            // An item that neither manages stock nor is combined is rejected.
            if (item.item_stock != "1" && item.combine_sta != "1" && item.combine_sta != "P")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }

            // A sale flag of "2" blocks the item from any use, whatever the earlier checks gave.
            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }
        #endregion
        #region 创建查询属性(字段)
        /// <summary>
        /// 创建查询属性(字段)
        /// </summary>
        protected override string CreateDetailDTOOrderBy(string order, bool asc)
        {
            // Builds the ORDER BY clause used by the detail SQL. Known client column names map to
            // the table alias holding them, so "item_barcode" with asc false gives "order by
            // barcode.item_barcode desc".
            string orderByStr = String.Empty;
            string orderFieldStr = String.Empty;
            // A null or empty order becomes "row_id", so the branch below always runs.
            order = string.IsNullOrEmpty(order) ? "row_id" : order;
            if (!string.IsNullOrEmpty(order))
            {
                switch (order)
                {
                    case "row_id":
                    // Size-group sorting falls back to row order.
                    case "size_group":
                        orderFieldStr = "detail.row_id";
                        break;
                    case "flow_id":
                        orderFieldStr = "detail.flow_id";
                        break;
                    case "sheet_no":
                        orderFieldStr = "detail.sheet_no";
                        break;
                    case "item_no":
                        orderFieldStr = "detail.item_no";
                        break;
                    case "item_barcode":
                        orderFieldStr = "barcode.item_barcode";
                        break;
                    case "item_clsname":
                        orderFieldStr = "cls.item_clsname";
                        break;
                    case "item_brandname":
                        orderFieldStr = "brand.item_brandname";
                        break;
                    case "color_id":
                        orderFieldStr = "barcode.color_id";
                        break;
                    case "size_id":
                        orderFieldStr = "barcode.size_id";
                        break;
                    default:
                        //只允许字段名，避免字符注入
                        orderFieldStr = Regex.IsMatch(order, @"^[A-Za-z0-9_\.]+$") ? order : "detail.row_id";
                        break;
                }
            }
            orderByStr = string.Format("order by {0} {1}", orderFieldStr, asc ? "asc" : "desc");
            return orderByStr;
        }
        #endregion

        #region 将商品转换成模型
        /// <summary>
        /// 将商品转换成模型
        /// </summary>
        protected override List<DOItemDTO> Convert2ItemDTO2(DistinctInnerItemInfo item, List<InnerItemInfo> items)
        {
            // Expands one item into one DTO per barcode. Item-level fields are copied onto each
            // DTO, while barcode, colour and size come from the barcode row.
            var retList = new List<DOItemDTO>();
            if (items == null || items.Count <= 0)
            {
                // With no barcode list at all, the single-item overload builds the result instead.
                return Convert2ItemDTO2(item);
            }

            // Only barcodes whose item_no matches this item are used. An item without any falls
            // back to the single-item overload.
            var barcodeLst = items.Where(m => m.item_no == item.item_no).ToList();//商品下的条码
            if (barcodeLst == null || barcodeLst.Count <= 0)
            {
                return Convert2ItemDTO2(item);
            }

            // Each DTO copies one barcode row's values into an otherwise identical copy of the
            // item data.
            barcodeLst.ForEach(p =>
                {
                    retList.Add(new DOItemDTO()
                    {
                        item_no = item.item_no,
                        item_name = item.item_name,
                        item_subno = item.item_subno,
                        item_rem = item.item_rem,
                        unit_no = item.unit_no,
                        item_size = item.item_size,
                        spec = item.purchase_spec,
                        base_price = item.base_price,
                        tax = item.sale_tax,
                        sale_price = item.sale_price,
                        pro_code1 = item.pro_code1,
                        pro_code2 = item.pro_code2,
                        pro_code3 = item.pro_code3,
                        pro_code4 = item.pro_code4,
                        pro_code5 = item.pro_code5,
                        pro_code6 = item.pro_code6,
                        stock_type = item.stock_type,
                        stock_qty = item.stock_qty,
                        item_clsno = item.item_clsno,
                        item_brand = item.item_brand,
                        cost_price = item.avg_cost,
                        main_supcust = item.main_supcust,
                        valid_days = item.valid_days,
                        place_no = item.place_no,
                        place_name = item.place_name,
                        price = item.price,

                        item_barcode = p.item_barcode,
                        color_id = p.color_id,
                        color_name = p.color_name,
                        size_id = p.size_id,
                        size_name = p.size_name,
                        item_picture = item.item_picture,
                        item_brandname = item.item_brandname,
                        item_clsname = item.item_clsname,
                        lining_no = item.lining_no,
                        lining_name = item.lining_name,
                        fabric_no = item.fabric_no,
                        fabric_name = item.fabric_name,
                    });
                });

            return retList;
        }
        #endregion

        #region Convert2TDetailDTO
        /// <summary>
        /// Convert2TDetailDTO
        /// </summary>
        protected override DODetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // Starts a detail row with zero quantities and amounts. sup_name is filled from the
            // item's main_supcust code, and price, sale price and cost come from the item's
            // resolved prices.
            var detail = new DODetailDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
                item_size = item.item_size,
                valid_days = item.valid_days,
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
                item_brandname = item.item_brandname,

                large_qty = 0,
                real_qty = 0,

                //组装成表体直调出库专属的其他数据
                sup_name = item.main_supcust,
                item_clsname = item.item_clsname,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
                place_no = item.place_no,
                place_name = item.place_name,
                fabric_name = item.fabric_name,
                lining_name = item.lining_name,
                item_picture = item.item_picture
            };

            return detail;
        }
        #endregion

        #region Convert2TDetailDTO
        /// <summary>
        /// Convert2TDetailDTO
        /// </summary>
        protected override DODetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item, string itemBarcode)
        {
            // Barcode-level variant: the supplied barcode and the item's colour and size go on the
            // row, and sup_name comes from the item's sup_name field instead of the supplier code.
            var detail = new DODetailDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                valid_days = item.valid_days,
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
                base_price = item.base_price,
                real_qty = 0,
                item_brandname = item.item_brandname,

                //组装成表体直调出库专属的其他数据
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
                item_barcode = itemBarcode,

                color_id = item.color_id,
                color_name = item.color_name,
                size_id = item.size_id,
                size_name = item.size_name,
                fabric_no = item.fabric_no,
                lining_no = item.lining_no,

                item_picture = item.item_picture,
                sup_name = item.sup_name
            };

            return detail;
        }
        #endregion
        #endregion

        #region 获取单据明细

        #region 查询明细信息
        /// <summary>
        /// 查询明细信息
        /// </summary>
        public List<DODetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            // The sheet number is required. When paging values are given, pageIndex must be at
            // least 0 and pageSize above 0.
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

            List<DODetailDTO> detailList = new List<DODetailDTO>();
            // The base class reads the stored rows page by page and fills total. The result is
            // then mapped to the DTOs the editing screen uses.
            var details = GetInnerDetails(sheetNo, pageIndex, pageSize, out total);

            //转换为制单界面的明细数据
            var detailDTO = GetDetailDTO(details, branchNo);
            // A null or empty mapping still returns an empty list, never null.
            if (detailDTO != null && detailDTO.Any())
            {
                detailList.AddRange(detailDTO);
            }
            return detailList;
        }
        #endregion

        #region 查询明细信息(带排序)
        /// <summary>
        /// 查询明细信息
        /// </summary>
        public List<DODetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            // Same checks and loading as the unsorted overload. The sort key and direction are
            // passed to the base loader and applied again in memory after mapping.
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

            List<DODetailDTO> detailList = new List<DODetailDTO>();
            var details = GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);

            //转换为制单界面的明细数据
            var detailDTO = GetDetailDTO(details, branchNo);
            if (detailDTO != null && detailDTO.Any())
            {
                detailList.AddRange(detailDTO);
            }

            //排序
            detailList = OrderByDetailDTOList(detailList)(sort)(asc);

            // The list is re-sorted within the page only, so a page boundary is set by the
            // database order, not by this in-memory sort.
            return detailList;
        }
        #endregion
        #region 查询明细信息(带排序)
        /// <summary>
        /// 查询明细信息
        /// </summary>
        public List<DODetailDTO> GetDetailsForDetail(string sheetNo, string branchNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            // Same body as the sorted GetDetails overload: the same checks, the same loading, and
            // the same in-memory re-sort of the page.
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

            List<DODetailDTO> detailList = new List<DODetailDTO>();
            var details = GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);

            //转换为制单界面的明细数据
            var detailDTO = GetDetailDTO(details, branchNo);
            if (detailDTO != null && detailDTO.Any())
            {
                detailList.AddRange(detailDTO);
            }

            //排序
            detailList = OrderByDetailDTOList(detailList)(sort)(asc);

            return detailList;
        }
        #endregion
        #endregion

        #region 获取查询明细的语句GetDetailsSqlString

        /// <summary>
        /// 获取查询明细的语句
        /// </summary>
        protected override string GetDetailsSqlString(Dictionary<string, object> dicParams, string sheetNo, string branchNo, string orderBy)
        {
            // Returns one row per detail line and barcode quantity, with the sheet number bound as
            // @sheetNo. dicParams and branchNo do not change the statement.
            StringBuilder sbSql = new StringBuilder();
            // Quantities come from t_im_sheet_barcode_qty. A line with no barcode rows still
            // appears, with real_qty 0. When the stored sale_price is null or 0, the receiving
            // branch's price is used; vip_price falls back from branch to item. Amounts are
            // rounded to 4 places. tax_amt treats the amount as tax-inclusive: 113 at tax 0.13
            // gives 113 × 0.13 / 1.13 = 13. avg_rate is (sale total − amount) / sale total, with 1
            // as the divisor when the sale total is 0; sale 100 and amount 60 give 0.4. my_stock
            // and other_stock add up barcode stock over every branch whose number starts with the
            // out or the receiving branch. The storage place uses MAX(place_no) so each line joins
            // a single place.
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
		                --detail.sale_price,
                        ( CASE WHEN ISNULL(detail.sale_price, 0.00) = 0.00
                               THEN ISNULL(branchPrice.sale_price, 0.00)
                               ELSE detail.sale_price
                          END ) AS sale_price ,
		                (CASE when ISNULL(branchPrice.vip_price,0.00) = 0.00 THEN ISNULL(bd.vip_price,0.00) ELSE branchPrice.vip_price end) AS vip_price,
		                master.branch_no,
		                master.d_branch_no,
		                bd.stock_type,
		                round(ISNULL(detail.valid_price,0.00) * ISNULL(barcodeQty.qty,0.00),4) AS sub_amt,	
		                detail.tax,
		                detail.valid_price AS price,
		                bd.valid_days,
		                isnull((SELECT SUM(stock_qty) FROM t_im_barcode_stock stock WHERE stock.branch_no LIKE RTRIM(master.branch_no) + '%' AND stock.item_barcode = barcode.item_barcode),0.00) AS my_stock,
		                isnull((SELECT SUM(stock_qty) FROM t_im_barcode_stock stock WHERE stock.branch_no LIKE RTRIM(master.d_branch_no) + '%' AND stock.item_barcode = barcode.item_barcode),0.00) AS other_stock,
		                bd.product_area,
		                isnull(target.place_no,'') as place_no,
		                isnull(place.place_name,'') as place_name,
		                branchPrice.base_price,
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
		                lining.lining_name,
		                bd.fabric_no,
		                fabric.fabric_name,
		                bd.item_picture,
		                --(detail.sale_price * isnull(barcodeQty.qty,0.00)) AS sale_total,
                        round(( ( CASE WHEN ISNULL(detail.sale_price, 0.00) = 0.00
                                 THEN ISNULL(branchPrice.sale_price, 0.00)
                                 ELSE detail.sale_price
                            END ) ) * ISNULL(barcodeQty.qty, 0.00),4) AS sale_total ,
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
                LEFT JOIN t_pc_branch_price branchPrice ON detail.item_no = branchPrice.item_no AND master.d_branch_no = branchPrice.branch_no
                LEFT JOIN t_bd_item_cls cls ON bd.item_clsno = cls.item_clsno
                LEFT JOIN t_bd_item_brand brand ON bd.item_brand = brand.item_brand
                LEFT JOIN t_bd_supcust_info sup ON bd.main_supcust = sup.supcust_no
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S1') S1 ON BD.pro_code1 = S1.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S2') S2 ON BD.pro_code2 = S2.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S3') S3 ON BD.pro_code3 = S3.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S4') S4 ON BD.pro_code4 = S4.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S5') S5 ON BD.pro_code5 = S5.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S6') S6 ON BD.pro_code6 = S6.code_id
                left join (select branch_no,item_no, item_barcode,max(place_no) AS place_no FROM t_im_stock_target GROUP BY branch_no,item_no, item_barcode) as target on master.branch_no = target.branch_no and detail.item_no = target.item_no and barcodeQty.item_barcode = target.item_barcode --只取其中一条
                left join t_bd_item_place place on target.place_no=place.place_no
			");
            // The caller's clause, usually from CreateDetailDTOOrderBy, is appended as given.
            // Without one, rows follow row_id.
            if (!string.IsNullOrEmpty(orderBy))
            {
                sbSql.Append(orderBy);
            }
            else
            {
                sbSql.Append(" ORDER BY detail.row_id");
            }
            return sbSql.ToString();
        }
        #endregion


        #region Convert2ItemDTO_New
        /// <summary>
        /// 转换为商品模型
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        private List<DOItemDTO> Convert2ItemDTO_New(List<DOItemDTO> items)
        {
            // Copies each item into a new DTO. spec is taken from purchase_spec, and sup_name
            // falls back to the supplier code when no name is set.
            var returnObj = items.Select(item => new DOItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
                spec = item.purchase_spec,
                tax = item.tax,
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                valid_days = item.valid_days,
                price = item.price,
                cost_price = item.cost_price,
                sale_price = item.sale_price,
                sup_name = item.sup_name ?? item.main_supcust,
                item_clsname = item.item_clsname,
                item_clsno = item.item_clsno,
                item_brandname = item.item_brandname,
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name,

                //扩展属性
                item_barcode = item.item_barcode,
                color_id = item.color_id,
                color_name = item.color_name,
                size_id = item.size_id,
                size_name = item.size_name,
                item_picture = item.item_picture,
                fabric_no = item.fabric_no,
                lining_no = item.lining_no,
                combine_sta = item.combine_sta,
                fabric_name = item.fabric_name,
                lining_name = item.lining_name,
                product_area = item.product_area
            });
            return returnObj.ToList();
        }
        #endregion

        #region 商品查询的额外条件
        /// <summary>
        /// 商品查询的额外条件：排除停用及淘汰商品
        /// </summary>
        public override string GetExtraWhereSQL(Dictionary<string, object> dicQueryParams)
        {
            // The fragment starts with "and" and uses the aliases ii and bp, so it must be
            // appended to a base item query that already has a WHERE clause and those aliases. It
            // leaves out items with status '0' and items with sale flag '2'.
            string extraWhere = " and ii.status != '0' and bp.sale_flag != '2'";
            return extraWhere;
        }
        #endregion


        /// <summary>
        /// Fills the purchase price and sale price of an item picked on the editing screen. Missing
        /// branch keys become empty strings.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            // The scheme price is looked up for the out branch first, then the receiving branch
            // and the current branch. Only the first row returned is used.
            var priceLst = GetSchemePrice(new List<string>() { item.item_no }, branchNo, dBranchNo, curBranchNo);
            // The retail price (type "2") is read for the stock branch the caller passes in.
            var salePriceLst = getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");
            if (priceLst.Any())
            {
                item.price = priceLst.First().price;
            }
            if (salePriceLst.Any())
            {
                item.sale_price = salePriceLst.First().price;
            }
        }


        #region 制单回车过滤方案的方法
        #endregion

        #region    制单扫描条码过滤方案方 商品
        /// <summary>
        /// Scanning a barcode uses the same base filter as picking from the list, so both paths
        /// accept the same items.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion
        #region 制单选择商品后 筛选方案的方法
        /// <summary>
        /// Items picked from the selection list are filtered by the same base expressions as
        /// scanned barcodes.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<System.Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion

        #region  制单导入数据过滤 方案的方共
        #endregion

        #region 基础过滤条件
        #endregion

        #region BuildDetailModel
        /// <summary>
        /// 构建 表体模型
        /// </summary>
        /// <param name="detailDTO">表体实体</param>
        /// <param name="dicParams">额外参数集</param>
        /// <returns>单据明细对象</returns> 
        public override t_im_sheet_detail BuildDetailModel(DODetailDTO detailDTO, Dictionary<string, object> dicParams)
        {
            // Maps an edited row back to a stored detail. A null price becomes 0 in valid_price,
            // and the row number is cast to int.
            return new t_im_sheet_detail()
            {
                sheet_no = detailDTO.sheet_no,
                row_id = (int)detailDTO.row_id,
                item_no = detailDTO.item_no,
                large_qty = detailDTO.large_qty,
                orgi_price = detailDTO.orgi_price,
                valid_price = detailDTO.price??0.00m,
                real_qty = detailDTO.real_qty,
                sub_amt = detailDTO.sub_amt,
                valid_date = detailDTO.valid_date,
                produce_date = detailDTO.produce_date,
                apprv_price = detailDTO.apprv_price,
                memo = detailDTO.memo,
                sale_price = detailDTO.sale_price,
                tax = detailDTO.tax
            };
        }
        #endregion



        #region 扫描前 校验
        /// <summary>
        /// Before a scan is merged, each row's quantity is replaced by the scanned qty column and
        /// the amount is recomputed from valid_price. qty 3 at valid_price 12.5 gives real_qty 3
        /// and sub_amt 37.5.
        /// </summary>
        protected override void RefreshBarcodeDetailTable(DataTable bdTable)
        {
            for (int i = 0; i < bdTable.Rows.Count; i++)
            {
                var row = bdTable.Rows[i];
                var qty = SIConverter.TryDec(row["real_qty"], 1);
                // TryDec is given 0 as its fallback, so an empty or unparsable qty sets the row
                // quantity and amount to 0.
                var addQty = SIConverter.TryDec(row["qty"], 0);
                var subAmt = SIConverter.TryDec(row["sub_amt"], 0);
                var subTax = SIConverter.TryDec(row["tax"], 0);
                var validPrice = SIConverter.TryDec(row["valid_price"], 0);

                row["real_qty"] = addQty;
                row["sub_amt"] = addQty * validPrice;
            }
        }
        #endregion
        #region 制单修改检测是否变化单据明细
        /// <summary>
        /// 制单修改检测是否变化单据明细
        /// </summary>
        protected override bool CheckSheetDetailChange(t_im_sheet_detail originModel, t_im_sheet_detail model)
        {
            // Stops at the first field that differs. Item, price, quantity, memo and sale price
            // are compared; sub_amt is not, though CreateUpdateDetail copies it.
            if (originModel.item_no != model.item_no) return true;
            if (originModel.valid_price != model.valid_price || (originModel.valid_price == null && model.valid_price != null)) return true;
            if (originModel.real_qty != model.real_qty || (originModel.real_qty == null && model.real_qty != null)) return true;
            if (originModel.memo != model.memo) return true;
            if (originModel.sale_price != model.sale_price || (originModel.sale_price == null && model.sale_price != null)) return true;
            return false;
        }
        #endregion

        #region 制单修改修改实体属性
        /// <summary>
        /// 制单修改修改实体属性
        /// </summary>
        protected override t_im_sheet_detail CreateUpdateDetail(t_im_sheet_detail originModel, t_im_sheet_detail model)
        {
            // Changes are written onto the tracked original entity, which is returned as it is, so
            // the caller saves the same instance.
            originModel.item_no = model.item_no;
            originModel.valid_price = model.valid_price;
            originModel.real_qty = model.real_qty;
            originModel.sub_amt = model.sub_amt;
            originModel.memo = model.memo;
            originModel.sale_price = model.sale_price;
            return originModel;
        }
        #endregion

        #region 快速调货
        /// <summary>
        /// Attaches a box to the sheet that follows this one in the flow, not to this sheet. Every
        /// failure sets error, writes a log entry and returns false.
        /// </summary>
        public bool CreateSheetBox(string sheetNo, int boxId, string box, string operId, string branchNo, out string error)
        {
            error = null;
            if (string.IsNullOrEmpty(sheetNo))
            {
                error = string.Format(Message.ArgNull, "单据编号");
                LogerFactory.CreateLog().Error(new Exception(error), error);
                return false;
            }
            var master = Repository.GetByKey<t_im_sheet_master>(sheetNo);
            if (master == null)
            {
                error = string.Format(Message.SheetNoNotExist, sheetNo);
                LogerFactory.CreateLog().Error(new Exception(error), error);
                return false;
            }
            // A sheet whose order status is OK may not receive boxes.
            if (master.order_status == OrderStatus.OK)
            {
                error = string.Format(Message.SheetNoIsOkDisable, sheetNo);
                LogerFactory.CreateLog().Error(new Exception(error), error);
                return false;
            }
            // 找到单据对应的流向下游单据
            var otherMaster = _sheetLinkInfoSrv.GetChildSheet(sheetNo);

            // The follow-on sheet exists only after this sheet's link has been created, so before
            // that the call fails with an approve-first message.
            if (otherMaster == null)
            {
                error = string.Format("请先审核，找不到指定的订货单,sheetNo:{0}", sheetNo);
                LogerFactory.CreateLog().Error(new Exception(error), error);
                return false;
            }
            // other_sheet_no on the link record is the sheet the box is created on.
            var orgDOSheetNo = otherMaster.other_sheet_no;

            var boxSrv = new BoxService();
            if (!boxSrv.CreateSheetBox(orgDOSheetNo, boxId, box, operId, branchNo, out error))
            {
                LogerFactory.CreateLog().Error(new Exception(error), error);
                return false;
            }
            return true;
        }
        #endregion

        #region 快速调货
        /// <summary>
        /// Fast-transfer variant: the same checks as CreateSheetBox, but the box is created on this
        /// sheet number directly, without looking up a linked sheet.
        /// </summary>
        public bool CreateQuickSheetBox(string sheetNo, int boxId, string box, string operId, string branchNo, out string error)
        {
            error = null;
            if (string.IsNullOrEmpty(sheetNo))
            {
                error = string.Format(Message.ArgNull, "单据编号");
                LogerFactory.CreateLog().Error(new Exception(error), error);
                return false;
            }
            var master = Repository.GetByKey<t_im_sheet_master>(sheetNo);
            if (master == null)
            {
                error = string.Format(Message.SheetNoNotExist, sheetNo);
                LogerFactory.CreateLog().Error(new Exception(error), error);
                return false;
            }
            if (master.order_status == OrderStatus.OK)
            {
                error = string.Format(Message.SheetNoIsOkDisable, sheetNo);
                LogerFactory.CreateLog().Error(new Exception(error), error);
                return false;
            }
            var boxSrv = new BoxService();
            // BoxService fills error on failure, and that message is logged and passed on
            // unchanged.
            if (!boxSrv.CreateSheetBox(sheetNo, boxId, box, operId, branchNo, out error))
            {
                LogerFactory.CreateLog().Error(new Exception(error), error);
                return false;
            }
            return true;
        }



        #endregion

        public bool IgnoreQtyCanLessZero
        {
            get
            {
                // Read from the system settings on every access. Only the value "1" turns the
                // option on, and the default is "0".
                var ignoreC = sysSetSrv.GetSystemValByVarId("ignore_sale_out_can_not_less_zero", "0") == "1";
                return ignoreC;
            }
        }

        #region 作废的方法
        /// <summary>
        /// Builds the single footer row of column totals. Null values count as 0, so rows with
        /// real_qty 2 and null add up to 2.
        /// </summary>
        public List<DODetailDTO> GetFooterDTO(List<DODetailDTO> details, Dictionary<string, object> dicQueryParams)
        {
            List<DODetailDTO> footer = new List<DODetailDTO>();
            if (details != null && details.Any())
            {
                decimal sumQty = 0;
                decimal sumRealQty = 0;
                decimal sumSubAmt = 0;
                decimal sumSaleTotal = 0;
                decimal sumSubTaxAmt = 0;

                foreach (var item in details)
                {
                    sumQty += item.large_qty ?? 0;
                    sumRealQty += item.real_qty ?? 0;
                    sumSubAmt += item.sub_amt ?? 0;
                    sumSaleTotal += item.sale_total ?? 0;
                    sumSubTaxAmt += item.tax_amt ?? 0;
                }

                var totalRow = new DODetailDTO()
                {
                    item_no = "合计：",
                    large_qty = sumQty,
                    real_qty = sumRealQty,
                    sub_amt = sumSubAmt,
                    sale_total = sumSaleTotal,
                    tax_amt = sumSubTaxAmt
                };
                footer.Add(totalRow);
            }
            else
            {
                // A null or empty list still gets a footer row that carries only the total label,
                // so the grid always has one footer line.
                DODetailDTO nullRow = new DODetailDTO() { item_no = "合计：" };
                footer.Add(nullRow);
            }
            return footer;
        }


        #endregion

        #region POS条码测试
        /// <summary>
        /// Returns the sheet as JSON for the POS barcode check. On failure it returns null with a
        /// short message in error.
        /// </summary>
        public string GetPosSheetMsg(string sheetNo, out string error, Dictionary<string, object> queryParams)
        {
            error = null;
            if (string.IsNullOrEmpty(sheetNo))
            {
                error = "未输入单号";
                return null;
            }
            var master = Repository.GetByKey<t_im_sheet_master>(sheetNo);

            if (master == null)
            {
                error = "单据不存在";
                return null;
            }
            // Only approved sheets may be fetched.
            if (!master.approve_flag.Equals(ApproveFlag.Approved))
            {
                error = "此单未审核";
                return null;
            }
            // Sheets with md_flag "1" are turned away, and the message asks for the micro-order
            // barcode instead.
            if (master.md_flag == "1")
            {
                error = "此单为微订单单据，请刷微订单条码";
                return null;
            }
            // queryParams must contain "operId". A missing key throws KeyNotFoundException, and a
            // null value throws on ToString.
            string operId = queryParams["operId"].ToString();
            var model = GetMasterAndDetailsViewModel(sheetNo, operId, "");
            // ToJSON is called with true and serialises the combined master and detail view model
            // that the base class assembles.
            string retVal = model.ToJSON(true);
            return retVal;
        }
        #endregion

    }
}
