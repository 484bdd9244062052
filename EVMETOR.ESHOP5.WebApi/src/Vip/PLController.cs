/*
 * Web API controller for the records stored in t_rm_vip_plusmaster and t_rm_vip_plusdetail. It
 * gets its behaviour from BaseBusinessController and hands that base a PLAppService. The overrides
 * turn fields of the incoming JSON into a sort expression and a list of filter expressions for the
 * master table. They also put exported table columns into the user's saved grid order and add a
 * price setting to the settings object the base builds.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class PLController : BaseBusinessController<PLMasterDTO, PLDetailDTO, PLOrderDTO, PLItemDTO, BaseBarcodeQtyDTO, t_rm_vip_plusmaster, t_rm_vip_plusdetail>
    {
        public PLController()
            : base(new PLAppService())
        { }

        /// <summary>
        /// The cast holds because the constructor passes a PLAppService to the base as its service.
        /// </summary>
        protected PLAppService PLAS
        {
            get
            {
                return (PLAppService)BaseAS;
            }
        }

        protected override Expression<Func<PLOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<PLOrderDTO, object>> orderby = null;

            string sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            string order = data["order"] != null ? data["order"].ToObject<string>() : "";
            // Only the exact lowercase value "asc" sets ascending; a missing, empty or differently
            // cased order such as "ASC" gives false.
            asc = order == "asc";

            // An empty or unrecognised sort key leaves orderby null, and null is what the base
            // receives.
            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        orderby = e => e.sheet_no;
                        break;
                    // The request key "approved" maps to the approve_flag column.
                    case "approved":
                        orderby = e => new { e.approve_flag };
                        break;

                    case "oper_date":
                        orderby = e => new { e.oper_date };
                        break;
                    case "sheet_amt":
                        orderby = e => new { e.sheet_amt };
                        break;
                }

            }

            return orderby;
        }

        protected override List<Expression<Func<t_rm_vip_plusmaster, bool>>> CreateWhereExpression(JObject data)
        {
            List<Expression<Func<t_rm_vip_plusmaster, bool>>> whereList = new List<Expression<Func<t_rm_vip_plusmaster, bool>>>();

            if (data["beginDate"] != null)
            {
                DateTime? bDate = data["beginDate"].ToObject<DateTime?>();
                if (bDate.HasValue)
                    whereList.Add(q => q.oper_date >= bDate);
            }

            if (data["endDate"] != null)
            {
                DateTime? eDate = data["endDate"].ToObject<DateTime?>();
                if (eDate.HasValue)
                {
                    // Extends the end date to the last second of its day, so a midnight value
                    // becomes 23:59:59 and records from that whole day match; a value carrying a
                    // time is shifted too, so 08:00 becomes 07:59:59 on the next day.
                    eDate = eDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    whereList.Add(q => q.oper_date <= eDate);
                }
            }

            if (data["sheetNo"] != null)
            {
                string sheetNo = data["sheetNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(sheetNo))
                {
                    whereList.Add(m => m.sheet_no.Contains(sheetNo));
                }
            }

            if (data["plan_name"] != null)
            {
                string plan_name = data["plan_name"].ToObject<string>();
                if (!string.IsNullOrEmpty(plan_name))
                {
                    whereList.Add(m => m.plan_name.Contains(plan_name));
                }
            }

            if (data["operId"] != null)
            {
                string operId = data["operId"].ToObject<string>();
                if (!string.IsNullOrEmpty(operId))
                {
                    whereList.Add(m => m.oper_id == operId);
                }
            }

            if (data["approved"] != null)
            {
                string apv = data["approved"].ToObject<string>();
                if (!string.IsNullOrEmpty(apv))
                {
                    // Matching ignores case through ToLower; a value other than false, true or
                    // stop adds no approval filter.
                    switch (apv.ToLower())
                    {
                        case "false":   // 未审核订单
                            // Unapproved rows include stopped ones, while the "true" case below
                            // drops stopped rows from the approved set.
                            whereList.Add(x => x.approve_flag != "1");
                            break;

                        case "true":    // 已审核订单
                            whereList.Add(x => x.approve_flag == "1");
                            whereList.Add(m => m.stop_flag != "1");
                            break;

                        case "stop":    // 作废订单
                            whereList.Add(m => m.stop_flag == "1");
                            break;
                    }
                }
            }
            // Memo is read with ToString instead of ToObject, so a non-string JSON value is
            // matched by its text form.
            if (data["memo"] != null && !string.IsNullOrEmpty(data["memo"].ToString()))
            {
                string memo = data["memo"].ToString();
                whereList.Add(x => x.memo.Contains(memo));
            }

            // Added for every query whatever the other filters, so only sheet numbers containing
            // "PL" are ever returned.
            whereList.Add(m => m.sheet_no.Contains("PL"));

            return whereList;
        }

        protected override void BeforeFilterExportCols([FromBody] JObject data, string sheetNo, DataTable dt)
        {
            if (data["gridFlag"] != null)
            {
                string gridFlag = data["gridFlag"].ToObject<string>();
                GridCommonAppService as1 = new GridCommonAppService();
                // The first two characters of sheetNo pick the grid layout, so sheetNo must be at
                // least two characters long or Substring throws; the layout is loaded for the
                // current operator.
                List<GridColumnDTO> columns = as1.LoadGridColumns(gridFlag, sheetNo.Substring(0, 2), CurrentOperId, null);

                // Each grid column found in the table is moved to the front in the grid's order, so table
                // columns the grid does not list end up after them. Grid columns missing from the
                // table are skipped.
                int pos = 0;
                for (int i = 0; i < columns.Count; i++)
                {
                    if (dt.Columns.Contains(columns[i].field))
                        dt.Columns[columns[i].field].SetOrdinal(pos++);
                }
            }
        }

        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            base.BuildSubOrderSystemSetting(setting);

            // Runs after the base settings are in place; JObject.Add throws if a property named
            // priceRight is already present.
            setting.Add(new JProperty("priceRight", GlobalContext.Gvar.PriceRight));
        }

    }
}
