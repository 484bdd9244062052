/*
 * Lists the item lines of approved member gift plans whose validity overlaps the queried period,
 * and can stop a single line through a stored procedure. GetSqlString does not repeat the
 * condition tests. Instead it calls GetParams and turns each returned parameter into its WHERE
 * fragment through the Filters map. Adding a condition therefore means adding both a parameter in
 * GetParams and a Filters entry under the same name. Item permissions go through SetItemGrant
 * after the filters, and StopPlusGoods takes the flow_id value that each report row carries.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 赠品查询service
    /// </summary>
    public class RptVipPlusGoodsQueryAppService : BaseReportAppService<RptVipPlusGoodsQueryDTO>
    {
        /// <summary>
        /// An empty string means this report supplies no summary expression.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return string.Empty;
        }

        protected override string GetDefaultSort()
        {
            return "plan_no,item_no";
        }

        /// <summary>
        /// 行查询：已审核的会员赠品方案（t_rm_vip_plusmaster，审核时生效）的商品行（t_rm_vip_plusdetail，flow_id 为停用时的行号），
        /// 方案有效期（start_date～end_date）与查询期间相交；其余条件与 GetParams 相同，限定商品数据权限
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder where = new StringBuilder();
            // time is null here because only the parameter names are used. The fragments follow
            // the order in which GetParams adds them, and a parameter name missing from Filters
            // would make the indexer throw.
            foreach (SqlParameter p in GetParams(conditions, null))
            {
                where.Append(Filters[p.ParameterName]);
            }
            // When SetItemGrant returns false, the appended 1=2 fails every row, giving an empty
            // report rather than an unrestricted one.
            if (!SetItemGrant(currentOperId, where))
            {
                where.Append(" AND 1=2");
            }
            // item_clsname and item_brandname come from top 1 subqueries, so a duplicate code in
            // the class or brand table still gives one value. b is a left join, so a detail line
            // with no item row still appears with null item fields, unless a brand, class or subno
            // filter is set, which then rejects it.
            return @"SELECT d.flow_id, m.sheet_no AS plan_no, m.plan_name, d.item_no, b.item_name, b.item_subno, b.unit_no, b.item_size,
                    b.item_clsno, item_clsname=(select top 1 item_clsname from t_bd_item_cls where item_clsno=b.item_clsno),
                    b.item_brand, item_brandname=(select top 1 item_brandname from t_bd_item_brand where item_brand=b.item_brand),
                    b.sale_price, b.vip_price, d.plus_price, m.start_date, m.end_date, d.limit_month_qty, d.limit_month_consume,
                    d.limit_year_qty, d.limit_year_consume, m.work_date, m.confirm_man
                FROM t_rm_vip_plusmaster m
                    INNER JOIN t_rm_vip_plusdetail d ON d.sheet_no = m.sheet_no
                    LEFT JOIN t_bd_item_info b ON b.item_no = d.item_no
                WHERE m.approve_flag = '1'" + where;
        }

        /// <summary>GetParams 的每个参数一个条件</summary>
        private static readonly Dictionary<string, string> Filters = new Dictionary<string, string>
        {
            { "@beginDate", " AND m.end_date >= @beginDate" },
            { "@endDate", " AND m.start_date <= @endDate" },
            { "@plan_no", " AND m.sheet_no LIKE @plan_no" },
            { "@item_brand", " AND b.item_brand LIKE @item_brand" },
            { "@item_no", " AND d.item_no LIKE @item_no" },
            { "@item_clsno", " AND b.item_clsno LIKE @item_clsno" },
            { "@item_subno", " AND b.item_subno LIKE @item_subno" },
        };

        /// <summary>
        /// GetSqlString also calls this with a null time and uses only the names. The set of
        /// parameters produced never depends on time, only their values do, so both calls agree on
        /// which placeholders exist.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            // @beginDate is compared with the plan's end_date and @endDate with its start_date, so
            // a plan is kept when its validity overlaps the queried range at all. For example, a
            // plan that starts before beginDate and ends after it still qualifies.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? value = conditions["beginDate"].ToObject<DateTime?>();
                DateTime date = new DateTime(1900, 1, 1, 0, 0, 0);
                if (value != null)
                {
                    date = (DateTime)value;
                }
                paramList.Add(new SqlParameter("@beginDate", date));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? value = conditions["endDate"].ToObject<DateTime?>();
                DateTime date = new DateTime(9999, 1, 1, 0, 0, 0);
                if (value != null)
                {
                    // With time supplied and an end date of today or later, the end becomes time;
                    // otherwise it moves to 23:59:59 of that day. Only the value changes here,
                    // never whether @endDate is added.
                    if (DateTime.Compare((DateTime)value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        //结束时间大于或等于当天的情况下，结束时间取当前时间
                        date = (DateTime) time;
                    }
                    else
                    {
                        var tmp = ((DateTime)value).AddHours(23).AddMinutes(59).AddSeconds(59);
                        date = tmp;
                    }
                }
                paramList.Add(new SqlParameter("@endDate", date));
            }

            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@plan_no", conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string itemBrand = conditions["item_brand"].ToObject<string>().Trim();
                // Reads the system setting brand_one_level_6bit, defaulting to 0.
                // GetExactOrPartParam receives true unless the setting is 1, and its result is
                // bound to the LIKE in the brand filter.
                bool isOneNo = ("1".Equals(_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0")));

                paramList.Add(new SqlParameter("@item_brand", GetExactOrPartParam(itemBrand, !isOneNo)));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The trimmed value plus % gives a prefix match: item_no 'A12' becomes 'A12%'.
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            return paramList;
        }

        /// <summary>
        /// Stops one plan detail line, identified by flowId, through pr_vip_plus_iteminfo_update.
        /// It returns true when the call completes and false when it throws. The exception itself
        /// is discarded, so callers learn only success or failure.
        /// </summary>
        public bool StopPlusGoods(decimal flowId)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            parameters.Add(new SqlParameter
            {
                ParameterName = "@sheet_no",
                SqlDbType = SqlDbType.VarChar,
                Value = ""
            });

            parameters.Add(new SqlParameter
            {
                ParameterName = "@flow_id",
                SqlDbType = SqlDbType.Decimal,
                Value = flowId
            });

            // ToString("d") writes the enum member's underlying integer as text, and that text is
            // what goes into the char parameter.
            parameters.Add(new SqlParameter
            {
                ParameterName = "@update_type",
                SqlDbType = SqlDbType.Char,
                Value = PlusItemUpdateType.生效后停止.ToString("d")
            });

            try
            {
                Repository.Database.ExecuteSqlCommand(" exec pr_vip_plus_iteminfo_update @sheet_no, @flow_id, @update_type ", parameters.ToArray());

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    #region DTO
    /// <summary>
    /// 赠品查询DTO
    /// </summary>
    public class RptVipPlusGoodsQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// The detail line's flow_id, of the same decimal type that StopPlusGoods takes.
        /// </summary>
        public decimal flow_id { get; set; }
        /// <summary>
        /// 计划编号
        /// </summary>
        public string plan_no { get; set; }

        /// <summary>
        /// 计划名称
        /// </summary>
        public string plan_name { get; set; }

        /// <summary>
        /// 商品编号
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 商品货号
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        /// 计量单位
        /// </summary>
        public string unit_no { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        public string item_size { get; set; }

        /// <summary>
        /// 类别名称
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }

        /// <summary>
        /// 品牌编号
        /// </summary>
        public string item_brand { get; set; }

        /// <summary>
        /// 类别编号
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 零售价
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 会员价
        /// </summary>
        public decimal? vip_price { get; set; }

        /// <summary>
        /// 赠送价
        /// </summary>
        public decimal? plus_price { get; set; }

        /// <summary>
        /// 开始日期
        /// </summary>
        public DateTime? start_date { get; set; }

        /// <summary>
        /// 结束日期
        /// </summary>
        public DateTime? end_date { get; set; }

        /// <summary>
        /// 每月赠送数
        /// </summary>
        public decimal? limit_month_qty { get; set; }

        /// <summary>
        /// 每月消费达
        /// </summary>
        public decimal? limit_month_consume { get; set; }

        /// <summary>
        /// 每年赠送数
        /// </summary>
        public decimal? limit_year_qty { get; set; }

        /// <summary>
        /// 每年消费达
        /// </summary>
        public decimal? limit_year_consume { get; set; }

        /// <summary>
        /// 起始日期
        /// </summary>
        public DateTime? work_date { get; set; }

        /// <summary>
        /// 确认人
        /// </summary>
        public string confirm_man { get; set; }
    }

    #endregion
}
