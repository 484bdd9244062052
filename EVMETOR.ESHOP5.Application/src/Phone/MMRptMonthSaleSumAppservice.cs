/*
 * Declares the partial service over MRptMonthSaleSumDTO rows; here it only overrides
 * GetDefaultSort.
 */
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

using System.Linq.Expressions;
using System.Data.SqlClient;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
namespace EVMETOR.ESHOP5.Application.Phone
{
    public partial class MMRptMonthSaleSumAppservice : BasePhoneReportAppService<MRptMonthSaleSumDTO>
    {
        #region 数据查询sql


        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // The empty string supplies no default sort column to the report.
            return String.Empty;
        }
        #endregion
    }


}
