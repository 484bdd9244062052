/*
 * Builds the SQL text and parameters for a report of number-change log rows of type '3', naming
 * each change by the item its new number resolves to as a barcode. GetSqlString fills the {0} slot
 * of a fixed SELECT with filters, and GetParams must supply each parameter those filters use: both
 * date bounds every time, and @item_no only under the same non-blank test. GetDefaultSort returns
 * the SELECT alias old_itemno.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class RptItemNoUpdateLogsBarcodeAppService : BaseReportAppService<RptItemNoUpdateLogsItemDTO>
    {
        /// <summary>
        /// 历史报表暂不支持
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, String currentAreaNo)
        {
            StringBuilder sql = new StringBuilder();
            // new_itemno is matched to item_barcode, and that barcode row's item_no to the item
            // table; if either join misses, isnull falls back to the name saved in the log row.
            // Flag '2' becomes a fixed label and any other value an empty string. No braces
            // besides {0} may appear in this text, since string.Format is applied to it.
            sql.Append(@"  SELECT t_bd_item_update_flow.old_itemno,   
                          t_bd_item_update_flow.new_itemno,   
                          isnull( t_bd_item_info.item_name,t_bd_item_update_flow.item_name ) as item_name,     
                          t_bd_item_update_flow.oper_date,   
                          t_bd_item_update_flow.oper_id,   
                          dbo.fn_get_oper_name(t_bd_item_update_flow.oper_id) as oper_name,
                          (case t_bd_item_update_flow.flag when '2' then '修改' else '' end) as flag,   
                          t_bd_item_update_flow.memo 
                          FROM t_bd_item_update_flow LEFT OUTER JOIN t_bd_item_barcode ON t_bd_item_update_flow.new_itemno = t_bd_item_barcode.item_barcode
                          left outer join t_bd_item_info ON t_bd_item_barcode.item_no = t_bd_item_info.item_no
                          WHERE (t_bd_item_update_flow.type='3') {0} ");

            StringBuilder where = new StringBuilder();
            // Null, empty and whitespace-only values skip this filter; GetParams repeats the same
            // test so @item_no exists exactly when this clause uses it.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                where.Append(" AND (t_bd_item_update_flow.old_itemno like @item_no or t_bd_item_update_flow.new_itemno like @item_no) ");
            }
            where.Append(" AND (CONVERT(VARCHAR(10),t_bd_item_update_flow.oper_date,20) between @oper_date_start and @oper_date_end)   ");

            // The date clause is appended on every call. Style 20 cut to ten characters yields
            // yyyy-mm-dd, which SQL Server converts back to a midnight datetime to compare with
            // the DateTime parameters, so a row at 15:30 on day D counts as D 00:00.
            string whereStr = where.Length > 0 ? where.ToString() : "";
            string sqlstr = string.Format(sql.ToString(), whereStr);

            return sqlstr;
        }

        protected override string GetSumSqlString()
        {
            return "";
        }

        protected override string GetDefaultSort()
        {
            return "old_itemno";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();

            // Fallback bounds, kept when a date is missing, blank or a JSON null.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                var tempDate = conditions["beginDate"].ToObject<DateTime?>();
                if (tempDate != null)
                {
                    beginDate = tempDate.Value;
                }
            }
            paras.Add(new SqlParameter("@oper_date_start", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                var tempDate = conditions["endDate"].ToObject<DateTime?>();
                if (tempDate != null)
                {
                    if (DateTime.Compare(tempDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        // An earlier end date, or a null time, uses that day's last second: day D
                        // gives D 23:59:59, which keeps D's rows in range after the midnight
                        // conversion.
                        endDate = tempDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            paras.Add(new SqlParameter("@oper_date_end", endDate));


            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                paras.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            return paras;
        }
    }
}
