using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Yun;

namespace EVMETOR.ESHOP5.Application
{
    public partial class GridCommonAppService : BaseAppService
    {
        private IItemSettingService _iSet = null;        //商品档案服务
        private ISysSettingService _sysSet = null;        //系统设置服务

        public GridCommonAppService()
            : base()
        {
            _iSet = new ItemSettingService();
            _sysSet = new SysSettingService();
        }

        #region 私有重载方法
        /// <summary>
        /// 创建t_sys_grid_column_setting对象
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        private t_sys_grid_column_setting CreateColumnSetting( GridColumnDTO dto, string operId )
        {
            // Nullable flags are stored as "1"/"0" strings, and a missing value becomes "0". So a
            // DTO without hidden or sortable set is saved as visible and not sortable.
            t_sys_grid_column_setting setting = new t_sys_grid_column_setting
            {
                field = dto.field,
                flag = dto.flag,
                hidden = dto.hidden.HasValue ? ( dto.hidden.Value == true ? "1" : "0" ) : "0",
                orderIndex = dto.orderIndex,
                sortable = dto.sortable.HasValue ? ( dto.sortable.Value == true ? "1" : "0" ) : "0",
                title = dto.title,
                width = dto.width,
                operId = operId,
                isPrint = dto.isPrint
            };

            return setting;
        }

