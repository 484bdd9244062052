/*
 * Imports stock-count detail lines from an Excel or text file, builds a small-receipt print model
 * for a count sheet, and exposes count settings and item checks for this partial class.
 * GetImportData reads the file into a DataTable and queries items for every barcode in it. It
 * drops invalid or filtered items and merges rows that repeat a barcode. It then turns each match
 * into a detail through Convert2TDetailDTO and RefreshImportDetailDTO, and writes rejected
 * barcodes to an .xls file. PosPrint loads the sheet's master and details, applies font settings,
 * then hands them to CreatePosPrintContent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 商品盘点单据业务 应用服务层
    /// </summary>
    public partial class CRAppService : BaseSheetAppService<CRMasterDTO, CRDetailDTO,
        CROrderDTO, Entity.t_im_check_master, Entity.t_im_check_detail>
    {
        #region 接口实现

        /// <summary>
        /// 获取导入数据
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="hasColumnHeader"></param>
        /// <param name="columnMaps"></param>
        /// <param name="stockNo"></param>
        /// <param name="dicQueryParams"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="serverMapPath"></param>
        /// <param name="lstInvalidItemNo"></param>
        /// <param name="invailditems"></param>
        /// <param name="txtFilePath"></param>
        /// <returns></returns>
        public virtual List<CRDetailDTO> GetImportData(
            string filePath, bool hasColumnHeader, List<ImportColumnMap> columnMaps,
            string stockNo, Dictionary<string, object> dicQueryParams,
            string currentOperId, string currentBranchNo, string serverMapPath,
            out List<InvalidItemDTO> lstInvalidItemNo, out string invailditems, out string txtFilePath)
        {
            // All out parameters are assigned before the first return, so every early exit still
            // gives the caller an empty list and empty strings.
            var lstRetDto = new List<CRDetailDTO>();
            //无效商品列表
            lstInvalidItemNo = new List<InvalidItemDTO>();
            //无效商品编号
            invailditems = string.Empty;
            txtFilePath = string.Empty;
            // A missing file is not an error here: the caller gets an empty list and no
            // invalid-item report.
            if (!System.IO.File.Exists(filePath))
            {
                return lstRetDto;
            }
            DataTable dtImp = null;

            var fileSuffix = System.IO.Path.GetExtension(filePath);
            // Lower-casing the extension lets ".XLSX" or ".Txt" match the same branches.
            fileSuffix = fileSuffix.ToLower();
            if (fileSuffix == ".xls" || fileSuffix == ".xlsx")
            {
                dtImp = ExcelHelper.GetDataTable(filePath, hasColumnHeader, null);
            }
            else if (fileSuffix == ".txt")
            {
                dtImp = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }
            // Any other extension, such as ".csv", leaves dtImp null and ends up in this
            // exception, as does a file with no data rows.
            if (dtImp == null || dtImp.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何数据！");
            }
            // Without a mapping for item_barcode there is no way to match rows to items, so an
            // empty list is returned without raising an error.
            var itemColMap = columnMaps.FirstOrDefault(m => m.dest == "item_barcode");
            if (itemColMap == null)
            {
                return lstRetDto;
            }
            var sourceItemNoCol = itemColMap.source;
            //取出导入文件中的所有条码
            var itemNos = dtImp.AsEnumerable().Select(e =>
                    SIConverter.TryStr(e[sourceItemNoCol]).ToUpper()
                ).ToList();
            // A non-empty filter value is tested later with string.Contains against each item's
            // combine_sta, so it works as a set of accepted codes written as one string.
            string filterItemNos = dicQueryParams.ContainsKey("filterItemNoType")
                ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "";
            List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> whereArray = CreateImportDataWhereExpr(dicQueryParams);
            var itemNo = (dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "");
            bool isItemExactMatch = dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : false;
            if (!isItemExactMatch)
            {
                // Without exact matching the item number is wrapped in % wildcards, giving a LIKE
                // pattern such as "%123%" for the @itemno parameter.
                itemNo = "%" + itemNo + "%";
            }
            var sqlParas = new List<System.Data.SqlClient.SqlParameter> {
                new System.Data.SqlClient.SqlParameter("@branchno", stockNo),
                new System.Data.SqlClient.SqlParameter("@itemno", itemNo)
            };
            // The base SQL receives the full barcode list from the file, so only items whose
            // barcodes appear in the import come back from the database.
            var sql1 = GetItemsByBaseWhereSQL(stockNo, dicQueryParams,
                currentOperId, currentBranchNo, itemNos, true,
                GridPattern.barCode.ToString());
            List<InnerItemInfo> ret1 = Repository.QueryReadUncommitted<InnerItemInfo>(sql1, sqlParas.ToArray());
            var queryableItems1 = ret1.AsQueryable();
            var invalidItemNos = string.Empty;
            // The invalid-item text is collected before GetValidQueryableItems narrows the set, so
            // it reports items that the next line removes.
            this.GetInValidQueryableItems(queryableItems1, ref invalidItemNos);
            if (!string.IsNullOrWhiteSpace(invalidItemNos))
            {
                invailditems = invalidItemNos;
            }
            queryableItems1 = this.GetValidQueryableItems(queryableItems1);
            // The extra where expressions run in memory on the list already returned. Applying
            // them one after another means an item must satisfy all of them.
            if (whereArray != null && whereArray.Count > 0)
            {
                foreach (var item in whereArray)
                {
                    queryableItems1 = queryableItems1.Where(item);
                }
            }
            var retItems = queryableItems1.ToList();
            // Distinct runs only after the query, so the barcode list used for row numbers below
            // holds each barcode once.
            itemNos = itemNos.Distinct().ToList<string>();
            // The dictionary is keyed by upper-cased barcode to match the upper-cased file values.
            // ToDictionary throws if two returned items share a barcode after upper-casing.
            var itemsDict = retItems.ToDictionary(key => key.item_barcode.ToUpper(), value => value);
            var imrDict = new Dictionary<string, DataRow>();
            #region 去重

            //用于合并重复项的数量
            var realQtyCol = columnMaps.FirstOrDefault(m => m.dest == "real_qty");
            // Select() returns a copy of the rows as an array, so removing rows from dtImp later
            // does not disturb this loop.
            foreach (DataRow dr in dtImp.Select())
            {
                // The upper-cased barcode is written back into the row so RefreshImportDetailDTO
                // later sees the same form as the dictionary keys.
                dr[itemColMap.source] = SIConverter.TryStr(dr[itemColMap.source]).ToUpper();
                var key = SIConverter.TryStr(dr[itemColMap.source]);
                // The first row for a barcode is kept as the representative, and later rows with
                // the same barcode only add their quantity to it.
                if (!imrDict.Keys.Contains(key))
                {
                    imrDict.Add(key, dr);
                }
                else
                {
                    if (realQtyCol != null)
                    {
                        // Example: rows A with qty 3 and A with qty 2 leave the first A row
                        // holding 5. Values go through Converter.Get with 0 passed as the
                        // fallback.
                        decimal thisRealQty = Converter.Get<decimal>(dr[realQtyCol.source], 0);
                        imrDict[key][realQtyCol.source] = Converter.Get<decimal>(imrDict[key][realQtyCol.source], 0) + thisRealQty;
                    }
                }
            }
            #endregion
            foreach (var item in itemNos)
            {
                if (!itemsDict.Keys.Contains(item))
                {
                    // The reported number is the barcode's position in the de-duplicated list,
                    // plus 1 to make it one-based, plus 1 more when a header row occupies the
                    // first line.
                    if (hasColumnHeader)
                    {
                        lstInvalidItemNo.Add(new InvalidItemDTO(item, itemNos.IndexOf(item) + 2, "商品不存在或已淘汰"));
                    }
                    else
                    {
                        lstInvalidItemNo.Add(new InvalidItemDTO(item, itemNos.IndexOf(item) + 1, "商品不存在或已淘汰"));
                    }
                    continue;
                }
                var itemInfo = itemsDict[item];
                // Items whose combine_sta occurs in the filter string are rejected with a message
                // that lists the filter, and no detail is built for them.
                if (string.IsNullOrEmpty(filterItemNos) == false && filterItemNos.Contains(itemInfo.combine_sta))// "包含过滤掉的商品类型"
                {
                    if (hasColumnHeader)
                    {
                        lstInvalidItemNo.Add(new InvalidItemDTO(item, itemNos.IndexOf(item) + 2, string.Format(@"过滤的商品类型：[{0}](组合,拆分,自动转货等)", filterItemNos)));
                    }
                    else
                    {
                        lstInvalidItemNo.Add(new InvalidItemDTO(item, itemNos.IndexOf(item) + 1, string.Format(@"过滤的商品类型：[{0}](组合,拆分,自动转货等)", filterItemNos)));
                    }
                    continue;
                }
                if (imrDict.Keys.Contains(item))
                {
                    #region MyRegion
                    var detailDTO = Convert2TDetailDTO(itemInfo);
                    detailDTO.item_barcode = itemInfo.item_barcode;
                    //刷新
                    //将EXcel导入数据刷新到已找到的商品上
                    var importDataRow = imrDict[item];
                    RefreshImportDetailDTO(detailDTO, columnMaps, importDataRow);
                    lstRetDto.Add(detailDTO);
                    //移除已经处理的行
                    dtImp.Rows.Remove(importDataRow);
                    #endregion
                }
            }

            #region 日志记录

            var exportFiles = "ExportFiles";

            // The rejection report is written only when at least one barcode was rejected.
            // Otherwise txtFilePath stays empty.
            if (lstInvalidItemNo.Count() > 0)
            {
                //保存文件到xls中
                var fileName = "InvalidItemNo_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
                var filePath1 = serverMapPath;
                var fullPath = filePath1 + "\\" + fileName;
                // The caller receives a relative path made of the fixed ExportFiles folder name
                // and the file name, while the file itself is written under serverMapPath.
                txtFilePath = exportFiles + "/" + fileName;
                ExcelHelper.GenerateExcel<InvalidItemDTO>(lstInvalidItemNo, fullPath);
            }

            #endregion

            return lstRetDto;
        }

        /// <summary>
        /// 门店小票打印
        /// </summary>
        /// <param name="menuId"></param>
        /// <param name="sheetNo"></param>
        /// <param name="operId"></param>
        /// <param name="tradeType"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public PosPrintDTO PosPrint(string iniFilePath,
            string loginBranchNo,
            string menuId, string sheetNo, string operId,
            string tradeType, ref string msg)
        {
            // On the failure paths below, msg is set and an empty PosPrintDTO is returned. The
            // caller has to check msg to tell failure from success.
            var retDto = new PosPrintDTO();
            var tbWidth = "180px";
            var fontSize = "12";
            var titleHeight = "15px";
            var version = new System.Text.StringBuilder(255);
            if (version.ToString() != "")
            {
                fontSize = (Convert.ToInt32(version.ToString()) + 2).ToString();
                tbWidth = Convert.ToSingle(Convert.ToInt32(version.ToString()) * 15).ToString() + "px";
            }
            // The print title is the menu name of the operator's operation right for this menu, or
            // empty when no right is found.
            var operationRight = base.GetOperationRight(menuId, operId, tradeType);
            var title = "";
            if (operationRight != null)
            {
                title = operationRight.menuName;
            }
            var currentSheetNo = sheetNo;
            if (string.IsNullOrEmpty(currentSheetNo))
            {
                msg = "单号不能为空！";
                return retDto;
            }
            //获取当前基本信息
            CRMasterDTO crMasterDto = this.GetMaster(sheetNo);
            //查询出当前基本信息的所有表身信息
            List<CRDetailDTO> crDetailDto = new List<CRDetailDTO>(); ;
            crDetailDto = this.GetDetailDTOBySheetNo(sheetNo);
            // A sheet with no detail lines is reported as having nothing to print, and no layout
            // values are filled in.
            if (crDetailDto.Count <= 0)
            {
                msg = "无可打印数据！";
                return retDto;
            }
            retDto.fontSize = fontSize;
            retDto.tbWidth = tbWidth;
            retDto.title = title;
            retDto.titleHeight = titleHeight;
            retDto.branchNo = loginBranchNo;
            var fontFamily = string.Empty;
            var fontSizeStr = string.Empty;
            // The system settings posprint_font_family and posprint_font_size override the
            // defaults only when they are non-empty. This replaces the "12" font size set above.
            fontFamily = base.sysSetSrv.GetSystemValByVarId("posprint_font_family", "");
            fontSizeStr = base.sysSetSrv.GetSystemValByVarId("posprint_font_size", ""); ;
            if (!string.IsNullOrEmpty(fontFamily))
            {
                retDto.fontFamily = fontFamily;
            }
            if (!string.IsNullOrEmpty(fontSizeStr))
            {
                retDto.fontSize = fontSizeStr;
            }
            // CreatePosPrintContent fills the print body from the master and the detail lines into
            // the DTO already carrying layout values.
            CreatePosPrintContent(retDto, crMasterDto, crDetailDto);
            return retDto;
        }

        /*
         * 参数应用服务
         * */
        /// <summary>
        /// 盘点单中相同商品是否允许盘点！
        /// </summary>
        public bool CRRepeatItemAllowed
        {
            // Each read calls the settings service again, so a changed setting takes effect on the
            // next access. The same holds for the three properties below.
            get { return this._crSetSrv.CRRepeatItemAllowed(); }
        }
        /// <summary>
        /// 盘点单中商品是否显示规格！
        /// </summary>
        public bool CRShowStandard
        {
            get { return this._crSetSrv.CRShowStandard(); }
        }
        /// <summary>
        /// 导入盘点单中商品时，是否需要匹配条码！
        /// </summary>
        public bool CRCheckBarcode
        {
            get { return this._crSetSrv.CRCheckBarcode(); }
        }
        /// <summary>
        /// 盘点数量默认带零！
        /// </summary>
        public bool CRBracodeDefaultZero
        {
            get { return this._crSetSrv.CRBracodeDefaultZero(); }
        }

        /* end */
        #endregion

        #region 受保护的方法

        /// <summary>
        /// 验证当前查询到的商品是包存在及其还可用
        /// </summary>
        /// <param name="items"></param>
        /// <param name="itemNo"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        protected int ValidateItems(List<InnerItemInfo> items,
            string itemNo,
            out List<InnerItemInfo> validItems, ref string msg)
        {
            // validItems is assigned first so the out parameter is set on every return path. A
            // null list is then treated like an empty one.
            validItems = new List<InnerItemInfo>();
            var queryItems = items ?? new List<InnerItemInfo>();
            if (queryItems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            //商品查询只有一笔
            if (queryItems.Count == 1)
            {
                var queryItem = queryItems.First();
                //【商品启用状态 >1 不允许】
                if (queryItem.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许盘点！", itemNo);
                    return 0;
                }
                //组合商品，捆绑商品，则不允许
                if (queryItem.combine_sta == "1")
                {
                    // Only this message strips % from the item number, because the caller may have
                    // passed a LIKE pattern.
                    msg = string.Format("商品【{0}】为捆绑商品，禁止发生盘点业务！", itemNo.Replace("%", string.Empty));
                    return 0;
                }
                //【非库存管理 and（非组合 or 捆绑）】
                if (queryItem.item_stock != "1"
                    && queryItem.combine_sta != "1"
                    && queryItem.combine_sta != "P")
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生盘点业务！", itemNo);
                    return 0;
                }
                //【已淘汰，则不允许】
                if (queryItem.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
            }
            // Keeps items that are not eliminated and not bundles, and that are either
            // stock-managed or have combine_sta "P". Example: A with sale_flag "2", B with
            // combine_sta "1" and C with item_stock "1" leave only C, so the method returns 1.
            validItems = queryItems.ToList().Where(e => e.sale_flag != "2"
                && e.combine_sta != "1"
                && (e.item_stock == "1"
                || e.combine_sta == "P")
                ).ToList();
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }

        /// <summary>
        /// Keeps items that are not eliminated and are either stock-managed or have combine_sta
        /// "1". This differs from the filter in ValidateItems, which excludes combine_sta "1" and
        /// admits "P".
        /// </summary>
        protected List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            var validItems = items.ToList().Where(e => e.sale_flag != "2"
                && (e.item_stock == "1"
                || e.combine_sta == "1")
                ).ToList();

            return validItems;
        }

        /// <summary>
        /// 验证商品是否是有效的
        /// </summary>
        /// <param name="item"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        protected bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            // 部分特殊类型的商品不允许盘点，应对商品属性进行校验。
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许盘点！", item.item_no);
                return false;
            }
            // 【非库存管理 and（非组合 or 捆绑）】
            if (item.item_stock != "1"
                && item.combine_sta != "1"
                && item.combine_sta != "P"
                )
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生盘点业务！", item.item_no);
                return false;
            }
            //已淘汰
            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }

        #endregion

        #region 区域内方法

        /// <summary>
        /// 创建排序方法
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        protected override Func<CRDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            // The base class's selector is the default, so an unknown column name keeps whatever
            // ordering the base provides.
            var ret = base.CreateDetailDTOOrderBy(order);
            // A known detail column replaces the default with a key selector for that property.
            // Keys are returned as object, so value-typed columns are boxed.
            switch (order)
            {
                case "item_no": ret = (e) => e.item_no; break;
                case "item_subno": ret = (e) => e.item_subno; break;
                case "item_name": ret = (e) => e.item_name; break;
                case "unit_no": ret = (e) => e.unit_no; break;
                case "item_size": ret = (e) => e.item_size; break;
                case "item_brandname": ret = (e) => e.item_brandname; break;
                case "real_qty": ret = (e) => e.real_qty; break;
                case "sale_price": ret = (e) => e.sale_price; break;
                case "sale_total": ret = (e) => e.sale_total; break;
                case "memo": ret = (e) => e.memo; break;
            }
            return ret;
        }
        #endregion

        #region 受保护方法
        /// <summary>
        /// 将商品信息转换成 盘点单表身DTO对象
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected CRItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // Most fields copy across by name. purchase_spec becomes spec, purchase_tax becomes
            // tax, and avg_cost becomes cost_price.
            var itemDto = new CRItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
                item_brandname = item.item_brandname,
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
                cr_stock_qty = item.cr_stock_qty
            };
            return itemDto;
        }
        /// <summary>
        /// 将商品信息转换成 盘点单表身DTO对象
        /// </summary>
        /// <param name="item"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        protected virtual List<CRItemDTO> Convert2ItemDTO2(DistinctInnerItemInfo item,
            List<InnerItemInfo> items)
        {
            var retList = new List<CRItemDTO>();
            // With no variant rows, or none for this item_no, the result falls back to the
            // single-argument Convert2ItemDTO2 overload.
            if (items == null || items.Count <= 0)
            {
                return Convert2ItemDTO2(item);
            }
            var filterItemes = items.Where(m => m.item_no == item.item_no).ToList();
            if (filterItemes == null || filterItemes.Count <= 0)
            {
                return Convert2ItemDTO2(item);
            }
            // Produces one DTO per matching InnerItemInfo row. Barcode, color and size come from
            // that row, and all other fields come from item. Example: an item_no with three
            // barcode rows yields three DTOs.
            filterItemes.ForEach(p =>
            {
                var itemDto = new CRItemDTO()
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
                         cr_stock_qty = item.cr_stock_qty,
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
                         fabric_name = item.fabric_name
                     };
                retList.Add(itemDto);
            });
            return retList;
        }

        /// <summary>
        /// 将商品信息转换成 盘点单表身DTO对象
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected CRDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // stock_qty is filled from cr_stock_qty, not from stock_qty, so both stock fields of a
            // new detail carry the same value. real_qty and memo start empty for later filling.
            return new CRDetailDTO()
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
                sale_price = item.sale_price,
                valid_days = item.valid_days,
                real_qty = 0,
                price = item.price,
                cost_price = item.avg_cost,
                stock_type = item.stock_type,
                memo = "",
                stock_qty = item.cr_stock_qty,
                cr_stock_qty = item.cr_stock_qty,
                fabric_name = item.fabric_name,
                lining_name = item.lining_name,
                item_picture = item.item_picture
            };
        }
        #endregion
    }
}
