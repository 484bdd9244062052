using System;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Common.Implement
{
    /// <summary>
    /// 单据编号服务。流水号按 单据类型 + 门店 + 日期 存放在 t_sys_sheet_no_flow 中(建表见 t_sys_sheet_no_flow.sql)，
    /// 取号在一个事务中完成，同一天同一门店同类单据的流水号依次加一。
    /// </summary>
    public class SheetNoService : ISheetNoService
    {
        private const string NextFlowSql =
            "set nocount on; declare @flow_no int; begin tran;"
            + " update t_sys_sheet_no_flow with (updlock, holdlock) set @flow_no = flow_no = flow_no + 1"
            + " where sheet_id=@sheet_id and branch_no=@branch_no and oper_day=@oper_day;"
            + " if @flow_no is null begin set @flow_no = 1;"
            + " insert into t_sys_sheet_no_flow(sheet_id, branch_no, oper_day, flow_no) values(@sheet_id, @branch_no, @oper_day, @flow_no); end;"
            + " commit tran; select @flow_no;";

        public string GetSheetNo(string transNo, string branchNo)
        {
            string trans = (transNo ?? string.Empty).Trim().ToUpper();
            string branch = (branchNo ?? string.Empty).Trim();
            branch = branch.Length > 4 ? branch.Substring(0, 4) : branch.PadLeft(4, '0');
            string day = DateTime.Now.ToString("yyMMdd");
            int flowNo;
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                // 与取号语句相同：没有流水号时为当天第一号
                flowNo = rep.Database.SqlQuery<int?>(NextFlowSql,
                    new SqlParameter("@sheet_id", trans),
                    new SqlParameter("@branch_no", branch),
                    new SqlParameter("@oper_day", day)).FirstOrDefault() ?? 1;
            }
            return trans + branch + day + flowNo.ToString("0000");
        }
    }
}
