/*
 * Reads and writes timed setup rows (t_ts_setup) for the shared data-service base class.
 * CopyInsert loads an existing row by its flow_id and hands it to the base Insert. LoadData joins
 * setup rows to their plan to fill in the plan name, pages the result and adds display strings for
 * dates and times. GetMasterUpdateProperties names the columns that updates may write.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.TS
{
    public partial class SetupInfoAppService : SimpleDataAppService<TSInfoDTO, EVMETOR.ESHOP5.Entity.t_ts_setup>
    {
        public SetupInfoAppService() { }

        /// <summary>
        /// Fetches the row whose flow_id matches and passes that entity, together with the caller's
        /// message reference, straight to Insert.
        /// </summary>
        public TSInfoDTO CopyInsert(decimal flow_id, ref string message)
        {
            var entity = QueryEntity(e => e.flow_id == flow_id);
            return Insert(entity, ref message);
        }

        public override List<TSInfoDTO> LoadData(System.Linq.Expressions.Expression<Func<EVMETOR.ESHOP5.Entity.t_ts_setup, bool>> query, int pageIndex, int pageSize, System.Linq.Expressions.Expression<Func<EVMETOR.ESHOP5.Entity.t_ts_setup, decimal>> orderBy, bool? asc, out int total)
        {
            var qry = Repository.Set<t_ts_setup>().AsQueryable();
            if (query != null)
            {
                qry = qry.Where(query);
            }
            // The inner join drops any setup row with no matching plan number, both from the page
            // and from total. Rows are always sorted by flow_id ascending.
            var qry1 = from a in qry
                       join b in Repository.t_ts_plan_info on a.ts_plan_no equals b.ts_plan_no
                       orderby a.flow_id
                       select new TSInfoDTO
                       {
                           ts_plan_no = a.ts_plan_no,
                           ts_plan_name = b.ts_plan_name,
                           begin_date = a.begin_date,
                           end_date = a.end_date,
                           begin_time = a.begin_time,
                           end_time = a.end_time,
                           flow_id = a.flow_id,
                           memo = a.memo,
                           oper_id = a.oper_id,
                           ts_exp = a.ts_exp
                       };
            // The count is taken before paging, so it is the size of the whole filtered set.
            total = qry1.Count();
            // pageIndex starts at 1: with pageIndex 3 and pageSize 20, the first 40 rows are
            // skipped and the next 20 are returned.
            var ls = qry1.Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
            // Runs in memory on the loaded page. A null value becomes an empty string; dates are
            // written as yyyy-MM-dd and times as 24-hour HH:mm:ss.
            foreach (var item in ls)
            {
                item.str_begin_date = (!item.begin_date.HasValue) ? "" : item.begin_date.Value.ToString("yyyy-MM-dd");
                item.str_end_date = (!item.end_date.HasValue) ? "" : item.end_date.Value.ToString("yyyy-MM-dd");
                item.str_begin_time = (!item.begin_time.HasValue) ? "" : item.begin_time.Value.ToString("HH:mm:ss");
                item.str_end_time = (!item.end_time.HasValue) ? "" : item.end_time.Value.ToString("HH:mm:ss");
            }
            return ls;
        }

        /// <summary>
        /// flow_id is not in this list.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_ts_setup, object>>> GetMasterUpdateProperties()
        {
            return new List<System.Linq.Expressions.Expression<Func<t_ts_setup, object>>>()
            {
                e => e.ts_plan_no,
                e => e.oper_id,
                e => e.ts_exp,
                e => e.begin_date,
                e => e.end_date,
                e => e.begin_time,
                e => e.end_time,
                e => e.memo
            };
        }
    }
}
