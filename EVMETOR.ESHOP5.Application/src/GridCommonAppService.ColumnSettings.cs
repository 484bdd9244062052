/*
 * Builds, saves and resets per-operator column layouts and view patterns for data grids, keyed by
 * a grid flag and an operator id. Loading clones the default layout for the flag and passes that
 * one list through a fixed chain of steps that add, remove or reshape columns: the optional
 * pattern, operator-right rules, item and member property columns, column specs, system settings,
 * and then an overlay of the operator's saved width, order, visibility, print flag and title. The
 * result is sorted by orderIndex and turned into DTOs, with "1" strings becoming booleans. Saving
 * writes those per-operator rows, and recovering deletes them and rebuilds the list from the
 * defaults.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Yun;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application
{
    /// <summary>
    /// 表格应用服务
    /// </summary>
    public partial class GridCommonAppService : BaseAppService
    {

        /// <summary>
        /// 保存列表列配置
        /// </summary>
        /// <param name="dtos"></param>
        /// <param name="gridFlag"></param>
        /// <param name="operId"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public virtual bool SaveColumnSetting(List<GridColumnDTO> dtos, string gridFlag, string operId, ref string err)
        {
            // Any exception, whether from mapping the DTOs or from the database, is caught and
            // reported as false with its message in err. Callers must check the return value;
            // nothing is thrown to them.
            try
            {
                // gridFlag is not passed to CreateColumnSetting, so each row's flag comes from
                // that mapping. Here gridFlag only limits the lookup of existing rows below.
                List<t_sys_grid_column_setting> cols = dtos.Select(e => CreateColumnSetting(e, operId)).ToList();
                using (EvmetorRepository rep = new EvmetorRepository())
                {
                    // When the operator has no stored rows for this grid, every column is
                    // inserted. Otherwise the columns are split into inserts and updates by field
                    // name.
                    bool exists = rep.t_sys_grid_column_setting.Any(p => p.operId == operId && p.flag == gridFlag);
                    if (exists)
                    {
                        // dbCols stays a query and is not loaded into a list, so the Contains call
                        // on the next line is evaluated against the database once for each column
                        // in cols.
                        IQueryable<string> dbCols = rep.t_sys_grid_column_setting.Where(p => p.operId == operId && p.flag == gridFlag).Select(p => p.field);
                        List<t_sys_grid_column_setting> addCols = cols.Where(p => dbCols.Contains(p.field) == false).ToList();
                        // The remaining columns are those whose field already has a stored row.
                        // Stored rows whose field is absent from dtos are neither updated nor
                        // deleted, so saving a shorter list leaves those old rows in place.
                        List<t_sys_grid_column_setting> updateCols = cols.Except(addCols).ToList();
                        rep.Add(addCols);
                        rep.Update(updateCols);
                    }
                    else
                    {
                        rep.Add(cols);
                    }
                    // Save is called once, after both Add and Update, so the inserts and the
                    // updates go through this single call.
                    rep.Save();
                }
                return true;

            }
            catch (Exception exp)
            {
                err = exp.Message;
                return false;
            }
        }


        /// <summary>
        /// 保存单据模式
        /// </summary>
        /// <param name="gridFlag"></param>
        /// <param name="operId"></param>
        /// <param name="gridPattern"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public virtual bool SaveSheetPattern(string gridFlag, string operId, string gridPattern, ref string err)
        {
            // Upserts the pattern for the pair of gridFlag and operId. The first matching row is
            // changed, or a new row is built from the three arguments when none matches.
            try
            {
                using (EvmetorRepository rep = new EvmetorRepository())
                {
                    t_sys_grid_pattern pattern = rep.t_sys_grid_pattern.Where(p =>
                        p.grid_flag == gridFlag
                        && p.oper_id == operId).FirstOrDefault();
                    if (pattern == null)
                    {
                        pattern = new t_sys_grid_pattern();
                        pattern.grid_flag = gridFlag;
                        pattern.oper_id = operId;
                        pattern.grid_pattern = gridPattern;
                        rep.Add(pattern);
                    }
                    else if (pattern.grid_pattern != gridPattern)
                    {
                        // Update runs only when the stored value differs, so saving the same
                        // pattern again does not touch the row. Save is still called on every
                        // path.
                        pattern.grid_pattern = gridPattern;
                        rep.Update(pattern);
                    }
                    rep.Save();
                }
                return true;
            }
            catch (Exception err2)
            {
                err = err2.Message;
                return false;
            }
        }


        /// <summary>
        /// 获取单据模式
        /// </summary>
        /// <param name="gridFlag"></param>
        /// <param name="operId"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public virtual string GetSheetPattern(string gridFlag, string operId, ref string err)
        {
            // The stored pattern text is returned exactly as saved and is not checked against
            // GridPattern. Only a missing row falls back to a default.
            try
            {
                using (EvmetorRepository rep = new EvmetorRepository())
                {
                    t_sys_grid_pattern pattern = rep.t_sys_grid_pattern.Where(p =>
                        p.grid_flag == gridFlag
                        && p.oper_id == operId).FirstOrDefault();
                    if (pattern == null)
                    {
                        // CRGrid defaults to the retailPriceRebate pattern when the operator has
                        // saved none. Every other flag defaults to standard.
                        if (gridFlag == "CRGrid")
                        {
                            return GridPattern.retailPriceRebate.ToString();
                        }
                        else
                        {
                            return GridPattern.standard.ToString();
                        }
                    }
                    else
                    {
                        return pattern.grid_pattern;
                    }
                }
            }
            catch (Exception ex)
            {
                // On any error the message goes to err and standard is returned, also for CRGrid.
                // A failed read therefore looks like a default pattern unless err is checked.
                err = ex.Message;
                return GridPattern.standard.ToString();
            }
        }

        /// <summary>
        /// 恢复表格默认配置
        /// </summary>
        /// <param name="gridFlag"></param>
        /// <param name="sheetType"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        public virtual List<GridColumnDTO> RecoverDefaultColumnsSetting(string gridFlag, string sheetType, string operId)
        {
            // Deletes the operator's saved columns for the grid and rebuilds the list from the
            // defaults. The result matches what LoadGridColumns returns for an operator with
            // nothing saved, without the pattern, cloud-report and special-customer steps, and
            // with a fixed item_no width on some reports.
            List<GridColumnDTO> retDtos = new List<GridColumnDTO>();
            try
            {
                using (EvmetorRepository rep = new EvmetorRepository())
                {
                    // The query is only built here. It runs when Any and RemoveRange enumerate it.
                    IQueryable<t_sys_grid_column_setting> cols = rep.t_sys_grid_column_setting.Where(p => p.operId == operId && p.flag == gridFlag);
                    // The delete is saved before the rebuild. As a result, the overlay in
                    // CustomizeColumns, which opens its own repository, finds no rows for this
                    // operator and returns early.
                    if (cols.Any())
                    {
                        rep.t_sys_grid_column_setting.RemoveRange(cols);
                        rep.Save();
                    }
                }
                // Both entries for gridFlag are removed before DefaultExists and Clone are called
                // on the same flag below.
                ColsDefaultSetting.Remove(gridFlag);
                PrintDefaultTemplates.Remove(gridFlag);
                // When the flag has no default, the rebuild is skipped and an empty list is
                // returned, even though the saved rows were already deleted.
                if (ColsDefaultSetting.DefaultExists(gridFlag))
                {
                    List<t_sys_grid_column_setting> retCols = new List<t_sys_grid_column_setting>();
                    retCols.AddRange(ColsDefaultSetting.Clone(gridFlag));
                    // Same step order as in LoadGridColumns: operator rights, item and member
                    // property columns, column specs, then system settings and the saved-layout
                    // overlay.
                    DealColumnsWithOperRights(gridFlag, operId, sheetType, retCols);
                    DealItemAdditionalProps(gridFlag, retCols);
                    DealGridColumnSpec(gridFlag, sheetType, retCols);
                    CustomizeColumns(gridFlag, operId, retCols);

                    // For these five report grids the item_no column gets width 110. The field is
                    // trimmed before comparing, and the break stops at the first match.
                    switch (gridFlag)
                    {
                        case "RptItemQuery":
                        case "RptPriceChangeQuery":
                        case "RptItemBarcode":
                        case "RptBranchItemQuery":
                        case "RptCostExceptionQuery":

                            foreach (var col in retCols)
                            {
                                if (col.field.Trim() == "item_no")
                                {
                                    col.width = 110;
                                    break;
                                }
                            }
                            break;
                    }



                    // The list is sorted only after all steps, so the orderIndex values set by the
                    // defaults and the property steps decide the final column order.
                    List<t_sys_grid_column_setting> retSort = retCols.OrderBy(e => e.orderIndex).ToList();
                    // ConvertGridColumns builds a new list. The check only skips copying when that
                    // list is empty.
                    List<GridColumnDTO> retDto = ConvertGridColumns(retSort);
                    if (retDto != null && retDto.Count > 0)
                    {
                        retDtos.AddRange(retDto);
                    }
                }
                return retDtos;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 获取表格列定义(配置过的)
        /// </summary>
        /// <param name="gridFlag"></param>
        /// <returns></returns>
        public virtual List<GridColumnDTO> LoadGridColumns(string gridFlag, string sheetType, string operId, string gridPattern = null)
        {
            // Returns an empty list, never null, when no layout applies. Any error is rethrown to
            // the caller.
            List<GridColumnDTO> retDtos = new List<GridColumnDTO>();
            try
            {
                //处理云报表
                if (gridFlag == "YunReport")
                {
                    // For cloud reports the layout key is the local base name of the report's grid
                    // JSON file for sheetType. That name replaces gridFlag for every later step,
                    // including the saved-layout lookup.
                    var file = YunReportUtils.GetReportFileInfo(sheetType, YunReportFileType.GridJson);
                    gridFlag = file.LocalFileBaseName;
                }
                // Flags starting with "EVMETOR.ESHOP5.Patch" continue even when no default layout
                // exists. Any other unknown flag returns an empty list.
                if (!(ColsDefaultSetting.DefaultExists(gridFlag) || gridFlag.StartsWith("EVMETOR.ESHOP5.Patch"))) return retDtos;

                // Every later step edits this same retCols list in place, adding, removing or
                // changing entries.
                List<t_sys_grid_column_setting> retCols = ColsDefaultSetting.Clone(gridFlag);

                // A pattern is applied only when one is passed. A null or empty gridPattern leaves
                // the default columns unchanged.
                if (!string.IsNullOrEmpty(gridPattern))
                {
                    DealColumnsForGridPattern(gridPattern, gridFlag, retCols);
                }

                // Order matters. Property columns are added before CustomizeColumns, so the
                // operator's saved width, order, visibility and title also apply to them. The
                // special-customer step runs after the overlay and sees the overlaid values.
                DealColumnsWithOperRights(gridFlag, operId, sheetType, retCols);
                DealItemAdditionalProps(gridFlag, retCols);
                DealGridColumnSpec(gridFlag, sheetType, retCols);
                CustomizeColumns(gridFlag, operId, retCols);
                SpecialCustomerExtendHelper.DealColumns2SpecialCustomer(retCols, gridFlag, sheetType, operId);

                //处理会员微记账返利统计报表动态列生成：
                if (retCols != null && retCols.Count > 0)
                {
                    // These dynamic columns are added after CustomizeColumns, so saved settings
                    // are never overlaid onto them. They also carry flag "RptVipRebateSum", not
                    // the full patch flag.
                    if (gridFlag == "EVMETOR.ESHOP5.Patch.RptVipRebateSum")
                    {
                        // Only item classes whose class number is exactly two characters long are
                        // used. They are read through the Repository property, not a new
                        // EvmetorRepository. With no such class, no columns are added.
                        List<t_bd_item_cls> itemClss = Repository.t_bd_item_cls.Where(a => a.item_clsno.Length == 2).ToList();
                        if (itemClss != null && itemClss.Count() > 0)
                        {
                            // fields is captured once, before any insert. Each candidate is
                            // lowered before the lookup, so an existing column blocks it only if
                            // its field is stored in lowercase. Columns added here are not checked
                            // against each other.
                            List<string> fields = retCols.Select(c => c.field).ToList();
                            int saleIndex = 19; //这里是数字19，直接写死，是因为第18列是“销售毛利”，第19列是“返利”，然后大类merge主要用来插入的列定位，凡是在第19列之前的元素都不需要变动。
                            // saleInsertIndex is raised before each Insert, so the first sale
                            // column goes to list position 4. List.Insert needs the list to
                            // already hold at least that many items; otherwise it throws, and the
                            // catch rethrows.
                            int saleInsertIndex = 3;
                            int rebIndex = 63;
                            string saleText = "sale_cls_";
                            string rebText = "reb_cls_";
                            string field = string.Empty;
                            string title = string.Empty;
                            // Each class adds a quantity column, then an amount column. For
                            // classes 01 and 02: sale_cls_qty_01 gets orderIndex 19 at position 4,
                            // sale_cls_amt_01 gets 20 at 5, sale_cls_qty_02 gets 21 at 6, and
                            // sale_cls_amt_02 gets 22 at 7. Classes with a blank number are
                            // skipped and advance neither counter.
                            foreach (var itemCls in itemClss)
                            {
                                if (!string.IsNullOrWhiteSpace(itemCls.item_clsno))
                                {
                                    // When the class name is blank the title falls back to 未知类名.
                                    // The title then gets a quantity or amount suffix after a line
                                    // break.
                                    title = string.IsNullOrWhiteSpace(itemCls.item_clsname) ? "未知类名" : itemCls.item_clsname.Trim();
                                    field = saleText + "qty_" + itemCls.item_clsno.Trim();
                                    if (fields.IndexOf(field.ToLower()) == -1)
                                    {
                                        t_sys_grid_column_setting sale = new t_sys_grid_column_setting()
                                        {
                                            flag = "RptVipRebateSum",
                                            field = field,
                                            title = title + "<br />(数量)",
                                            width = 60,
                                            align = "center",
                                            halign = "center",
                                            formatter = "qty",
                                            editable = "0",
                                            editor = "",
                                            sortable = "0",
                                            hidden = "0",
                                            checkbox = "0",
                                            isPrint = "1",
                                            styler = "",
                                            orderIndex = saleIndex,
                                            operId = "alias"
                                        };
                                        saleIndex++;
                                        saleInsertIndex++;
                                        retCols.Insert(saleInsertIndex, sale);
                                    }
                                    field = saleText + "amt_" + itemCls.item_clsno.Trim();
                                    if (fields.IndexOf(field.ToLower()) == -1)
                                    {
                                        t_sys_grid_column_setting amt = new t_sys_grid_column_setting()
                                        {
                                            flag = "RptVipRebateSum",
                                            field = field,
                                            title = title + "<br />(金额)",
                                            width = 60,
                                            align = "center",
                                            halign = "center",
                                            formatter = "qty",
                                            editable = "0",
                                            editor = "",
                                            sortable = "0",
                                            hidden = "0",
                                            checkbox = "0",
                                            isPrint = "1",
                                            styler = "",
                                            orderIndex = saleIndex,
                                            operId = "alias"
                                        };
                                        saleIndex++;
                                        saleInsertIndex++;
                                        retCols.Insert(saleInsertIndex, amt);
                                    }
                                }
                            }

                            // Skips three list positions past the last sale column before the
                            // rebate columns. With two classes the last sale column sits at 7, so
                            // the index becomes 10 and the first rebate column is inserted at 11.
                            saleInsertIndex += 3;
                            // Same pattern for rebate columns, numbered from rebIndex 63 upward.
                            // With classes 01 and 02, reb_cls_qty_01, reb_cls_amt_01,
                            // reb_cls_qty_02 and reb_cls_amt_02 get 63 to 66 at positions 11 to
                            // 14.
                            foreach (var itemCls in itemClss)
                            {
                                if (!string.IsNullOrWhiteSpace(itemCls.item_clsno))
                                {
                                    title = string.IsNullOrWhiteSpace(itemCls.item_clsname) ? "未知类名" : itemCls.item_clsname.Trim();
                                    field = rebText + "qty_" + itemCls.item_clsno.Trim();
                                    if (fields.IndexOf(field.ToLower()) == -1)
                                    {
                                        t_sys_grid_column_setting sale = new t_sys_grid_column_setting()
                                        {
                                            flag = "RptVipRebateSum",
                                            field = field,
                                            title = title + "<br />(数量)",
                                            width = 60,
                                            align = "center",
                                            halign = "center",
                                            formatter = "qty",
                                            editable = "0",
                                            editor = "",
                                            sortable = "0",
                                            hidden = "0",
                                            checkbox = "0",
                                            isPrint = "1",
                                            styler = "",
                                            orderIndex = rebIndex,
                                            operId = "alias"
                                        };
                                        rebIndex++;
                                        saleInsertIndex++;
                                        retCols.Insert(saleInsertIndex, sale);
                                    }
                                    field = rebText + "amt_" + itemCls.item_clsno.Trim();
                                    if (fields.IndexOf(field.ToLower()) == -1)
                                    {
                                        t_sys_grid_column_setting amt = new t_sys_grid_column_setting()
                                        {
                                            flag = "RptVipRebateSum",
                                            field = field,
                                            title = title + "<br />(金额)",
                                            width = 60,
                                            align = "center",
                                            halign = "center",
                                            formatter = "qty",
                                            editable = "0",
                                            editor = "",
                                            sortable = "0",
                                            hidden = "0",
                                            checkbox = "0",
                                            isPrint = "1",
                                            styler = "",
                                            orderIndex = rebIndex,
                                            operId = "alias"
                                        };
                                        rebIndex++;
                                        saleInsertIndex++;
                                        retCols.Insert(saleInsertIndex, amt);
                                    }
                                }
                            }

                        }
                    }
                }



                if (retCols != null && retCols.Count > 0)
                {
                    // The item selection grid always returns every column as sortable, whatever
                    // earlier steps set.
                    if (gridFlag == "SelectItemGrid")
                    {
                        foreach (var col in retCols)
                        {
                            if (string.IsNullOrEmpty(col.sortable) || !col.sortable.Equals("1"))
                            {
                                col.sortable = "1";
                            }
                        }
                    }
                }

                // OrderBy is stable, so list positions, including those chosen by the inserts
                // above, only break ties between columns with equal orderIndex.
                List<t_sys_grid_column_setting> retSort = retCols.OrderBy(p => p.orderIndex).ToList();
                List<GridColumnDTO> retDto = ConvertGridColumns(retSort);
                if (retDto != null && retDto.Count > 0)
                {
                    retDtos.AddRange(retDto);
                }

                return retDtos;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// 栏目设置完后，栏目有对应权限管理的栏目显示与否,过滤隐藏权限对应的栏目
        /// 新需求：加上打印模式的列，共用方法中已过滤
        /// </summary>
        /// <param name="gridFlag"></param>
        /// <param name="operId"></param>
        /// <param name="retCols"></param>
        private void CustomizeColumns(string gridFlag, string operId, List<t_sys_grid_column_setting> retCols)
        {
            ///客制化处理：根据系统参数过滤相应列
            DealSystemSetting(gridFlag, retCols);

            ///客制化处理：此处理最好放到生成相应表格列表程序里面，如SISS.ESHOP5.Application/StockSearchAppService.cs里的GetICInfoToNewStockIns
            ///因为适合当前场合而写，不一定适合以后的场合
            #region
            if (gridFlag.Equals("BarcodeStockInfoDTO"))
            {
                ///根据操作员权限过滤库存数量(好像不完全对：实际根据盘点权限过滤好些)
                OperGrantService ogs = new OperGrantService();
                // For BarcodeStockInfoDTO the stock_qty column is removed when the operator fails
                // the HasStockRight check. Other flags skip this block.
                if (!ogs.HasStockRight(operId))
                {
                    retCols.RemoveAll(a => a.field.Equals("stock_qty"));
                }
            }
            #endregion

            ///根据操作员权限，过滤对应权限栏目显示与否
            using (EvmetorRepository rp = new EvmetorRepository())//包容范畴内，实际生成栏目时已经判断过，此处处理暂时只为加快统一管理
            {
                // The overlay needs both an operator id and a grid flag. If either is empty, the
                // columns are returned as built.
                if (!string.IsNullOrEmpty(operId) && !string.IsNullOrEmpty(gridFlag))
                {
                    // Loads this operator's saved rows for the flag. If there are none, the method
                    // returns here and the columns keep their built values.
                    List<t_sys_grid_column_setting> cols = rp.Query<t_sys_grid_column_setting, int?>(t => t.flag == gridFlag && t.operId == operId, t => t.orderIndex, true).ToList();
                    if (!cols.Any()) return;

                    foreach (t_sys_grid_column_setting col in retCols)
                    {
                        // Matches on the column's own flag and field, so a column whose flag
                        // differs from the saved rows is not overlaid. Only width, orderIndex,
                        // hidden, isPrint and title are copied. Saved rows for fields not in
                        // retCols are ignored. This runs after DealSystemSetting, so a saved width
                        // replaces one taken from system settings.
                        t_sys_grid_column_setting curCol = cols.FirstOrDefault(e => e.flag == col.flag && e.field == col.field);
                        if (curCol != null)
                        {
                            col.width = curCol.width;
                            col.orderIndex = curCol.orderIndex;
                            col.hidden = curCol.hidden;
                            col.isPrint = curCol.isPrint;
                            col.title = curCol.title; //将数据库中修改过的标题设置过去
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 处理(商品)附加属性列,切记在根据操作员权限、客制化需求过滤之前使用此方法
        /// </summary>
        /// <param name="gridFlag"></param>
        /// <param name="cols"></param>
        /// <returns></returns>
        public void DealItemAdditionalVipps(string gridFlag, List<t_sys_grid_column_setting> cols)
        {
            // Only RptVipInfoQuery gets extra columns here. Every other flag leaves cols
            // unchanged.
            IVipSettingService vipSetting = new VipSettingService();
            switch (gridFlag)
            {
                case "RptVipInfoQuery":
                    string propName = "";
                    // serial is raised before each add, so used properties get consecutive
                    // orderIndex values from 901 whatever their number. If only properties 2 and 5
                    // are used, annex_property2 gets 901 and annex_property5 gets 902.
                    int serial = 900;
                    for (int i = 1; i <= 10; i++)
                    {
                        // UseProp reports whether member property i, from 1 to 10, is in use and
                        // passes its display name back through propName. That name becomes the
                        // column title.
                        if (vipSetting.UseProp(i, ref propName))
                        {
                            serial++;
                            t_sys_grid_column_setting col = new t_sys_grid_column_setting()
                            {
                                flag = gridFlag,
                                field = string.Format("annex_property{0}", i.ToString()),
                                title = propName,
                                width = 100,
                                align = "left",
                                halign = "center",
                                formatter = "",
                                editor = "",
                                sortable = "",
                                hidden = "0",
                                checkbox = "",
                                isPrint = "1",
                                styler = "",
                                orderIndex = serial,
                                operId = ""
                            };
                            cols.Add(col);
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// For the listed sheet and report grids, appends up to six item property columns,
        /// pro_code1 to pro_code6. For every flag it then passes the same list to
        /// DealItemAdditionalVipps for member property columns.
        /// </summary>
        private void DealItemAdditionalProps(string gridFlag, List<t_sys_grid_column_setting> cols)
        {
            switch (gridFlag)
            {
                case "POGrid":
                case "PIGrid":
                case "ROGrid":
                case "SSGrid":
                case "SOGrid":
                case "RIGrid":
                case "YPGrid":
                case "CRGrid":
                case "OOGrid":
                case "IOGrid":
                case "PCGrid":
                case "DYGrid":
                case "APGrid":
                case "DOGrid":
                case "DIGrid":
                case "TYGrid":
                case "TOGrid":
                case "TIGrid":
                case "TAGrid":
                case "TCGrid":
                case "TNGrid":
                case "RptDeliveryProfitItem":
                case "RptDirectDeliveryDetailQuery":
                case "RptDirectDeliveryQueryItemBranch":
                case "RptReplenishTrace":
                case "RptReplenishTraceDO":
                case "RptReplenishTraceShort":
                case "RptReplenishTraceStoreBranchItem":
                case "RptReplenishTraceSum":
                case "RptPromotionSumQuery":
                case "PurOrderStatus":
                case "RptPurAnalysis":
                case "RptPurchaseDetailQuery":
                case "RptPurchaseItemQueryItem":
                case "RptPurchaseROItemQueryItem":
                case "RptBadsaleItem":
                case "RptProfitAnalysisItem":
                case "RptProfitAnalysisItemNoGroup":
                case "RptDaysumAnalysis":
                case "RptGoodSalesQty":
                case "RptStockRateItem":
                case "RptWeeksumAnalysis":
                case "RptSaleAnalysisItem":
                case "RptSaleAnalysisItemNoGroup":
                case "RptSaleBaseFlagItemSn":
                case "RptSaleBaseFlagItemBadSn":
                case "RptSaleFlow":
                case "RptOverStock":
                case "RptStockCare":
                case "RptStockInOut":
                case "RptStockQueryWS":
                case "RptStockQueryItem":
                case "RptStockWarning":
                case "RptSSItemQuery":
                case "RptWholesaleItemClsQueryItemSummary":
                case "RptWholesaleProfitItemSummary":
                case "RptItemQuery":
                case "WsmOrderStatus":
                case "RptIOSheetAnalysisItem":
                case "RptStockAdjustQueryTop":
                    {
                        string itemProp = "";
                        // Each property is checked on its own. When used, it is added with its
                        // name as title and a fixed orderIndex from 881 to 886, so the relative
                        // order stays the same even when some properties are off.
                        if (_iSet.UseProp1(ref itemProp))
                        {
                            t_sys_grid_column_setting col = new t_sys_grid_column_setting()
                            {
                                flag = gridFlag,
                                field = "pro_code1",
                                title = itemProp,
                                width = 100,
                                align = "left",
                                halign = "center",
                                formatter = "",
                                editor = "",
                                sortable = "",
                                hidden = "0",
                                checkbox = "",
                                isPrint = "1",
                                styler = "",
                                orderIndex = 881,
                                operId = ""
                            };
                            cols.Add(col);
                        }
                        if (_iSet.UseProp2(ref itemProp))
                        {
                            t_sys_grid_column_setting col = new t_sys_grid_column_setting()
                            {
                                flag = gridFlag,
                                field = "pro_code2",
                                title = itemProp,
                                width = 100,
                                align = "left",
                                halign = "center",
                                formatter = "",
                                editor = "",
                                sortable = "",
                                hidden = "0",
                                checkbox = "",
                                isPrint = "1",
                                styler = "",
                                orderIndex = 882,
                                operId = ""
                            };
                            cols.Add(col);
                        }
                        if (_iSet.UseProp3(ref itemProp))
                        {
                            t_sys_grid_column_setting col = new t_sys_grid_column_setting()
                            {
                                flag = gridFlag,
                                field = "pro_code3",
                                title = itemProp,
                                width = 100,
                                align = "left",
                                halign = "center",
                                formatter = "",
                                editor = "",
                                sortable = "",
                                hidden = "0",
                                checkbox = "",
                                isPrint = "1",
                                styler = "",
                                orderIndex = 883,
                                operId = ""
                            };
                            cols.Add(col);
                        }
                        if (_iSet.UseProp4(ref itemProp))
                        {
                            t_sys_grid_column_setting col = new t_sys_grid_column_setting()
                            {
                                flag = gridFlag,
                                field = "pro_code4",
                                title = itemProp,
                                width = 100,
                                align = "left",
                                halign = "center",
                                formatter = "",
                                editor = "",
                                sortable = "",
                                hidden = "0",
                                checkbox = "",
                                isPrint = "1",
                                styler = "",
                                orderIndex = 884,
                                operId = ""
                            };
                            cols.Add(col);
                        }
                        if (_iSet.UseProp5(ref itemProp))
                        {
                            t_sys_grid_column_setting col = new t_sys_grid_column_setting()
                            {
                                flag = gridFlag,
                                field = "pro_code5",
                                title = itemProp,
                                width = 100,
                                align = "left",
                                halign = "center",
                                formatter = "",
                                editor = "",
                                sortable = "",
                                hidden = "0",
                                checkbox = "",
                                isPrint = "1",
                                styler = "",
                                orderIndex = 885,
                                operId = ""
                            };
                            cols.Add(col);
                        }

                        if (_iSet.UseProp6(ref itemProp))
                        {
                            t_sys_grid_column_setting col = new t_sys_grid_column_setting()
                            {
                                flag = gridFlag,
                                field = "pro_code6",
                                title = itemProp,
                                width = 100,
                                align = "left",
                                halign = "center",
                                formatter = "",
                                editor = "",
                                sortable = "",
                                hidden = "0",
                                checkbox = "",
                                isPrint = "1",
                                styler = "",
                                orderIndex = 886,
                                operId = ""
                            };
                            cols.Add(col);
                        }
                    }
                    break;
                default:
                    break;
            }

            //处理会员资料附属属性列
            DealItemAdditionalVipps(gridFlag, cols);
        }

        /// <summary>
        /// 客制化处理：根据系统参数过滤相应列，如删除或更改列的宽度
        /// </summary>
        /// <param name="gridFlag"></param>
        /// <param name="cols"></param>
        private void DealSystemSetting(string gridFlag, List<t_sys_grid_column_setting> cols)
        {
            // Only SelectItemGrid is adjusted. For any other flag the method returns before any
            // setting is read.
            if (gridFlag != "SelectItemGrid")//这里需扩充到任意需要客制化列表
            {
                return;
            }

            int itemNoSetFlag = _sysSet.ItemNoSetting();
            t_sys_grid_column_setting item_no = cols.FirstOrDefault(p => p.field == "item_no");

            int itemNameSetFlag = _sysSet.ItemNameSetting();
            t_sys_grid_column_setting item_name = cols.FirstOrDefault(p => p.field == "item_name");

            int itemSizeSetFlag = _sysSet.ItemSizeSetting();
            t_sys_grid_column_setting item_size = cols.FirstOrDefault(p => p.field == "item_size");

            int itemSubnoSetFlag = _sysSet.ItemSubnoSetting();
            t_sys_grid_column_setting item_subno = cols.FirstOrDefault(p => p.field == "item_subno");

            // Each of the four settings is handled the same way: 0 removes the column, a value
            // above 1 becomes its width, and 1 or a negative value leaves it as built. For
            // example, ItemNoSetting returning 120 sets item_no to width 120.
            if (item_no != null)
            {
                if (itemNoSetFlag == 0)  //0：隐藏
                {
                    cols.Remove(item_no);
                }
                else if (itemNoSetFlag > 1)
                {
                    item_no.width = itemNoSetFlag;
                }
            }


            if (item_size != null)
            {
                if (itemSizeSetFlag == 0)  //0：隐藏
                {
                    cols.Remove(item_size);
                }
                else if (itemSizeSetFlag > 1)
                {
                    item_size.width = itemSizeSetFlag;
                }
            }

            if (item_subno != null)
            {
                if (itemSubnoSetFlag == 0)  //0：隐藏
                {
                    cols.Remove(item_subno);
                }
                else if (itemSubnoSetFlag > 1)
                {
                    item_subno.width = itemSubnoSetFlag;
                }
            }

            if (item_name != null)
            {
                if (itemNameSetFlag == 0)  //0：隐藏
                {
                    cols.Remove(item_name);
                }
                else if (itemNameSetFlag > 1)
                {
                    item_name.width = itemNameSetFlag;
                }
            }
        }

        /// <summary>
        /// 处理表格列权限
        /// </summary>
        /// <param name="gridFlag"></param>
        /// <param name="operId"></param>
        /// <param name="sheetType"></param>
        /// <param name="cols"></param>
        private void DealColumnsWithOperRights(string gridFlag, string operId, string sheetType, List<t_sys_grid_column_setting> cols)
        {
            // The factory chooses a rights rule by grid flag and sheet type. A null result means
            // no rule applies, and cols is left unchanged.
            IGridColumnCtrl iGridColumnCtrl = GridColumnGrantCtrlFactory.CreateGridColumnCtrl(gridFlag, sheetType);
            if (iGridColumnCtrl == null)
            {
                return;
            }
            iGridColumnCtrl.DealColumnsWithOperRights(operId, cols);
        }

        /// <summary>
        /// 转换
        /// </summary>
        /// <param name="cols"></param>
        /// <returns></returns>
        private List<GridColumnDTO> ConvertGridColumns(List<t_sys_grid_column_setting> cols)
        {
            // checkbox, hidden, sortable and editable become true only for the exact string "1";
            // null or any other text gives false. isPrint stays a string, the other fields are
            // copied as they are, and the input order is kept.
            List<GridColumnDTO> retDto = new List<GridColumnDTO>();
            foreach (t_sys_grid_column_setting col in cols)
            {
                GridColumnDTO dto = new GridColumnDTO();
                dto.align = col.align;
                dto.checkbox = col.checkbox == "1";
                dto.editor = col.editor;
                dto.field = col.field;
                dto.flag = col.flag;
                dto.formatter = col.formatter;
                dto.halign = col.halign;
                dto.hidden = col.hidden == "1";
                dto.orderIndex = col.orderIndex;
                dto.sortable = col.sortable == "1";
                dto.editable = col.editable == "1";
                dto.styler = col.styler;
                dto.isPrint = col.isPrint;
                dto.title = col.title;
                dto.width = col.width;
                retDto.Add(dto);
            }
            return retDto;
        }

        /// <summary>
        /// 处理表格列规格特征
        /// </summary>
        /// <param name="gridFlag"></param>
        /// <param name="sheetType"></param>
        /// <param name="cols"></param>
        private void DealGridColumnSpec(string gridFlag, string sheetType, List<t_sys_grid_column_setting> cols)
        {
            // As with the rights step, a null spec from the factory means the grid has no spec,
            // and the list is not changed.
            IGridColumnSpec iGridColumnSpec = GridColumnSpecFactory.CreateGridColumnSpec(gridFlag, sheetType);
            if (iGridColumnSpec == null)
            {
                return;
            }
            iGridColumnSpec.Spec(cols);
        }
    }
}
