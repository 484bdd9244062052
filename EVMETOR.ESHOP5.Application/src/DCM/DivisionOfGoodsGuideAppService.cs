/*
 * Builds a goods-distribution view from approved store requisition sheets, then turns the delivery
 * quantities the user enters into transfer-out sheets. QueryOrderDetails runs one parameterized
 * query for requested quantity and stock per requesting store and barcode. It then pivots those
 * rows into one row per barcode with three columns per store, and appends matching grid column
 * definitions to the user's saved layout. TransferSheet takes the rows posted back as
 * DivisionOfGoodsOrderDTO, groups them by store and item, and adds item master price and tax. It
 * hands one sheet per store to SendGuideBll in a single call. Exceptions in either method are
 * logged and returned as status false with a message.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.MODEL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Xml.Serialization;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 分货向导
    /// </summary>
    public class DivisionOfGoodsGuideAppService : BaseAppService
    {
        /// <summary>
        /// 查询要货明细
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public dynamic QueryOrderDetails(Dictionary<string, JToken> conditions, string currentUserId, string currentBranchNo, string currentBranchTradeType)
        {
            // Any exception, including a missing "branch_no" key in conditions, is logged and
            // returned as status false instead of propagating.
            try
            {
                // 1900-01-01 marks "no bound": dateCondition only adds a comparison for a date
                // whose year is above 1900, so a blank or absent date adds no filter.
                var beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                var endDate = new DateTime(1900, 1, 1, 0, 0, 0);
                List<SqlParameter> parameters = new List<SqlParameter>();

                if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                {
                    var date = conditions["beginDate"].ToObject<DateTime?>();
                    if (date != null) { beginDate = date.Value; }
                }
                parameters.Add(new SqlParameter("@beginDate", beginDate));

                // A blank value leaves the sentinel in place, so only the begin bound (if any) is
                // applied.
                if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                {
                    var date = conditions["endDate"].ToObject<DateTime?>();
                    // Pushes the end bound to 23:59:59 of the chosen day so the <= comparison
                    // still includes sheets stamped later that day, for example at 15:30.
                    if (date != null) { endDate = date.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59); }
                }
                parameters.Add(new SqlParameter("@endDate", endDate));

                // The item number is passed without a wildcard, so LIKE matches it exactly unless
                // the caller supplies wildcards; the "%" default matches every item.
                if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
                {
                    parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim()));
                }
                else
                {
                    parameters.Add(new SqlParameter("@item_no", "%"));
                }

                // A trailing % makes the class filter a prefix match, so "01" also selects class
                // "0102".
                if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
                {
                    parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + '%'));
                }
                else
                {
                    parameters.Add(new SqlParameter("@item_clsno", "%"));
                }

                // isValid true filters on a.valid_date, otherwise on a.oper_date. @beginDate and
                // @endDate are always added as parameters but are only referenced when their bound
                // is set.
                var dateCondition = $"{(beginDate.Year > 1900 ? $" AND a.{(conditions.ContainsKey("isValid") && conditions["isValid"].ToObject<bool>() ? "valid_date" : "oper_date")} >= @beginDate" : string.Empty)} {(endDate.Year > 1900 ? $" AND a.{(conditions.ContainsKey("isValid") && conditions["isValid"].ToObject<bool>() ? "valid_date" : "oper_date")} <= @endDate" : string.Empty)}";

                // The current branch is compared with the first four characters of the sheet's
                // d_branch_no and is also passed to the price function.
                parameters.Add(new SqlParameter("@branch_no", currentBranchNo));
                // branch_no is a pipe-separated list; "0001|0002|" yields @in_branch_no0 and
                // @in_branch_no1, because the trailing empty entry is dropped.
                var branchNos = conditions["branch_no"].ToObject<string>().Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                var branchParameters = branchNos.Select((s, idx) => new SqlParameter($"@in_branch_no{idx}", s)).ToList();
                parameters.AddRange(branchParameters);
                // Joins the parameter names for the IN list; Aggregate without a seed throws on an
                // empty list, which ends in the catch with status false.
                var inBranchNos = branchParameters.Select(bp => bp.ParameterName).Aggregate((s1, s2) => s1 + ", " + s2);


                // The inner query sums barcode quantities per store, item and barcode. It reads
                // approved 'DY' sheets addressed to the current branch, skipping order_status '5'
                // and any sheet already used as voucher_no by an approved 'DO' sheet. Inventory is
                // stock at branches starting with '0000'; BranchInventory is stock at the
                // requesting store. Rows are ordered by store.
                var sql = $@"SELECT t1.*, t9.branch_name, t2.item_name, t2.unit_no, t2.item_size, t2.item_brand, t2.item_clsno, t8.item_clsname, t3.color_id, t3.size_id, t4.color_name, t5.size_name
                , isnull((select sum(isnull(stock_qty,0)) from t_im_barcode_stock where item_barcode = t1.item_barcode AND branch_no LIKE '0000%'),0)  AS Inventory
               ,isnull((select sum(isnull(stock_qty,0)) from t_im_barcode_stock  where item_barcode = t1.item_barcode AND LEFT(branch_no,4) = t1.branch_no),0) AS BranchInventory 
	            FROM ( SELECT a.branch_no,b.item_no, c.item_barcode, SUM(c.qty) AS qty,dbo.fn_get_scheme_price(b.ITEM_NO,left(a.branch_no,4), @branch_no, @branch_no) as valid_price FROM t_pm_sheet_master a LEFT JOIN t_pm_sheet_detail b ON b.sheet_no = a.sheet_no
		            LEFT JOIN t_im_sheet_barcode_qty c ON c.sheet_no = b.sheet_no AND c.item_no = b.item_no
		            WHERE a.trans_no='DY' AND LEFT(a.d_branch_no, 4)=@branch_no			--当前登录机构
		            AND a.approve_flag = '1' AND a.order_status <> '5' 
		            AND a.sheet_no NOT IN(select voucher_no from t_im_sheet_master where voucher_no<>'' and voucher_no is not null and approve_flag='1' and trans_no='DO')
		            AND LEFT(a.branch_no,4) IN({inBranchNos})				--要货门店
		            AND b.item_no LIKE @item_no
		            {dateCondition} 
		            GROUP BY a.branch_no, b.item_no, c.item_barcode			--按门店每个子码的要货量
	            ) AS t1 LEFT JOIN t_bd_item_info t2 ON t2.item_no = t1.item_no LEFT JOIN dbo.t_bd_item_barcode t3 ON t3.item_barcode = t1.item_barcode
	            LEFT JOIN dbo.t_bd_color_code t4 ON t4.color_id = t3.color_id LEFT JOIN dbo.t_bd_size_code t5 ON t5.size_id = t3.size_id
	           -- LEFT JOIN dbo.t_im_barcode_stock t6 ON t6.item_barcode = t1.item_barcode AND t6.branch_no LIKE '0000%'
	            --LEFT JOIN dbo.t_im_barcode_stock t7 ON t7.item_barcode = t1.item_barcode AND LEFT(t7.branch_no,4) = t1.branch_no
	            LEFT JOIN dbo.t_bd_item_cls t8 ON t8.item_clsno = t2.item_clsno LEFT JOIN dbo.t_bd_branch_info t9 ON t9.branch_no = t1.branch_no
	            WHERE t2.item_clsno LIKE @item_clsno
	            ORDER BY t1.branch_no";
                var detailTable = Repository.Database.SqlQueryForDatatable(sql, CommandType.Text, parameters.ToArray());
                // The copy keeps the original per-store rows with qty and BranchInventory.
                // detailTable is deduplicated and loses those columns below, so the fill loop
                // looks up values in this copy.
                DataTable referenceDetailTable = detailTable.Copy();

                GridCommonAppService gridCommonAppService = new GridCommonAppService();
                string flag = "DivisionOfGoodsMaster";
                // Loads the user's saved columns for this grid; the per-store columns are inserted
                // after the Inventory column.
                var fixedGridColumns = gridCommonAppService.LoadGridColumns(flag, currentUserId);//获取已分配的头字段
                var inventoryGridColumn = fixedGridColumns.Where(c => c.@field.Equals("Inventory")).FirstOrDefault();
                // Default position used when no Inventory column with an orderIndex is saved.
                var index = 6;
                if (inventoryGridColumn != null && inventoryGridColumn.orderIndex.HasValue)
                {
                    index = inventoryGridColumn.orderIndex.Value;
                }
                // Distinct store pairs in first-seen order, which follows the SQL ORDER BY
                // branch_no.
                var branches = detailTable.Rows.OfType<DataRow>()
                    .GroupBy(r => new { branch_name = r["branch_name"].ToString(), branch_no = r["branch_no"].ToString() })
                    .Select(g => g.Key).ToList();
                string require_fix = "require_", inventory_fix = "inventory_", delivery_fix = "delivery_";
                foreach (var branch in branches)
                {
                    // Each store gets three columns, such as require_0001, inventory_0001 and
                    // delivery_0001. They stay empty until the fill loop.
                    detailTable.Columns.Add(new DataColumn
                    {
                        ColumnName = $"{require_fix}{branch.branch_no}",
                        Caption = $"{branch.branch_name}要货数量"
                    });
                    detailTable.Columns.Add(new DataColumn
                    {
                        ColumnName = $"{inventory_fix}{branch.branch_no}",
                        Caption = $"{branch.branch_name}库存数量"
                    });
                    detailTable.Columns.Add(new DataColumn
                    {
                        ColumnName = $"{delivery_fix}{branch.branch_no}",
                        Caption = $"{branch.branch_name}配送数量"
                    });


                    // Each added column takes the next orderIndex. Starting from 6 with two
                    // stores, the six new columns get 7 through 12.
                    fixedGridColumns.Add(new GridColumnDTO
                    {
                        checkbox = false,
                        align = "right",
                        editable = false,//新增的数据量不允许编辑
                        @field = $"{require_fix}{branch.branch_no}",
                        title = detailTable.Columns[$"require_{branch.branch_no}"].Caption,
                        flag = flag,
                        formatter = "qtyFs",
                        halign = "center",
                        hidden = false,
                        isPrint = "1",//是否打印
                        sortable = false,
                        styler = "",
                        orderIndex = ++index
                    });
                    fixedGridColumns.Add(new GridColumnDTO
                    {
                        checkbox = false,
                        align = "right",
                        editable = false,//新增的数据量不允许编辑
                        @field = $"{inventory_fix}{branch.branch_no}",
                        title = detailTable.Columns[$"inventory_{branch.branch_no}"].Caption,
                        flag = flag,
                        formatter = "qtyFs",
                        halign = "center",
                        hidden = false,
                        isPrint = "1",//是否打印
                        sortable = false,
                        styler = "",
                        orderIndex = ++index
                    });
                    // Only the delivery column is editable, so it is the quantity the user adjusts
                    // before posting back to TransferSheet.
                    fixedGridColumns.Add(new GridColumnDTO
                    {
                        checkbox = false,
                        align = "right",
                        editable = true,
                        editor = "edBtQtyNumber",
                        @field = $"{delivery_fix}{branch.branch_no}",
                        title = detailTable.Columns[$"delivery_{branch.branch_no}"].Caption,
                        flag = flag,
                        formatter = "qtyFs",
                        halign = "center",
                        hidden = false,
                        isPrint = "1",//是否打印
                        sortable = false,
                        styler = "",
                        orderIndex = ++index
                    });
                }
                // These per-store values now live in the pivot columns, so the per-store source
                // columns are dropped from the displayed table.
                detailTable.Columns.Remove("branch_no");
                detailTable.Columns.Remove("branch_name");
                detailTable.Columns.Remove("qty");
                detailTable.Columns.Remove("BranchInventory");
                detailTable.Columns["Inventory"].Caption = "总部库存";

                // Keeps the first row for each trimmed barcode and marks later rows for the same
                // barcode from other stores as deleted, leaving one row per barcode.
                List<string> imteBarcodes = new List<string>();
                for (int i = 0; i < detailTable.Rows.Count; i++)
                {
                    var item_barcode = detailTable.Rows[i]["item_barcode"].ToString().Trim();
                    if (imteBarcodes.Contains(item_barcode))
                    {
                        detailTable.Rows[i].Delete();
                        continue;
                    }
                    imteBarcodes.Add(item_barcode);
                }
                // Commits the deletions so the fill loop below iterates only the surviving rows.
                detailTable.AcceptChanges();

                //循环补齐明细
                foreach (DataRow r in detailTable.Rows)
                {
                    foreach (var branch in branches)
                    {
                        // Finds this store's original row for the barcode. When the store did not
                        // request it, all three values become 0.
                        var detailRow = referenceDetailTable.Select($"branch_no='{branch.branch_no}' and item_barcode='{r["item_barcode"].ToString()}'").FirstOrDefault();
                        r[$"{require_fix}{branch.branch_no}"] = detailRow == null ? 0 : System.Convert.ToDecimal(detailRow["qty"]);
                        r[$"{inventory_fix}{branch.branch_no}"] = detailRow == null ? 0 : System.Convert.ToDecimal(detailRow["BranchInventory"]);
                        // Delivery starts equal to the requested quantity, and the user edits it
                        // from there.
                        r[$"{delivery_fix}{branch.branch_no}"] = detailRow == null ? 0 : System.Convert.ToDecimal(detailRow["qty"]);
                    }
                }
                // details, gridColumns and branches share the same require_/inventory_/delivery_
                // naming, so the client can match columns to stores.
                dynamic data = new
                {
                    details = detailTable,
                    gridColumns = fixedGridColumns,
                    branches = branches
                };

                return new { status = true, data = data, msg = String.Empty };
            }
            catch (Exception ex)
            {
                EVMETOR.ESHOP5.Common.Logger.Error(ex);
                return new { status = false, msg = ex.Message };
            }
        }

        /// <summary>
        /// 生成直调出库单据
        /// </summary>
        /// <param name="currentBranchNo">当前登录门店</param>
        /// <param name="deliveryStockNo">配货出库仓位</param>
        /// <param name="operId">操作人员</param>
        /// <param name="list">单据列表</param>
        public dynamic TransferSheet(string currentBranchNo, string deliveryStockNo, string operId, List<DivisionOfGoodsOrderDTO> list)
        {
            try
            {
                // One parameter per distinct item_no, with a null key sent as an empty string. An
                // empty list makes Aggregate throw, which ends in the catch.
                var itemParameters = list.GroupBy(x => x.item_no).Select((x, idx) => new SqlParameter($"@item_no{idx}", x.Key ?? string.Empty)).ToArray();
                var inItemNos = itemParameters.Select(ip => ip.ParameterName).Aggregate((s1, s2) => s1 + ", " + s2);
                // Loads sale price and purchase tax for every posted item in one query.
                var itemInfos = Repository.Database
                    .SqlQueryForDatatable($@"SELECT a.item_no, a.sale_price, a.purchase_tax FROM dbo.t_bd_item_info as a WHERE a.item_no IN({inItemNos})", CommandType.Text, itemParameters)
                    .Rows.OfType<DataRow>().Select(r => new
                    {
                        item_no = r["item_no"].ToString().Trim()
                        ,
                        sale_price = r["sale_price"].ToString().ToDecimal()
                        ,
                        tax = r["purchase_tax"].ToString().ToDecimal()
                    }).ToList();

                // One transfer-out sheet is built per requesting store.
                var branchGroupList = list.GroupBy(x => x.branch_no);

                Dictionary<string, List<t_im_sheet_detail>> sheetDetailDic = new Dictionary<string, List<t_im_sheet_detail>>();
                List<string> sheetNos = new List<string>();
                foreach (var branchItem in branchGroupList)
                {
                    // A new "DO" sheet number is taken for each store under the current branch.
                    // The bracketed numbers are collected for the success message.
                    var sheetNo = CommonBLL.GetSheetNo("DO", currentBranchNo);
                    var sheetDetails = new List<t_im_sheet_detail>();
                    sheetNos.Add($"[{sheetNo}]");
                    var itemGroupList = branchItem.GroupBy(y => y.item_no);
                    foreach (var itemItem in itemGroupList)
                    {
                        // Matches item numbers case-insensitively. SingleOrDefault throws if two
                        // master rows differ only by case, which ends in the catch.
                        var item = itemInfos.SingleOrDefault(x => string.Equals(x.item_no, itemItem.Key, StringComparison.CurrentCultureIgnoreCase));
                        if (item == null)
                        {
                            // Returns before InsertOrderDetail runs, so no sheet is written when
                            // any item lacks master data.
                            return new { status = false, msg = $"找不到款号：{itemItem.Key}对应的档案信息" };
                        }
                        // Quantity is summed over the item's barcodes, and price comes from the
                        // item's first row. Barcodes with 3 and 2 at 50 give qty 5 and sub_amt
                        // 250.
                        var qty = itemItem.Sum(x => x.qty);
                        var price = itemItem.FirstOrDefault().valid_price;//售价
                        var subAmt = qty * price;//要货金额
                        sheetDetails.Add(new t_im_sheet_detail
                        {
                            sheet_no = sheetNo,
                            item_no = itemItem.Key,
                            large_qty = qty,
                            real_qty = qty,
                            valid_price = price,
                            sub_amt = subAmt,
                            tax = item.tax,
                            sale_price = item.sale_price,
                            sheet_barcode_qty_details = itemItem.Select(x => new t_im_sheet_barcode_qty
                            {
                                item_no = itemItem.Key,
                                item_barcode = x.item_barcode,
                                qty = x.qty,
                                sheet_no = sheetNo
                            }).ToList()
                        });
                    }
                    // Keyed by requesting store; GroupBy guarantees each key appears once, so Add
                    // cannot meet a duplicate.
                    sheetDetailDic.Add(branchItem.Key, sheetDetails);
                }
                // All stores' sheets go to SendGuideBll in one call, and its boolean result
                // decides status. On success the message joins the numbers, for example "[A],[B]".
                var result = new SendGuideBll().InsertOrderDetail(operId, deliveryStockNo, sheetDetailDic, "分货向导");
                return new { status = result, msg = result ? $"单据生成成功，本次分货产生以下直调出库单：{sheetNos.Aggregate((s1, s2) => s1 + "," + s2)}" : "单据生成失败！" };

            }
            catch (Exception ex)
            {
                EVMETOR.ESHOP5.Common.Logger.Error(ex);
                return new { status = false, msg = $"单据生成失败：{ex.Message}" };
            }
        }
    }

    /// <summary>
    /// One posted row per store and barcode. TransferSheet uses valid_price only from the first row
    /// of each store and item group.
    /// </summary>
    public class DivisionOfGoodsOrderDTO
    {
        public string branch_no { get; set; }
        public string item_barcode { get; set; }
        public string item_no { get; set; }
        public decimal qty { get; set; }
        public decimal valid_price { get; set; }
    }
}
