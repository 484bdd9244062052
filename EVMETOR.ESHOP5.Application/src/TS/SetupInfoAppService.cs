/*
 * Hooks for the setup record service. Inserts are refused when the DTO is null or has no plan
 * number, and a delete removes a single t_ts_setup row by its flow_id.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.TS
{
    public partial class SetupInfoAppService : SimpleDataAppService<TSInfoDTO, t_ts_setup>
    {
        protected override bool ValidateBeforeInsert(TSInfoDTO masterDTO, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Checking null first keeps the plan number check from dereferencing a missing DTO.
            if (masterDTO==null)
            {
                message = "无效参数";
                return false;
            }
            if (string.IsNullOrEmpty(masterDTO.ts_plan_no))
            {
                message = string.Format(Message.ArgNull, "投屏方案");
                return false;
            }
            return true;
        }

        protected override string GetDeleteSql(TSInfoDTO masterDTO)
        {
            // Unlike plan deletion, only the setup row is removed, matched on flow_id alone.
            return string.Format("delete from [t_ts_setup] where flow_id = {0};", masterDTO.flow_id);
        }

    }
}
