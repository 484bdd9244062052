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
    public partial class MChartTodaySalesAppService : BasePhoneReportAppService<MChartTodaySalesDTO>
    {
        #region 数据查询sql

        /// <summary>
        /// 获取查询条件
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            // Both dates are bound as yyyy-MM-dd strings. The end date is now plus 1 day minus 1
            // second. For example, 10:00 on 2024-03-05 gives "2024-03-06"; only at exactly
            // midnight does it give the same day.
            DateTime? now = System.DateTime.Now;
            List<SqlParameter> parms = new List<SqlParameter>();

            parms.Add(new SqlParameter("@begin_date", now.Value.ToString("yyyy-MM-dd")) { SqlDbType = SqlDbType.VarChar, Size = 10 });
            parms.Add(new SqlParameter("@end_date", now.Value.AddDays(1).AddSeconds(-1).ToString("yyyy-MM-dd")) { SqlDbType = SqlDbType.VarChar, Size = 10 });
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%") { SqlDbType = SqlDbType.VarChar, Size = 6 });
            }
            else
            {
                // DBNull is bound so that @branch_no always exists for the SQL even when no branch
                // is chosen.
                parms.Add(new SqlParameter("@branch_no",   DBNull.Value) { SqlDbType = SqlDbType.VarChar, Size = 6 });
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim()) { SqlDbType = SqlDbType.VarChar, Size = 6 });
            }
            else {
                // Likewise, @branch_area is always bound, as DBNull when empty.
                parms.Add(new SqlParameter("@branch_area", DBNull.Value) { SqlDbType = SqlDbType.VarChar, Size = 6 });
            }
            return parms;
        }

        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return String.Empty;
        }
        #endregion
    }


}
