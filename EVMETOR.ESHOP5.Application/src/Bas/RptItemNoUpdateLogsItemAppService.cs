/*
 * Produces the query and parameters for a report of number-change log rows of type '1', showing
 * each change with the name of the item whose item_no equals the new number. GetSqlString
 * substitutes a filter string into the {0} slot of a fixed SELECT, and GetParams builds the
 * matching SqlParameter list, so a filter added to one needs its parameter added in the other.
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
    public class RptItemNoUpdateLogsItemAppService : BaseReportAppService<RptItemNoUpdateLogsItemDTO>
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
            // A log row with no matching item keeps its own item_name through isnull. The CASE
            // shows a fixed label for flag '2' and an empty string for every other value.
            sql.Append(@"  SELECT t_bd_item_update_flow.old_itemno,   
                          t_bd_item_update_flow.new_itemno,   
                          isnull( t_bd_item_info.item_name,t_bd_item_update_flow.item_name ) as item_name,     
                          t_bd_item_update_flow.oper_date,   
                          t_bd_item_update_flow.oper_id,   
                          dbo.fn_get_oper_name(t_bd_item_update_flow.oper_id) as oper_name,
                          (case t_bd_item_update_flow.flag when '2' then '修改' else '' end) as flag,   
                          t_bd_item_update_flow.memo 
                          FROM t_bd_item_update_flow left outer join t_bd_item_info on t_bd_item_update_flow.new_itemno =t_bd_item_info.item_no
                          WHERE (t_bd_item_update_flow.type='1') {0} ");

            StringBuilder where = new StringBuilder();
            // Same non-blank test as in GetParams; if the two tests differ, the query either names
            // @item_no without a value or receives a parameter it never uses.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                where.Append(" AND (t_bd_item_update_flow.old_itemno like @item_no or t_bd_item_update_flow.new_itemno like @item_no) ");
            }
            where.Append(" AND (CONVERT(VARCHAR(10),t_bd_item_update_flow.oper_date,20) between @oper_date_start and @oper_date_end)   ");

            string whereStr = where.Length > 0 ? where.ToString() : "";
            // string.Format puts the filters into {0}; any other brace in the template would make
            // it throw or be misread.
            string sqlstr = string.Format(sql.ToString(), whereStr);

            return sqlstr;
        }

        protected override string GetSumSqlString()
        {
            // An empty string; this report supplies no sum query.
            return "";
        }

        protected override string GetDefaultSort()
        {
            // Matches the old_itemno alias in the SELECT.
            return "old_itemno";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();

            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            // A JSON null gives null from ToObject<string>, so a null, missing or blank beginDate
            // leaves the default lower bound in place.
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
                    // When the end date is today or later and time is supplied, time caps the
                    // range; for an earlier end date, or with no time, the bound is that day at
                    // 23:59:59. Because oper_date is compared at midnight, an end of day D admits
                    // every row on D.
                    if (DateTime.Compare(tempDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        endDate = tempDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            paras.Add(new SqlParameter("@oper_date_end", endDate));


            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                // The trimmed text is wrapped in % so LIKE matches it anywhere in the old or new
                // number, e.g. A1 gives %A1%.
                paras.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            return paras;
        }
    }
}
