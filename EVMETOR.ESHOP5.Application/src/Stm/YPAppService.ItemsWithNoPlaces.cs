/*
 * Saves a check-record sheet, looks up item rows for one barcode, and filters item lists by sale
 * and stock flags. SaveNew adds and saves the master row through the repository. It then writes
 * the detail rows and the barcode-quantity rows as batched raw INSERT commands on the same
 * DbContext, with statement text from GetInsertSQL and GetInsertBarcodeSQL.
 * GetItemsWithNoPlacesForPublic builds one item query, appends optional data-right filters and
 * item-number filters, and maps each result row into an InnerItemInfo. ListToString turns string
 * lists into quoted IN-lists for those filters.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class YPAppService :
        BaseSheetAppService<YPMasterDTO, YPDetailDTO, YPOrderDTO, Entity.t_im_checkrecord_master, Entity.t_im_checkrecord_detail>
    {
        #region 构建对象

        /// <summary>
        /// 保存单据
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="barcodeDetail"></param>
        /// <returns></returns>
        protected virtual
            bool SaveNew(Entity.t_im_checkrecord_master master, List<Entity.t_im_checkrecord_detail> details, List<Entity.t_im_sheet_barcode_qty> barcodeDetail, string operId, string branchNo, ref string err)
        {
            // The master is added and saved before any detail or barcode row is written; the later
            // rows go through raw SQL, so the repository does not track them.
            Repository.Add(master);
            Repository.Save();
            // A null or empty detail list skips the whole detail block, and the method still
            // returns true.
            if (details != null && details.Count > 0)
            {
                // These two lists run in parallel: entry k of listCommand holds one batch's INSERT
                // statements and entry k of listParameter holds that batch's parameters.
                List<List<string>> listCommand = new List<List<string>>();
                List<List<SqlParameter>> listParameter = new List<List<SqlParameter>>();

                List<string> list = new List<string>();
                List<SqlParameter> para = new List<SqlParameter>();
                for (int i = 0; i < details.Count; i++)
                {
                    Entity.t_im_checkrecord_detail detail = details[i];
                    // The index i counts across all batches and is never reset, so every parameter
                    // name in a batch is unique; for example, row 5 always uses @sheet_no_5
                    // through @row_id_5.
                    string sql = GetInsertSQL(i);
                    list.Add(sql);
                    para.AddRange(new SqlParameter[]{
                        new SqlParameter("@sheet_no_" + i,detail.sheet_no),
                        new SqlParameter("@item_no_" + i,detail.item_no),
                        new SqlParameter("@c_qty_" + i,detail.c_qty),
                        new SqlParameter("@f_qty_" + i,detail.f_qty),
                        new SqlParameter("@m_qty_" + i,detail.m_qty),
                        new SqlParameter("@item_barcode_" + i,detail.item_barcode),
                        new SqlParameter("@row_id_" + i,detail.row_id)});
                    // Each detail adds 7 parameters, so a batch closes once the count reaches
                    // 2000, which happens after 286 rows (286 × 7 = 2002). This keeps each command
                    // below SQL Server's limit of 2100 parameters per request.
                    if (para.Count >= 2000)
                    {
                        // A SqlParameter whose Value is null is treated as not supplied, so null
                        // fields are switched to DBNull.Value, which inserts SQL NULL.
                        para.Where(e => e.Value == null).ToList().ForEach(e => e.Value = DBNull.Value);
                        // The batch is copied into new lists because list and para are cleared
                        // just below and reused; storing the originals would empty the stored
                        // batch as well.
                        List<string> tempList = new List<string>();
                        List<SqlParameter> tempPara = new List<SqlParameter>();
                        tempList.AddRange(list);
                        tempPara.AddRange(para);
                        listCommand.Add(tempList);
                        listParameter.Add(tempPara);
                        list.Clear();
                        para.Clear();
                    }
                }
                // This handles the rows left over after the last full batch; for example, 300
                // details give one batch of 286 rows and a final batch of 14.
                if (list.Count > 0)
                {
                    para.Where(e => e.Value == null).ToList().ForEach(e => e.Value = DBNull.Value);
                    List<string> tempList = new List<string>();
                    List<SqlParameter> tempPara = new List<SqlParameter>();
                    tempList.AddRange(list);
                    tempPara.AddRange(para);
                    listCommand.Add(tempList);
                    listParameter.Add(tempPara);
                }
                // Each batch runs as one command whose statements are joined with ";", and batches
                // run in the order they were built.
                for (int i = 0; i < listCommand.Count; i++)
                {
                    List<string> sqlList = listCommand[i];
                    List<SqlParameter> parameters = listParameter[i];
                    ((DbContext)Repository).Database.ExecuteSqlCommand(String.Join(";", sqlList.ToArray()), parameters.ToArray());
                }
            }
            // Barcode-quantity rows use the same batching, but with 6 parameters per row, so a
            // batch closes at 334 rows (333 × 6 = 1998, 334 × 6 = 2004).
            if (barcodeDetail != null && barcodeDetail.Count > 0)
            {
                List<List<string>> listCommand = new List<List<string>>();
                List<List<SqlParameter>> listParameter = new List<List<SqlParameter>>();

                List<string> list = new List<string>();
                List<SqlParameter> para = new List<SqlParameter>();
                for (int i = 0; i < barcodeDetail.Count; i++)
                {
                    Entity.t_im_sheet_barcode_qty detail = barcodeDetail[i];
                    // The statement index i must match the suffix on the parameter names below, or
                    // the statement's placeholders would not find their values.
                    string sql = GetInsertBarcodeSQL(i);
                    list.Add(sql);
                    // The entity's qty, qty2 and qty3 are bound under the names @c_qty, @f_qty and
                    // @m_qty, because GetInsertBarcodeSQL uses those placeholder names for the
                    // qty, qty2 and qty3 columns.
                    para.AddRange(new SqlParameter[]{
                        new SqlParameter("@sheet_no_" + i,detail.sheet_no),
                        new SqlParameter("@item_no_" + i,detail.item_no),
                        new SqlParameter("@item_barcode_" + i,detail.item_barcode),
                        new SqlParameter("@c_qty_" + i,detail.qty),
                        new SqlParameter("@f_qty_" + i,detail.qty2),
                        new SqlParameter("@m_qty_" + i,detail.qty3)
                    });
                    if (para.Count >= 2000)
                    {
                        para.Where(e => e.Value == null).ToList().ForEach(e => e.Value = DBNull.Value);
                        List<string> tempList = new List<string>();
                        List<SqlParameter> tempPara = new List<SqlParameter>();
                        tempList.AddRange(list);
                        tempPara.AddRange(para);
                        listCommand.Add(tempList);
                        listParameter.Add(tempPara);
                        list.Clear();
                        para.Clear();
                    }
                }
                if (list.Count > 0)
                {
                    para.Where(e => e.Value == null).ToList().ForEach(e => e.Value = DBNull.Value);
                    List<string> tempList = new List<string>();
                    List<SqlParameter> tempPara = new List<SqlParameter>();
                    tempList.AddRange(list);
                    tempPara.AddRange(para);
                    listCommand.Add(tempList);
                    listParameter.Add(tempPara);
                }
                for (int i = 0; i < listCommand.Count; i++)
                {
                    List<string> sqlList = listCommand[i];
                    List<SqlParameter> parameters = listParameter[i];
                    ((DbContext)Repository).Database.ExecuteSqlCommand(String.Join(";", sqlList.ToArray()), parameters.ToArray());
                }
            }

            // Success is reported as true whenever no exception escapes; errors from the
            // repository or a batch command propagate to the caller.
            return true;
        }

        private string GetInsertSQL(int index)
        {
            string sql =
                string.Format(@"INSERT t_im_checkrecord_detail (sheet_no, item_no, c_qty, f_qty, m_qty, item_barcode, row_id) 
VALUES(@sheet_no_{0}, @item_no_{0}, @c_qty_{0}, @f_qty_{0}, @m_qty_{0}, @item_barcode_{0}, @row_id_{0})", index.ToString());
            return sql;
        }
        /// <summary>
        /// trans_no is written as the literal 'YP' and line_no as '0'; only the sheet, item,
        /// barcode and three quantities come from parameters.
        /// </summary>
        private string GetInsertBarcodeSQL(int index)
        {
            string sql =
                string.Format(@"INSERT t_im_sheet_barcode_qty (trans_no,sheet_no, item_no,line_no,item_barcode, qty, qty2, qty3) 
VALUES('YP', @sheet_no_{0}, @item_no_{0},'0',@item_barcode_{0}, @c_qty_{0}, @f_qty_{0}, @m_qty_{0})", index.ToString());
            return sql;
        }
        #endregion

        #region T恤定制
        /// <summary>
        /// 公共盘点过程码前端采集
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="curOperId"></param>
        /// <param name="itemBarcode"></param>
        /// <param name="lstItemNo"></param>
        /// <returns></returns>
        protected List<InnerItemInfo> GetItemsWithNoPlacesForPublic(string stockNo, string curOperId, List<string> lstItemNo,string itemBarcode)
        {
            // The item table is left-joined to brand, barcode, branch price, branch stock, colour,
            // size, fabric, lining and base-code names. The branch price row is matched on the
            // first four characters of @stockNo, while the stock row uses the full @stockNo; for
            // example, "000101" looks up prices for "0001". In C8–C25 each branch value is used
            // when present, else the item's own value. C9 is 0 when the branch price is null and
            // the branch trade_type is '8'. "where 1=1" lets every later filter be appended as "
            // and ...".
            string strSql = @"SELECT 
    1 AS [C1], 
    [Extent1].[item_no] AS [item_no], 
    [Extent1].[item_name] AS [item_name], 
    [Extent1].[item_subno] AS [item_subno], 
    [Extent1].[item_size] AS [item_size], 
    [Extent1].[price] AS [price], 
    [Extent3].[item_barcode] AS [item_barcode], 
    [Extent1].[item_rem] AS [item_rem], 
    [Extent1].[item_supcust] AS [item_supcust], 
    [Extent1].[item_clsno] AS [item_clsno], 
    [Extent1].[item_brand] AS [item_brand], 
    [Extent2].[item_brandname] AS [item_brandname], 
    [Extent1].[unit_no] AS [unit_no], 
    [Extent1].[valid_days] AS [valid_days], 
    CASE WHEN (([Extent7].[type_no] IS NULL) AND ([Extent7].[code_id] IS NULL)) THEN N'' ELSE [Extent7].[code_name] END AS [C2], 
    CASE WHEN (([Extent8].[type_no] IS NULL) AND ([Extent8].[code_id] IS NULL)) THEN N'' ELSE [Extent8].[code_name] END AS [C3], 
    CASE WHEN (([Extent9].[type_no] IS NULL) AND ([Extent9].[code_id] IS NULL)) THEN N'' ELSE [Extent9].[code_name] END AS [C4], 
    CASE WHEN (([Extent10].[type_no] IS NULL) AND ([Extent10].[code_id] IS NULL)) THEN N'' ELSE [Extent10].[code_name] END AS [C5], 
    CASE WHEN (([Extent11].[type_no] IS NULL) AND ([Extent11].[code_id] IS NULL)) THEN N'' ELSE [Extent11].[code_name] END AS [C6], 
    CASE WHEN (([Extent12].[type_no] IS NULL) AND ([Extent12].[code_id] IS NULL)) THEN N'' ELSE [Extent12].[code_name] END AS [C7], 
    [Extent1].[main_supcust] AS [main_supcust], 
    [Extent1].[purchase_spec] AS [purchase_spec], 
    [Extent1].[shipment_spec] AS [shipment_spec], 
    [Extent1].[purchase_tax] AS [purchase_tax], 
    [Extent1].[sale_tax] AS [sale_tax], 
    [Extent1].[combine_sta] AS [combine_sta], 
    [Extent1].[item_stock] AS [item_stock], 
    [Extent1].[status] AS [status], 
    [Extent1].[stock_type] AS [stock_type], 
    [Extent1].[product_area] AS [product_area], 
    [Extent1].[try_flag] AS [try_flag], 
    [Extent4].[branch_no] AS [branch_no], 
    CASE WHEN ([Extent4].[sale_flag] IS NULL) THEN [Extent1].[sale_flag] ELSE [Extent4].[sale_flag] END AS [C8], 
    CASE WHEN ([Extent4].[price] IS NULL) THEN CASE WHEN ((N'8' = [Extent6].[trade_type]) AND ([Extent6].[trade_type] IS NOT NULL)) THEN cast(0 as decimal(18)) ELSE [Extent1].[price] END ELSE [Extent4].[price] END AS [C9], 
    CASE WHEN ([Extent4].[base_price] IS NULL) THEN [Extent1].[base_price] ELSE [Extent4].[base_price] END AS [C10], 
    CASE WHEN ([Extent4].[sale_price] IS NULL) THEN [Extent1].[sale_price] ELSE [Extent4].[sale_price] END AS [C11], 
    CASE WHEN ([Extent4].[vip_price] IS NULL) THEN [Extent1].[vip_price] ELSE [Extent4].[vip_price] END AS [C12], 
    CASE WHEN ([Extent4].[scheme_price] IS NULL) THEN [Extent1].[scheme_price] ELSE [Extent4].[scheme_price] END AS [C13], 
    CASE WHEN ([Extent4].[vip_price2] IS NULL) THEN [Extent1].[vip_price2] ELSE [Extent4].[vip_price2] END AS [C14], 
    CASE WHEN ([Extent4].[vip_price3] IS NULL) THEN [Extent1].[vip_price3] ELSE [Extent4].[vip_price3] END AS [C15], 
    CASE WHEN ([Extent4].[vip_price4] IS NULL) THEN [Extent1].[vip_price4] ELSE [Extent4].[vip_price4] END AS [C16], 
    CASE WHEN ([Extent4].[vip_price5] IS NULL) THEN [Extent1].[vip_price5] ELSE [Extent4].[vip_price5] END AS [C17], 
    CASE WHEN ([Extent4].[base_price1] IS NULL) THEN [Extent1].[base_price1] ELSE [Extent4].[base_price1] END AS [C18], 
    CASE WHEN ([Extent4].[base_price2] IS NULL) THEN [Extent1].[base_price2] ELSE [Extent4].[base_price2] END AS [C19], 
    CASE WHEN ([Extent4].[base_price3] IS NULL) THEN [Extent1].[base_price3] ELSE [Extent4].[base_price3] END AS [C20], 
    CASE WHEN ([Extent4].[base_price4] IS NULL) THEN [Extent1].[base_price4] ELSE [Extent4].[base_price4] END AS [C21], 
    CASE WHEN ([Extent4].[base_price5] IS NULL) THEN [Extent1].[base_price5] ELSE [Extent4].[base_price5] END AS [C22], 
    CASE WHEN ([Extent4].[base_price6] IS NULL) THEN [Extent1].[base_price6] ELSE [Extent4].[base_price6] END AS [C23], 
    CASE WHEN ([Extent4].[base_price7] IS NULL) THEN [Extent1].[base_price7] ELSE [Extent4].[base_price7] END AS [C24], 
    CASE WHEN ([Extent4].[base_price8] IS NULL) THEN [Extent1].[base_price8] ELSE [Extent4].[base_price8] END AS [C25], 
    [Extent5].[stock_qty] AS [stock_qty], 
    [Extent5].[avg_cost] AS [avg_cost], 
    N'' AS [C26], 
    N'' AS [C27], 
    [Extent1].[lining_no] AS [lining_no], 
    [Extent1].[fabric_no] AS [fabric_no], 
    [Extent1].[item_picture] AS [item_picture],
            [Extent3].color_id,
            color.color_name,
            [Extent3].size_id,
            size.size_name,
            lining.lining_name,
            fabric.fabric_name
    FROM            [dbo].[t_bd_item_info] AS [Extent1]
    LEFT OUTER JOIN [dbo].[t_bd_item_brand] AS [Extent2] ON [Extent1].[item_brand] = [Extent2].[item_brand]
    LEFT OUTER JOIN [dbo].[t_bd_item_barcode] AS [Extent3] ON [Extent1].[item_no] = [Extent3].[item_no]
    LEFT OUTER JOIN [dbo].[t_pc_branch_price] AS [Extent4] ON ([Extent4].[branch_no] = (SUBSTRING(@stockNo, 0 + 1, 4)))  AND ([Extent1].[item_no] = [Extent4].[item_no])
    LEFT OUTER JOIN [dbo].[t_im_branch_stock] AS [Extent5] ON ([Extent5].[branch_no] = @stockNo) AND ([Extent1].[item_no] = [Extent5].[item_no])
    LEFT OUTER JOIN [dbo].[t_bd_branch_info] AS [Extent6] ON [Extent4].[branch_no] = [Extent6].[branch_no]
    LEFT JOIN t_bd_color_code color ON [Extent3].color_id=color.color_id
	LEFT JOIN t_bd_size_code size ON [Extent3].size_id = size.size_id
	LEFT JOIN t_bd_fabric_code fabric ON [Extent1].fabric_no = fabric.fabric_id
	LEFT JOIN t_bd_lining_code lining ON [Extent1].lining_no = lining.lining_id
    LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent7] ON (N'S1' = [Extent7].[type_no]) AND ([Extent1].[pro_code1] = [Extent7].[code_id])
    LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent8] ON (N'S2' = [Extent8].[type_no]) AND ([Extent1].[pro_code2] = [Extent8].[code_id])
    LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent9] ON (N'S3' = [Extent9].[type_no]) AND ([Extent1].[pro_code3] = [Extent9].[code_id])
    LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent10] ON (N'S2' = [Extent10].[type_no]) AND ([Extent1].[pro_code2] = [Extent10].[code_id])
    LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent11] ON (N'S5' = [Extent11].[type_no]) AND ([Extent1].[pro_code5] = [Extent11].[code_id])
    LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent12] ON (N'S6' = [Extent12].[type_no]) AND ([Extent1].[pro_code6] = [Extent12].[code_id]) where 1=1 ";



            #region 开启商品授权
            // Data-right filtering applies only when price data authorization is switched on;
            // otherwise every item passes this stage.
            if (base.sysSetSrv.UsePriceDataAuthorization())
            {
                List<DataRight> rights = _grantSrv.GetDataRights(curOperId);
                if (rights.Count > 0)//如果有授权
                {
                    // Any right of type 全部 lifts all brand and class restrictions, so no clause is
                    // added at all.
                    if (!rights.Any(e => e.dataRightType == DataRightType.全部))
                    {
                        // Each brand or class right appends its own AND clause, so several rights
                        // narrow the result together rather than widening it.
                        foreach (var right in rights)
                        {
                            if (right.dataRightType == DataRightType.品牌 && right.typeList.Count > 0)
                            {
                                // A setting value of "1" makes brands match exactly. Any other
                                // value matches the first one or two characters of item_brand; for
                                // example, a right list 'A','AB' admits brand "ABC12" through its
                                // two-character prefix.
                                string sub = base.sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                                // The right's entries are quoted and escaped by ListToString and
                                // placed straight into the IN clause; the Count > 0 check above
                                // keeps the list from being empty.
                                string typeList = ListToString(right.typeList);
                                //品牌
                                if ("1".Equals(sub))
                                {
                                    strSql +=string.Format(" and [Extent1].item_brand in ({0})", typeList);
                                }
                                else
                                {
                                    strSql +=string.Format(" and ( SUBSTRING([Extent1].item_brand,1,1) in ({0})  or  SUBSTRING([Extent1].item_brand,1,2) in ({0}))", typeList);
                                }
                            }
                            if (right.dataRightType == DataRightType.大类 && right.typeList.Count > 0)
                            {
                                string typeList = ListToString(right.typeList);
                                // Class rights always match on the first one or two characters of
                                // item_clsno, with no exact-match option.
                                strSql +=string.Format(" and (  SUBSTRING([Extent1].item_clsno,1,1)  in ({0})  or  SUBSTRING([Extent1].item_clsno,1,2) in ({0}))", typeList);
                            }
                        }
                    }
                }
                else//如果显示全部商品但没有授权信息，返回空结果
                {
                    strSql +=string.Format(" and 1=0");
                }
            }

            #endregion

            // The item list is matched against item number, sub-number, supplier code, remark or
            // barcode, so any one of these identifiers selects the item; a null or empty list adds
            // no filter.
            if (lstItemNo != null && lstItemNo.Count > 0)
            {
                string itemStr = ListToString(lstItemNo);
                strSql +=string.Format(" and ([Extent1].item_no in ({0}) or [Extent1].item_subno in ({0}) or [Extent1].item_supcust in ({0}) or [Extent1].item_rem in ({0}) or [Extent3].item_barcode in ({0}))", itemStr);
            }
            // The barcode filter is always applied, and it also turns the barcode left join into
            // an inner match; a null itemBarcode is sent as an empty string, so only barcodes
            // stored as '' would match.
            strSql += " and [Extent3].item_barcode = @itemBarcode";
            // A null stockNo is sent as an empty string, so both the price and stock joins then
            // look for an empty branch number.
            SqlParameter[] sqlParams = new SqlParameter[]
            {
                new SqlParameter("@stockNo", stockNo ?? string.Empty),
                new SqlParameter("@itemBarcode", itemBarcode ?? string.Empty)
            };
            DataTable table = ((DbContext)Repository).Database.SqlQueryForDatatable(strSql, CommandType.Text, sqlParams);
            List<InnerItemInfo> items = new List<InnerItemInfo>();
            InnerItemInfo tempItem;
            // Each result row becomes one InnerItemInfo, read by column alias, in the order the
            // query returns the rows.
            foreach (DataRow row in table.Rows)
            {
                tempItem = new InnerItemInfo();

                tempItem.item_no = row["item_no"].TryStr();
                tempItem.item_name = row["item_name"].TryStr();
                tempItem.item_subno = row["item_subno"].TryStr();
                tempItem.item_size = row["item_size"].TryStr();
                tempItem.price = row["price"].TryDec();
                tempItem.item_barcode = row["item_barcode"].TryStr();
                tempItem.item_rem = row["item_rem"].TryStr();
                tempItem.item_supcust = row["item_supcust"].TryStr();
                tempItem.item_clsno = row["item_clsno"].TryStr();
                tempItem.item_brand = row["item_brand"].TryStr();
                tempItem.item_brandname = row["item_brandname"].TryStr();
                tempItem.unit_no = row["unit_no"].TryStr();
                tempItem.valid_days = row["valid_days"].TryDec();
                tempItem.main_supcust = row["main_supcust"].TryStr();
                tempItem.purchase_spec = row["purchase_spec"].TryDec();
                tempItem.shipment_spec = row["shipment_spec"].TryDec();
                tempItem.purchase_tax = row["purchase_tax"].TryDec();
                tempItem.sale_tax = row["sale_tax"].TryDec();
                tempItem.combine_sta = row["combine_sta"].TryStr();
                tempItem.item_stock = row["item_stock"].TryStr();
                tempItem.status = row["status"].TryStr();
                tempItem.try_flag = row["try_flag"].TryStr();
                tempItem.stock_type = row["stock_type"].TryStr();
                tempItem.product_area = row["product_area"].TryStr();
                tempItem.item_picture = row["item_picture"].TryStr();
                tempItem.fabric_no = row["fabric_no"].TryStr();
                tempItem.lining_no = row["lining_no"].TryStr();
                items.Add(tempItem);
            }
            return items;
        }


        protected void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
        }

        /// <summary>
        /// Trims each entry, doubles any single quote, wraps the entry in single quotes and joins
        /// the entries with commas; for example, [" A1 ", "O'K"] gives 'A1','O''K'. An empty list
        /// returns an empty string.
        /// </summary>
        public string ListToString(List<string> strList)
        {
            string strNew = "";
            for (int i = 0; i < strList.Count; i++)
            {
                if (i == 0)
                {
                    strNew = strNew + "'" + strList[i].Trim().Replace("'", "''") + "'";
                }
                else
                {
                    strNew = strNew + "," + "'" + strList[i].Trim().Replace("'", "''") + "'";
                }
            }
            return strNew;
        }

        #endregion

        #region 棉加绒定制
        /// <summary>
        /// 是否启用批次管理
        /// </summary>
        public bool ItemBatch
        {
            get
            {

                // The setting is read again through the settings service on every get; the value
                // is not cached here.
                return base.SysSettingSrv.ItemBatch();
            }
        }

        protected List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // The filter keeps any item whose sale_flag is not "2" and that is either a bundle
            // (combine_sta "1") or a stock-managed single item (item_stock "1"). For example, an
            // item with item_stock "0" and combine_sta "0" is dropped. The result is a new list
            // and the input list is left unchanged.
            var nItems = items.Where(e => e.sale_flag != "2"//商品没有淘汰
                                        && ((e.item_stock == "1" && e.combine_sta != "1")//单品，并且管理库存
                                        || e.combine_sta == "1"))//并且是捆绑商品）
                                        .ToList();
            return nItems;
        }
        #endregion


    }
}