        /// <summary>
        /// 加载表格列
        /// </summary>
        /// <param name="gridFlag"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        public virtual List<GridColumnDTO> LoadGridColumns( string gridFlag, string sheetType, string operId, string gridPattern = null )
        {
            List<GridColumnDTO> lst = new List<GridColumnDTO>();
            try
            {
                // A YunReport request names its report through the sheet type. The grid flag is
                // replaced with the report file's local base name before any lookup, so every
                // later step runs against that name.
                if( gridFlag == "YunReport" )
                {
                    YunReportFile yunReport = YunReportUtils.GetReportFileInfo( sheetType, YunReportFileType.GridJson);
                    gridFlag = yunReport.LocalFileBaseName;
                }
                // Unknown grid flags return an empty list instead of failing. Flags under the
                // Patch prefix skip this check and still go on to Clone.
                if( !ColsDefaultSetting.DefaultExists( gridFlag ) && !gridFlag.StartsWith( "EVMETOR.ESHOP5.Patch" ) ) return lst;
                // Work on a clone so the adjustments below never change the cached defaults shared
                // across requests.
                List<t_sys_grid_column_setting> cols = ColsDefaultSetting.Clone( gridFlag );
                if( !string.IsNullOrEmpty( gridPattern ) )
                {
                    // Steps run in a fixed order: pattern, rights, extra item attributes, spec,
                    // operator customisation, then the special-customer overrides. Each step sees
                    // the result of the ones before it, so reordering changes which rule wins.
                    DealColumnsForGridPattern( gridPattern, gridFlag, cols );
                }
                DealColumnsWithOperRights( gridFlag, operId, sheetType, cols );
                DealItemAdditionalProps( gridFlag, cols );
                DealGridColumnSpec( gridFlag, sheetType, cols );
                CustomizeColumns( gridFlag, operId, cols );
                //针对特殊客户USR-3251号 修改列头
                SpecialCustomerExtendHelper.DealColumns2SpecialCustomer( cols, gridFlag, sheetType, operId );
                //只加返利分类数据
                if( cols != null && cols.Count > 0 && gridFlag == "EVMETOR.ESHOP5.Patch.RptVipRebateSum" )
                {
                    // Top-level categories are those whose code is exactly two characters long.
                    // Each one gets quantity and amount columns in both the sale block and the
                    // rebate block.
                    List<t_bd_item_cls> entityList = Repository.t_bd_item_cls.Where( a => a.item_clsno.Length == 2 ).ToList();
                    if( entityList != null && entityList.Count() > 0 )
                    {
                        // Field names already on the grid. A generated column is added only when
                        // its lowercased name is not in this list, so stored columns are never
                        // duplicated.
                        List<string> fields = cols.Select( c => c.field ).ToList();
                        // Sale columns get sort keys from 19 upward and rebate columns from 63
                        // upward. Two categories give sale keys 19..22 and rebate keys 63..66. The
                        // final OrderBy on orderIndex decides the displayed order, not the insert
                        // position.
                        int orderIndex = 19;
                        // The index is incremented before each insert, so the first sale column
                        // lands at position 4 and each later one follows the previous.
                        int currentIndex = 3;
                        int rebIndex = 63;
                        string saleCls = "sale_cls_";
                        string rebCls = "reb_cls_";
                        string filed = string.Empty;
                        string title = string.Empty;
                        foreach( var item in entityList )
                        {
                            // Categories without a code would produce an unusable field name, so
                            // they are skipped.
                            if( string.IsNullOrWhiteSpace( item.item_clsno ) )
                            {
                                continue;
                            }
                            // A category with no name still gets columns, titled with a
                            // placeholder.
                            title = string.IsNullOrWhiteSpace( item.item_clsname ) ? "未知类名" : item.item_clsname.Trim();
                            filed = saleCls + "qty_" + item.item_clsno.Trim();
                            if( fields.IndexOf( filed.ToLower() ) == -1 )
                            {
                                t_sys_grid_column_setting setting = new t_sys_grid_column_setting
                                {
                                    flag = "RptVipRebateSum",
                                    field = filed,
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
                                    orderIndex = orderIndex,
                                    operId = "alias"
                                };
                                orderIndex++;
                                currentIndex++;
                                cols.Insert( currentIndex, setting );
                            }

                            filed = saleCls + "amt_" + item.item_clsno.Trim();
                            if( fields.IndexOf( filed.ToLower() ) == -1 )
                            {
                                t_sys_grid_column_setting setting = new t_sys_grid_column_setting
                                {
                                    flag = "RptVipRebateSum",
                                    field = filed,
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
                                    orderIndex = orderIndex,
                                    operId = "alias"
                                };
                                orderIndex++;
                                currentIndex++;
                                cols.Insert( currentIndex, setting );
                            }
                        }

                        // Skip three positions after the last sale column before the rebate block.
                        // With two categories the sale columns occupy 4..7, and the rebate columns
                        // start at 11.
                        currentIndex = currentIndex + 3;
                        foreach( var item in entityList )
                        {
                            if( string.IsNullOrWhiteSpace( item.item_clsno ) )
                            {
                                continue;
                            }
                            title = string.IsNullOrWhiteSpace( item.item_clsname ) ? "未知类名" : item.item_clsname.Trim();
                            filed = rebCls + "qty_" + item.item_clsno.Trim();
                            if( fields.IndexOf( filed.ToLower() ) == -1 )
                            {
                                t_sys_grid_column_setting setting = new t_sys_grid_column_setting
                                {
                                    flag = "RptVipRebateSum",
                                    field = filed,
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
                                currentIndex++;
                                cols.Insert( currentIndex, setting );
                            }

                            filed = rebCls + "amt_" + item.item_clsno.Trim();
                            if( fields.IndexOf( filed.ToLower() ) == -1 )
                            {
                                t_sys_grid_column_setting setting = new t_sys_grid_column_setting
                                {
                                    flag = "RptVipRebateSum",
                                    field = filed,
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
                                currentIndex++;
                                cols.Insert( currentIndex, setting );
                            }
                        }
                    }
                }

                //商品选择无论如何都要是可排序，暂时在后台定义去掉勾的列
                //【商品选择】表格抬头ATP，可排序
                if( cols != null && cols.Count > 0 && gridFlag == "SelectItemGrid" )
                {
                    foreach( var c in cols )
                    {
                        if( string.IsNullOrEmpty( c.sortable ) || !c.sortable.Equals( "1" ) )
                        {
                            c.sortable = "1";
                        }
                    }
                }

                // Sort by orderIndex so generated and customised columns appear in their key order
                // regardless of list position.
                List<t_sys_grid_column_setting> sortCols = cols.OrderBy( p => p.orderIndex ).ToList();

                List<GridColumnDTO> dtos = ConvertGridColumns( sortCols );
                if( dtos != null && dtos.Count > 0 )
                {
                    lst.AddRange( dtos );
                }
                return lst;
            }
            catch( Exception ex )
            {
                // Rethrowing this way resets the stack trace to this method.
                throw ex;
            }
        }

        /// <summary>
        /// 原始表格列 与 设置后的列差异合并
        /// </summary>
        /// <param name="gridFlag"></param>
        /// <returns></returns>
        public virtual List<GridColumnDTO> LoadDefaultGridColumns( string gridFlag, string sheetType, string operId, string gridPattern = null )
        {
            List<GridColumnDTO> lst = new List<GridColumnDTO>();
            try
            {
                if( gridFlag == "YunReport" )
                {
                    YunReportFile yunReport = YunReportUtils.GetReportFileInfo( sheetType, YunReportFileType.GridJson );
                    gridFlag = yunReport.LocalFileBaseName;
                }
                // Only flags with stored defaults are served here; the Patch prefix gets no
                // exception.
                if( !ColsDefaultSetting.DefaultExists( gridFlag ) ) return lst;
                List<t_sys_grid_column_setting> cols = ColsDefaultSetting.Clone( gridFlag );
                if( !string.IsNullOrEmpty( gridPattern ) )
                {
                    DealColumnsForGridPattern( gridPattern, gridFlag, cols );
                }
                // Extra item attributes are added before operator rights here, the reverse of
                // LoadGridColumns. So rights can also act on the attribute columns.
                DealItemAdditionalProps( gridFlag, cols );
                DealColumnsWithOperRights( gridFlag, operId, sheetType, cols );
                DealGridColumnSpec( gridFlag, sheetType, cols );
                //针对特殊客户USR-3251号 修改列头
                SpecialCustomerExtendHelper.DealColumns2SpecialCustomer( cols, gridFlag, sheetType, operId );
                List<GridColumnDTO> dtos = ConvertGridColumns( cols );
                if( dtos != null && dtos.Count > 0 )
                {
                    lst.AddRange( dtos );
                }
                return lst;
            }
            catch( Exception ex )
            {
                throw ex;
            }
        }

        /// <summary>
        /// 加载默认表格列
        /// </summary>
        /// <param name="gridFlag"></param>
        /// <returns></returns>
        public virtual List<GridColumnDTO> LoadAllDefaultGridColumns( string gridFlag, string sheetType, string gridPattern = null )
        {
            // The full default set is built as if for operator 1001, so rights and
            // special-customer rules are evaluated for that fixed operator.
            return LoadDefaultGridColumns( gridFlag, sheetType, "1001", gridPattern );
        }
        #endregion

        /// <summary>
        /// 加载默认表格列
        /// </summary>
        /// <param name="gridFlag"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        public virtual List<GridColumnDTO> LoadGridColumns( string gridFlag, string operId )
        {
            List<GridColumnDTO> lst = new List<GridColumnDTO>();
            try
            {
                if( !ColsDefaultSetting.DefaultExists( gridFlag ) ) return lst;
                List<t_sys_grid_column_setting> cols = ColsDefaultSetting.Clone( gridFlag );
                DealItemAdditionalProps( gridFlag, cols );
                CustomizeColumns( gridFlag, operId, cols );
                List<GridColumnDTO> dtos = ConvertGridColumns( cols );
                if( dtos != null && dtos.Count > 0 )
                {
                    lst.AddRange( dtos );
                }
                return lst;
            }
            catch( Exception ex )
            {
                throw ex;
            }
        }

        /// <summary>
        /// Applies system length settings to the item selection grid only. A value of 0 removes the
        /// column, a value above 1 becomes its width, and 1 leaves the stored width unchanged.
        /// </summary>
        private void DealSystemSetting( string gridFlag, List<t_sys_grid_column_setting> cols )
        {
            if( gridFlag != "SelectItemGrid" ) return;
            // Each setting is read and its column looked up before any removal, so removing one
            // column does not affect finding the others.
            int ItemNoSize = _sysSet.ItemNoSetting();
            t_sys_grid_column_setting col_ItemNo = cols.FirstOrDefault( p => p.field == "item_no" );
            int ItemNameSize = _sysSet.ItemNameSetting();
            t_sys_grid_column_setting col_ItemName = cols.FirstOrDefault( p => p.field == "item_name" );
            int ItemSizeSize = _sysSet.ItemSizeSetting();
            t_sys_grid_column_setting col_ItemSize = cols.FirstOrDefault( p => p.field == "item_size" );
            int ItemSubnoSize = _sysSet.ItemSubnoSetting();
            t_sys_grid_column_setting col_ItemSubNo = cols.FirstOrDefault( p => p.field == "item_subno" );
            if( col_ItemNo != null )
            {
                if( ItemNoSize == 0 )
                {
                    cols.Remove( col_ItemNo );
                }
                else if( ItemNoSize > 1 )
                {
                    col_ItemNo.width = ItemNoSize;
                }
            }
            if( col_ItemSize != null )
            {
                if( ItemSizeSize == 0 )
                {
                    cols.Remove( col_ItemSize );
                }
                else if( ItemSizeSize > 1 )
                {
                    col_ItemSize.width = ItemSizeSize;
                }
            }
            if( col_ItemSubNo != null )
            {
                if( ItemSubnoSize == 0 )
                {
                    cols.Remove( col_ItemSubNo );
                }
                else if( ItemSubnoSize > 1 )
                {
                    col_ItemSubNo.width = ItemSubnoSize;
                }
            }
            if( col_ItemName != null )
            {
                if( ItemNameSize == 0 )
                {
                    cols.Remove( col_ItemName );
                    // Item name is handled last, so returning early here skips nothing.
                    return;
                }
                if( ItemNameSize > 1 )
                {
                    col_ItemName.width = ItemNameSize;
                }
            }
        }

        /// <summary>
        /// 表格列权限控制
        /// </summary>
        /// <param name="gridFlag"></param>
        /// <param name="operId"></param>
        /// <param name="cols"></param>
        private void DealColumnsWithOperRights( string gridFlag, string operId, string sheetType, List<t_sys_grid_column_setting> cols )
        {
            // Grids without a rights controller keep all columns unchanged.
            IGridColumnCtrl gridCtrl = GridColumnGrantCtrlFactory.CreateGridColumnCtrl( gridFlag, sheetType );
            if( gridCtrl == null ) return;
            gridCtrl.DealColumnsWithOperRights( operId, cols );
        }

        /// <summary>
        /// 处理不同公式的表格列
        /// </summary>
        /// <param name="gridPattern"></param>
        /// <param name="gridFlag"></param>
        /// <param name="cols"></param>
        private void DealColumnsForGridPattern( string gridPattern, string gridFlag, List<t_sys_grid_column_setting> cols )
        {
            // The pattern's column handler is used without a null check. A pattern that has no
            // handler for this grid flag throws here, and the load methods rethrow it.
            IGridPatternFactory gradPattern = new GridPatternFactory( gridPattern );
            IGridPatternCollumn gridCols = gradPattern.GridPatternCollumn( gridFlag );
            gridCols.DealColumns( cols );
        }

        /// <summary>
        /// 转换格式
        /// </summary>
        /// <param name="cols"></param>
        /// <returns></returns>
        private List<GridColumnDTO> ConvertGridColumns( List<t_sys_grid_column_setting> cols )
        {
            List<GridColumnDTO> lst = new List<GridColumnDTO>();
            foreach( t_sys_grid_column_setting col in cols )
            {
                GridColumnDTO data = new GridColumnDTO()
                {
                    align = col.align,
                    checkbox = col.checkbox == "1" ? true : false,
                    editor = col.editor,
                    field = col.field,
                    flag = col.flag,
                    formatter = col.formatter,
                    halign = col.halign,
                    hidden = col.hidden == "1" ? true : false,
                    orderIndex = col.orderIndex,
                    sortable = col.sortable == "1" ? true : false,
                    editable = col.editable == "1" ? true : false,
                    styler = col.styler,
                    isPrint = col.isPrint,
                    title = col.title,
                    width = col.width,

                };
                lst.Add( data );
            }
            return lst;
        }

        /// <summary>
        /// 处理表格列Spec
        /// </summary>
        /// <param name="cols"></param>
        private void DealGridColumnSpec( string gridFlag, string sheetType, List<t_sys_grid_column_setting> cols )
        {
            // A null spec means this grid and sheet type combination has no special column rules.
            IGridColumnSpec gridSpec = GridColumnSpecFactory.CreateGridColumnSpec( gridFlag, sheetType );
            if( gridSpec == null ) return;
            gridSpec.Spec( cols );
        }
    }
}
