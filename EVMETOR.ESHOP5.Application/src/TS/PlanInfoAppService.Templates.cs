using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.TS
{
    public partial class PlanInfoAppService
    {
        /// <summary>
        /// 新方案编号：TS 加四位流水，取现有最大编号加一
        /// </summary>
        private string GetSheetNo()
        {
            lock (LOCKSHEETNO)
            {
                var nos = this.Repository.t_ts_plan_info.Where(p => p.ts_plan_no.StartsWith("TS")).Select(p => p.ts_plan_no).ToList();
                int max = 0;
                foreach (var no in nos)
                {
                    int n;
                    if (int.TryParse(no.Substring(2), out n) && n > max)
                    {
                        max = n;
                    }
                }
                return "TS" + (max + 1).ToString("0000");
            }
        }

        /// <summary>
        /// 方案下的模板（按排序号），方案没有模板时返回 null
        /// </summary>
        public List<PlanTemplateDTO> GetPlanTemplates(string planNo)
        {
            var list = this.Repository.t_ts_plan_template.Where(t => t.ts_plan_no == planNo).OrderBy(t => t.sort_no).ToList()
                .Select(t => new PlanTemplateDTO
                {
                    flow_id = t.flow_id,
                    ts_plan_no = t.ts_plan_no,
                    template_no = t.template_no,
                    template_name = t.template_name,
                    table_name = t.table_name,
                    sort_no = t.sort_no
                }).ToList();
            return list.Count == 0 ? null : list;
        }
    }
}
