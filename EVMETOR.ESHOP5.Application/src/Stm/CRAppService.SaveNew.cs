/*
 * Prepares and saves check sheets: it recalculates line totals on detail DTOs, turns item-number
 * type codes into labels, validates quantities, builds barcode rows and inserts a new sheet with
 * its details. SaveNew commits the master row first, then writes the detail and barcode rows. It
 * uses batched parameterized INSERT statements, or a single stored-procedure call with
 * table-valued parameters, chosen by server major version and whether that procedure exists.
 * CheckBarcodeQty rewrites each detail's real_qty from its barcode rows, and SaveNew writes
 * real_qty exactly as given, so a correction only reaches the database if the check runs before
 * the save.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CRAppService : BaseSheetAppService<CRMasterDTO, CRDetailDTO, CROrderDTO,
            t_im_check_master, t_im_check_detail>
    {
        /// <summary>
        /// Null price or quantity counts as 0 and a null spec counts as 1, so large_qty falls back
        /// to the plain quantity. For example, price 12.5 and qty 12 give sale_total 150, and spec
        /// 6 gives large_qty 2.
        /// </summary>
        protected void RefreshScanDetailDTO(CRDetailDTO d)
        {
            d.sale_total = d.sale_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
        }
        /// <summary>
        /// Same arithmetic as RefreshScanDetailDTO, applied to item DTOs instead of sheet details.
        /// </summary>
        protected void RefreshItemDTO(CRItemDTO d)
        {
            d.sale_total = d.sale_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
        }
        /// <summary>
        /// Only sale_total is recomputed here, so large_qty keeps whatever value the imported row
        /// already had.
        /// </summary>
        protected void RefreshImportDetailDTO(CRDetailDTO d)
        {
            d.sale_total = d.sale_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
        }

        /// <summary>
        /// Each known code character is tested with Contains, so input order and repeats do not
        /// matter. Labels always come out in the fixed order of the checks below and unknown
        /// characters are ignored. For example, "A0" and "0AA" both give the normal-item label
        /// followed by the mixed-sale label. Null or empty input returns an empty string.
        /// </summary>
        protected string GetItemNoTypeDesc(string itemNoTypes)
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(itemNoTypes))
            {
                if (itemNoTypes.Contains("0"))
                {
                    sb.Append("普通商品,");
                }
                if (itemNoTypes.Contains("1"))
                {
                    sb.Append("捆绑商品,");
                }
                if (itemNoTypes.Contains("2"))
                {
                    sb.Append("制单拆分,");
                }
                if (itemNoTypes.Contains("3"))
                {
                    sb.Append("制单组合,");
                }
                if (itemNoTypes.Contains("4"))
                {
                    sb.Append("自动转货,");
                }
                if (itemNoTypes.Contains("A"))
                {
                    sb.Append("混售商品,");
                }
                if (itemNoTypes.Contains("P"))
                {
                    sb.Append("自动加工,");
                }
            }
            // Each label is appended with a trailing comma, so only the last one has to be trimmed
            // off.
            if (sb.Length > 0)
            {
                return sb.ToString().TrimEnd(new char[] { ',' });
            }
            return sb.ToString();
        }


        /// <summary>
        /// Stops at the first barcode whose quantity exceeds its order quantity. It puts that item
        /// and barcode in err and returns false. Otherwise it clears err and returns true.
        /// </summary>
        protected virtual bool CheckOverOrderIn(List<CRDetailDTO> detDTOs, ref string err)
        {
            foreach (var item in detDTOs)
            {
                foreach (var b in item.barcode_group)
                {
                    // A null on either side never counts as an overrun.
                    if (b.qty > b.init_qty && b.qty != null && b.init_qty != null)
                    {
                        err = $"单据明细中款号[{item.item_no}]的子码[{b.item_barcode}]的数量超过采购订单子码数量！";
                        return false;
                    }
                }
            }
            err = string.Empty;
            return true;
        }

        /// <summary>
        /// Never rejects anything: it always clears err and returns true, and fixes mismatches in
        /// place instead. For example, barcode rows of 3 and 2 for an item turn a detail real_qty
        /// of 4 into 5. A detail with no matching barcode rows gets 0.
        /// </summary>
        protected virtual bool CheckBarcodeQty(List<t_im_check_detail> details,
            List<t_im_sheet_barcode_qty> barcodeDetails, ref string err)
        {
            foreach (var item in details)
            {
                // Item numbers are compared after trimming, with ordinal, case-sensitive equality.
                IEnumerable<t_im_sheet_barcode_qty> barcodeQuery = barcodeDetails.Where(x => string.Equals(x.item_no.Trim(), item.item_no.Trim()));
                decimal sumQty = barcodeQuery.Sum(x => x.qty ?? 0);
                if (sumQty != item.real_qty.GetValueOrDefault() || item.real_qty == null)
                {
                    item.real_qty = sumQty; //以子码明细的总数为准验收数量
                }
            }
            err = string.Empty;
            return true;
        }

        /// <summary>
        /// When the master has no trans_no, the first two characters of sheet_no are used instead,
        /// so "CR0001" gives "CR". A sheet_no shorter than two characters makes Substring throw.
        /// </summary>
        protected virtual t_im_sheet_barcode_qty CreateBarcodeDetail(t_im_check_master master, BaseBarcodeQtyDTO barcodeQtyDTo)
        {
            t_im_sheet_barcode_qty detail = new t_im_sheet_barcode_qty
            {
                item_barcode = barcodeQtyDTo.item_barcode,
                item_no = barcodeQtyDTo.item_no,
                qty = barcodeQtyDTo.qty,
                sheet_no = master.sheet_no,
                line_no = 0,
                trans_no = master.trans_no ?? master.sheet_no.Substring(0, 2)
            };
            return detail;
        }

        /// <summary>
        /// Entity Framework's SqlQuery maps columns to ItemQtyDetHelper properties by name, so the
        /// selected column names must match them. A null sheet number is sent as an empty string.
        /// </summary>
        protected virtual List<ItemQtyDetHelper> GetDetailsExistItemNos(string sheetNo)
        {
            string exSql = "select flow_id,item_no,real_qty from t_im_check_detail where sheet_no=@sheet_no";
            var details = Repository.Database.SqlQuery<ItemQtyDetHelper>(exSql, new SqlParameter("@sheet_no", sheetNo ?? string.Empty)).ToList();
            return details;
        }

        /// <summary>
        /// Each DTO carries only the sheet and item number. Duplicate item numbers give duplicate
        /// DTOs, and an empty list gives an empty result.
        /// </summary>
        protected virtual List<CRDetailDTO> CreateDeleteDetailDTO(string sheetNo, List<string> delItemNos)
        {
            List<CRDetailDTO> delDtlDTos = new List<CRDetailDTO>();
            foreach (var item in delItemNos)
            {
                CRDetailDTO dto = new CRDetailDTO
                {
                    sheet_no = sheetNo,
                    item_no = item,
                };
                delDtlDTos.Add(dto);
            }
            return delDtlDTos;
        }

        #region 新事务插入单据数据


        /// <summary>
        /// SQL Server matches table-valued parameter columns by position, so this order must keep
        /// matching the type_im_check_detail table type.
        /// </summary>
        private DataTable GetNewDetailTable()
        {
            return new DataTable
            {
                Columns = { "sheet_no", "item_no", "check_date", "in_price", "sale_price", "real_qty", "recheck_qty", "memo", "item_barcode", "row_id", "produce_date", "valid_date", "stock_qty" }
            };
        }
        /// <summary>
        /// Positional like the detail table; this order must match type_im_sheet_barcode_qty.
        /// </summary>
        private DataTable GetNewBarcodeDetailTable()
        {
            return new DataTable
            {
                Columns = { "trans_no", "sheet_no", "line_no", "item_no", "item_barcode", "qty", "qty2", "qty3" }
            };
        }
        /// <summary>
        /// The master is saved before any detail insert. If a later insert throws, the master row
        /// is already written unless a surrounding transaction rolls it back. The method returns
        /// true whenever it finishes and never sets err.
        /// </summary>
        protected virtual bool SaveNew(t_im_check_master master, List<t_im_check_detail> details, List<t_im_sheet_barcode_qty> barcodeDetail, string operId, string branchNo, ref string err)
        {
            Repository.Add(master);
            Repository.Save();

            #region 明细插入
            // Major versions 9 and below take the statement path, because table-valued parameters
            // need SQL Server 10 or later. Newer servers also fall back to it when the procedure
            // is absent.
            string dbVersion = GetDBVerion();
            string[] arrDbVersion = dbVersion.Split('.');
            if (Convert.ToInt32(arrDbVersion[0]) <= 9 || !IsPRExist("pr_insert_im_check_detail"))
            {
                if (details != null && details.Count > 0)
                {
                    #region 数据插入
                    // Statements are grouped into batches so that no single command passes SQL
                    // Server's 2100-parameter limit. Each detail adds 13 parameters, so a batch is
                    // closed once 2000 is reached: after 154 rows, since 154 × 13 = 2002.
                    List<List<string>> strProcedures = new List<List<string>>();
                    List<List<SqlParameter>> paramList = new List<List<SqlParameter>>();
                    List<string> strProcedure = new List<string>();
                    var sqlParams = new List<SqlParameter>();
                    for (int i = 0; i < details.Count; i++)
                    {
                        var item = details[i];
                        //拼接SQL
                        string strSql = GetInsertSQL(i);
                        strProcedure.Add(strSql);
                        sqlParams.Add(new SqlParameter("@sheet_no_" + i.ToString(), item.sheet_no));
                        sqlParams.Add(new SqlParameter("@item_no_" + i.ToString(), item.item_no));
                        sqlParams.Add(new SqlParameter("@check_date_" + i.ToString(), item.check_date));
                        sqlParams.Add(new SqlParameter("@in_price_" + i.ToString(), item.in_price));
                        sqlParams.Add(new SqlParameter("@sale_price_" + i.ToString(), item.sale_price));
                        sqlParams.Add(new SqlParameter("@real_qty_" + i.ToString(), item.real_qty));
                        sqlParams.Add(new SqlParameter("@recheck_qty_" + i.ToString(), item.recheck_qty));
                        sqlParams.Add(new SqlParameter("@memo_" + i.ToString(), item.memo));
                        sqlParams.Add(new SqlParameter("@item_barcode_" + i.ToString(), item.item_barcode));
                        sqlParams.Add(new SqlParameter("@row_id_" + i.ToString(), item.row_id));
                        sqlParams.Add(new SqlParameter("@produce_date_" + i.ToString(), item.produce_date));
                        sqlParams.Add(new SqlParameter("@valid_date_" + i.ToString(), item.valid_date));
                        sqlParams.Add(new SqlParameter("@stock_qty_" + i.ToString(), item.stock_qty));
                        #region 分批次提交
                        // The running row index i stays in every parameter name across batches, so
                        // names never clash inside one command.
                        if (sqlParams.Count >= 2000)
                        {
                            // A SqlParameter whose Value is null is not sent at all and the
                            // statement fails as missing it, so nulls become DBNull.Value to send
                            // SQL NULL.
                            sqlParams.Where(e => e.Value == null).ToList().ForEach(e => e.Value = DBNull.Value);
                            var strP = new List<string>();
                            var parm = new List<SqlParameter>();
                            // The working lists are cleared just below, so the batch keeps its own
                            // copies.
                            strP.AddRange(strProcedure);
                            parm.AddRange(sqlParams);
                            strProcedures.Add(strP);
                            paramList.Add(parm);
                            strProcedure.Clear();
                            sqlParams.Clear();
                        }
                        #endregion
                    }
                    // Flushes the last, partly filled batch.
                    if (strProcedure.Count > 0)
                    {
                        sqlParams.Where(e => e.Value == null).ToList().ForEach(e => e.Value = DBNull.Value);
                        var strP = new List<string>();
                        var parm = new List<SqlParameter>();
                        strP.AddRange(strProcedure);
                        parm.AddRange(sqlParams);
                        strProcedures.Add(strP);
                        paramList.Add(parm);
                    }
                    // Each batch runs as one command, with its INSERT statements joined by
                    // semicolons.
                    for (int j = 0; j < strProcedures.Count; j++)
                    {
                        var list = strProcedures[j];
                        var parms = paramList[j];
                        Repository.Database.ExecuteSqlCommand(string.Join(";", list), parms.ToArray());
                    }
                    #endregion
                }
                #region 子码插入
                // Barcode rows are inserted even when there are no detail rows. With 4 parameters
                // per row, a batch closes after 500 rows. Unlike the procedure path, repeated
                // barcodes are never merged here.
                if (barcodeDetail != null && barcodeDetail.Count > 0)
                {
                    #region 数据插入
                    List<List<string>> strProcedures = new List<List<string>>();
                    List<List<SqlParameter>> paramList = new List<List<SqlParameter>>();
                    List<string> strProcedure = new List<string>();
                    var sqlParams = new List<SqlParameter>();
                    for (int i = 0; i < barcodeDetail.Count; i++)
                    {
                        var item = barcodeDetail[i];
                        //拼接SQL
                        string strSql = GetInsertBarcodeSQL(i);
                        strProcedure.Add(strSql);
                        sqlParams.Add(new SqlParameter("@sheet_no_" + i.ToString(), item.sheet_no));
                        sqlParams.Add(new SqlParameter("@item_no_" + i.ToString(), item.item_no));
                        sqlParams.Add(new SqlParameter("@item_barcode_" + i.ToString(), item.item_barcode));
                        sqlParams.Add(new SqlParameter("@qty_" + i.ToString(), item.qty));
                        #region 分批次提交
                        if (sqlParams.Count >= 2000)
                        {
                            sqlParams.Where(e => e.Value == null).ToList().ForEach(e => e.Value = DBNull.Value);
                            var strP = new List<string>();
                            var parm = new List<SqlParameter>();
                            strP.AddRange(strProcedure);
                            parm.AddRange(sqlParams);
                            strProcedures.Add(strP);
                            paramList.Add(parm);
                            strProcedure.Clear();
                            sqlParams.Clear();
                        }
                        #endregion
                    }
                    if (strProcedure.Count > 0)
                    {
                        sqlParams.Where(e => e.Value == null).ToList().ForEach(e => e.Value = DBNull.Value);
                        var strP = new List<string>();
                        var parm = new List<SqlParameter>();
                        strP.AddRange(strProcedure);
                        parm.AddRange(sqlParams);
                        strProcedures.Add(strP);
                        paramList.Add(parm);
                    }
                    for (int j = 0; j < strProcedures.Count; j++)
                    {
                        var list = strProcedures[j];
                        var parms = paramList[j];
                        Repository.Database.ExecuteSqlCommand(string.Join(";", list), parms.ToArray());
                    }
                    #endregion
                }
                #endregion
            }
            else
            {
                #region detail转换table
                // Every field is copied as is into the table-valued parameter rows.
                DataTable detTable = GetNewDetailTable();
                foreach (var item in details)
                {
                    DataRow row = detTable.NewRow();
                    row["sheet_no"] = item.sheet_no;
                    row["item_no"] = item.item_no;
                    row["check_date"] = item.check_date;
                    row["in_price"] = item.in_price;
                    row["sale_price"] = item.sale_price;
                    row["real_qty"] = item.real_qty;
                    row["recheck_qty"] = item.recheck_qty;
                    row["memo"] = item.memo;
                    row["item_barcode"] = item.item_barcode;
                    row["row_id"] = item.row_id;
                    row["produce_date"] = item.produce_date;
                    row["valid_date"] = item.valid_date;
                    row["stock_qty"] = item.stock_qty;
                    detTable.Rows.Add(row);
                }
                #endregion
                #region 子码resolve:如果允许重复商品录入则合并相同子码数量
                //复核时可允许录入重复的商品，此时相同子码的数量合并为一条
                List<t_im_sheet_barcode_qty> barcodes = new List<t_im_sheet_barcode_qty>();
                // Rows are grouped by barcode alone. The first row of each group keeps its item_no
                // and receives the summed quantity, with null counting as 0. For example, two rows
                // of 2 and 3 become one row of 5. This changes objects in the caller's list.
                if (CRRepeatItemAllowed)
                {
                    var jionList = barcodeDetail.GroupBy(t => t.item_barcode).Select(e => e.ToList()).ToList();
                    foreach (var item in jionList)
                    {
                        var firstBarcode = item[0];
                        decimal qty = item.Sum(t => t.qty ?? 0);
                        firstBarcode.qty = qty;
                        barcodes.Add(firstBarcode);
                    }
                }
                else
                {
                    barcodes = barcodeDetail;
                }
                DataTable barcodeTable = GetNewBarcodeDetailTable();
                foreach (var item in barcodes)
                {
                    DataRow row = barcodeTable.NewRow();
                    // trans_no is written as "CR" here whatever the row's own trans_no holds, and
                    // qty2 and qty3 are always 0.
                    row["trans_no"] = "CR";
                    row["sheet_no"] = item.sheet_no;
                    row["line_no"] = 0;
                    row["item_no"] = item.item_no;
                    row["item_barcode"] = item.item_barcode;
                    row["qty"] = item.qty;
                    row["qty2"] = 0;
                    row["qty3"] = 0;
                    barcodeTable.Rows.Add(row);
                }
                #endregion
                // TypeName names the server-side table types. The whole sheet goes to the server
                // in one call, so no batching is needed on this path.
                SqlParameter[] sqlParams = {
                    new SqlParameter("@detail",SqlDbType.Structured){Value=detTable,TypeName="type_im_check_detail" },
                    new SqlParameter("@barcodeDetail",SqlDbType.Structured){Value=barcodeTable,TypeName= "type_im_sheet_barcode_qty" }                      
                };
                Repository.Database.ExecuteSqlCommand("pr_insert_im_check_detail @detail,@barcodeDetail", sqlParams);
            }
            #endregion
            return true;
        }

        /// <summary>
        /// The {0} suffix must equal the index that SaveNew appends to its parameter names, or the
        /// placeholders will not bind.
        /// </summary>
        private string GetInsertSQL(int index)
        {
            string strSql = string.Format(
                "INSERT t_im_check_detail (sheet_no, item_no, check_date, in_price, sale_price, real_qty, recheck_qty, memo, item_barcode, row_id, produce_date, valid_date,stock_qty)  \r\n" +
                "VALUES(@sheet_no_{0}, @item_no_{0}, @check_date_{0}, @in_price_{0}, @sale_price_{0}, @real_qty_{0}, @recheck_qty_{0}, @memo_{0}, @item_barcode_{0}, @row_id_{0}, \r\n" +
                "@produce_date_{0}, @valid_date_{0},@stock_qty_{0} )", index.ToString());
            return strSql;
        }
        /// <summary>
        /// trans_no and line_no are literals in the SQL text, so they are not taken from the row
        /// objects.
        /// </summary>
        private string GetInsertBarcodeSQL(int index)
        {
            string strSql = string.Format(
                "INSERT t_im_sheet_barcode_qty (trans_no,sheet_no, item_no,line_no,item_barcode, qty) \r\n" +
              "VALUES('CR', @sheet_no_{0}, @item_no_{0},'0',@item_barcode_{0}, @qty_{0})", index.ToString());
            return strSql;
        }
        #endregion
        #region 单据明细修改
        /// <summary>
        /// Copies only item number, sale price, quantity and memo onto the existing entity. It
        /// returns that same instance, and every other field keeps its original value.
        /// </summary>
        protected t_im_check_detail CreateUpdateDetail(t_im_check_detail originModel, t_im_check_detail model)
        {
            originModel.item_no = model.item_no;
            originModel.sale_price = model.sale_price;
            originModel.real_qty = model.real_qty;
            originModel.memo = model.memo;
            return originModel;
        }
        #endregion
        #region 子码修改

        #endregion

    }
}
