/*
 * Supplies the two constructors of the partial grid-column control for the breakage query: a
 * parameterless one that sets nothing, and one that copies its gridFlag argument into the gridFlag
 * member.
 */
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 报损单查询
    /// </summary>
    public partial class RptBreakageQueryGridColumnCtrl : BaseGridColumnCtrl
    {

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public RptBreakageQueryGridColumnCtrl() { }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="gridFlag">GRID标识名</param>
        public RptBreakageQueryGridColumnCtrl(string gridFlag)
        {
            this.gridFlag = gridFlag;
        }


    }
}
