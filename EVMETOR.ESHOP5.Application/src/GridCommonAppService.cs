/*
 * Builds column lists for data grids. Each load clones the registered default columns for a grid
 * flag, runs the copy through a fixed chain of adjustment steps, and then converts the result to
 * DTOs. LoadDefaultGridColumns applies the pattern, item-property, operator-rights, column-spec
 * and special-customer steps. LoadGridColumns applies item properties and then the operator's own
 * customizations. CreateColumnSetting maps a DTO back to a setting row. An unknown grid flag
 * yields an empty list rather than null.
 */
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
        /// <summary>
        /// Both services are created in the constructor, so each instance holds its own pair.
        /// </summary>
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
            // Nullable booleans are stored as "1"/"0" strings, and null is stored as "0". For
            // example, hidden = true gives "1", and hidden = null gives "0".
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
        /// 原始表格列 与 设置后的列差异合并
        /// </summary>
        /// <param name="gridFlag"></param>
        /// <returns></returns>
        public virtual List<GridColumnDTO> LoadDefaultGridColumns( string gridFlag, string sheetType, string operId, string gridPattern = null )
        {
            List<GridColumnDTO> lst = new List<GridColumnDTO>();
            try
            {
                // For "YunReport", the sheet type names a report file, and that file's local base
                // name replaces the flag for every later step.
                if( gridFlag == "YunReport" )
                {
                    YunReportFile yunReport = YunReportUtils.GetReportFileInfo( sheetType, YunReportFileType.GridJson );
                    gridFlag = yunReport.LocalFileBaseName;
                }
                // Returns the empty list without running any step.
                if( !ColsDefaultSetting.DefaultExists( gridFlag ) ) return lst;
                List<t_sys_grid_column_setting> cols = ColsDefaultSetting.Clone( gridFlag );
                // The pattern step runs only for a non-empty pattern.
                if( !string.IsNullOrEmpty( gridPattern ) )
                {
                    DealColumnsForGridPattern( gridPattern, gridFlag, cols );
                }
                // These steps run in a fixed order on the same list, and each one sees what the
                // previous step left.
                DealItemAdditionalProps( gridFlag, cols );
                DealColumnsWithOperRights( gridFlag, operId, sheetType, cols );
                DealGridColumnSpec( gridFlag, sheetType, cols );
                //针对特殊客户USR-3251号 修改列头
                SpecialCustomerExtendHelper.DealColumns2SpecialCustomer( cols, gridFlag, sheetType, operId );
                List<GridColumnDTO> dtos = ConvertGridColumns( cols );
                // If conversion gives null or nothing, the caller still receives an empty list.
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
            // Delegates with a fixed operator id, so the rights and special-customer steps run for
            // that id instead of one supplied by the caller.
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
                // Unlike LoadDefaultGridColumns, this method has no "YunReport" resolution,
                // pattern step or sheet type.
                if( !ColsDefaultSetting.DefaultExists( gridFlag ) ) return lst;
                List<t_sys_grid_column_setting> cols = ColsDefaultSetting.Clone( gridFlag );
                DealItemAdditionalProps( gridFlag, cols );
                // Applies the given operator's customizations after item properties have been
                // added.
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
        /// 处理不同公式的表格列
        /// </summary>
        /// <param name="gridPattern"></param>
        /// <param name="gridFlag"></param>
        /// <param name="cols"></param>
        private void DealColumnsForGridPattern( string gridPattern, string gridFlag, List<t_sys_grid_column_setting> cols )
        {
            // The pattern selects the factory, and the grid flag selects the column handler, which
            // then processes the passed list.
            IGridPatternFactory gradPattern = new GridPatternFactory( gridPattern );
            IGridPatternCollumn gridCols = gradPattern.GridPatternCollumn( gridFlag );
            gridCols.DealColumns( cols );
        }

    }
}
