using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application
{
    #region 帮助在线报表实现一些特殊客户的需求 2016.7.19

    /// <summary>
    /// 网格列的修改 - 扩展 - 为某些特殊客户设计的2016.7.19
    /// </summary>
    public interface IGridColumnCtrlExtend
    {
        /// <summary>
        /// 根据Grid代码, 处理一些特殊的列
        /// 2016.7.19 - 目前本功能仅是服务于在线报表的一些个特殊客户
        /// 这个功能不太完善
        /// </summary>
        /// <param name="retCols"></param>
        /// <param name="gridFlag"></param>
        /// <param name="sheetType"></param>
        /// <param name="operId"></param>
        void DealColumns2SpecialCustomer(List<t_sys_grid_column_setting> retCols, string gridFlag, string sheetType, string operId);
        
        /// <summary>
        /// 根据Grid代码, 处理一些特殊的列
        /// 2016.7.19 - 目前本功能仅是服务于在线报表的一些个特殊客户
        /// 这个功能不太完善
        /// </summary>
        /// <param name="retCols"></param>
        /// <param name="page_id"></param>
        void DealPrintColumns2SpecialCustomer(List<PrintGridColumnDTO> retCols, string page_id);
    }

    #endregion
}
