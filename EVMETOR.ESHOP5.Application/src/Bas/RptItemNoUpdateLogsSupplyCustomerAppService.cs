/*
 * Supplies SQL and parameters for a report of number-change log rows of type '2', where the new
 * number is matched to t_bd_supcust_info by supcust_no and that record's sup_name is returned in
 * the item_name column. GetSqlString always adds a date-range filter and adds a number filter only
 * for a non-blank item_no; GetParams then binds both date bounds and, under the identical test,
 * @item_no.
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
    public class RptItemNoUpdateLogsSupplyCustomerAppService : BaseReportAppService<RptItemNoUpdateLogsItemDTO>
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
            // isnull returns sup_name when the join finds a supcust_no equal to the new number,
            // and the log row's own item_name otherwise, so the item_name column carries either.
            sql.Append(@"  SELECT t_bd_item_update_flow.old_itemno,   
                          t_bd_item_update_flow.new_itemno,   
                          isnull( t_bd_supcust_info.sup_name,t_bd_item_update_flow.item_name ) as item_name,     
                          t_bd_item_update_flow.oper_date,   
                          t_bd_item_update_flow.oper_id,   
                          dbo.fn_get_oper_name(t_bd_item_update_flow.oper_id) as oper_name,
                          (case t_bd_item_update_flow.flag when '2' then '修改' else '' end) as flag,   
                          t_bd_item_update_flow.memo 
                          FROM t_bd_item_update_flow left outer join t_bd_supcust_info on t_bd_item_update_flow.new_itemno =t_bd_supcust_info.supcust_no
                          WHERE (t_bd_item_update_flow.type='2') {0} ");

            StringBuilder where = new StringBuilder();
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                where.Append(" AND (t_bd_item_update_flow.old_itemno like @item_no or t_bd_item_update_flow.new_itemno like @item_no) ");
            }
            where.Append(" AND (CONVERT(VARCHAR(10),t_bd_item_update_flow.oper_date,20) between @oper_date_start and @oper_date_end)   ");

            // The date clause compares oper_date converted with style 20 to ten characters, its
            // yyyy-mm-dd part; against the DateTime parameters that text becomes midnight of the
            // day, so the bounds act on whole days.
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
            // old_itemno is an alias the SELECT returns, so it can serve as the sort column.
            return "old_itemno";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();

            // Defaults ensure both date parameters exist even when no dates are given, since the
            // date clause always references them.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                // Parsed only after the string test passes; a null result keeps the default.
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
                    // Example: an end date D before today gives D 23:59:59; an end date of today
                    // with time set gives time itself; with time null, even today's date gives D
                    // 23:59:59.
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
                // A non-blank item_no becomes a contains pattern, e.g. 12 becomes %12%, used
                // against both the old and the new numbers.
                paras.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            return paras;
        }
    }
}
