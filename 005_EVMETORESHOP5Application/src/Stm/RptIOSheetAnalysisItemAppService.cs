using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Transfer analysis by item; the base class builds the SQL from this class's totals, sort and
    /// parameters.
    /// </summary>
    public class RptIOSheetAnalysisItemAppService : BaseReportAppService<RptIOSheetAnalysisItemDTO>
    {
        protected override string GetSumSqlString()
        {
            return "SUM(real_qty) AS real_qty,SUM(sub_amt) AS sub_amt";
        }
        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        /// <summary>
        /// 报表单独处理条件部分参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            List<SqlParameter> _paramList = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? tempDateTime = conditions["beginDate"].ToObject<DateTime?>();
                // Used only when the value is present but does not parse to a date.
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (tempDateTime != null)
                {
                    beginTime = tempDateTime.Value;
                }
                _paramList.Add(new SqlParameter("@beginDate", beginTime));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? tempDateTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (tempDateTime.HasValue)
                {
                    // An end date of today or later is capped at the caller's timestamp when one
                    // is given.
                    if (DateTime.Compare(tempDateTime.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        //如果用户输入结束日期为当天日期时，优先使用前台传回来的服务器时间戳
                        endTime = time.Value;
                    }
                    else
                    {
                        // Makes the end date inclusive to the final second, e.g. 2020-03-05 gives
                        // 2020-03-05 23:59:59.
                        endTime = tempDateTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                
                _paramList.Add(new SqlParameter("@endDate", endTime));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                _paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match on the receiving branch; branch_no filters the sending branch.
                _paramList.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                _paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                _paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                _paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                // item_barcode is matched as a prefix; the grid labels this column as the batch
                // number.
                _paramList.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            
            return _paramList;
        }

        /// <summary>
        /// Returns the item_batch system value, with "0" as the default when it is unset.
        /// </summary>
        public string getsetting()
        {
            string is_batch = _sysSetSrv.GetSystemValByVarId("item_batch", "0");
            return is_batch;
        }
    }
}
