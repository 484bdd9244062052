/*
 * Shared database helpers with four parts. The first runs a stored procedure by name, reading its
 * input parameter list from the system catalog and filling each parameter from a JSON object. The
 * second reads a system variable. The third posts an encrypted status payload built from system
 * parameters. The last two write picking detail rows to t_jh_sheet_detail: inserts are sent in
 * batches small enough for the server's parameter limit, and the inserted rows are read back.
 * Updates and inserts for confirmation are sent as one transactional batch. Failures are reported
 * through out or ref message strings rather than exceptions.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Text;
namespace EVMETOR.ESHOP5.Application
{
    /// <summary>
    /// 公用函数
    /// </summary>
    public class PubFuncAppService : BaseAppService
    {
        /// <summary>
        /// 查询项
        /// </summary>
        /// <param name="spName"></param>
        /// <returns></returns>
        private DataTable GetProcedureInfo(string spName)
        {
            // Returns one row for each input parameter of the named procedure. Because of the LEFT
            // JOIN and isnull, a procedure with no parameters still returns one row with an empty
            // param_name, while an unknown name returns no rows.
            string sql = @"SELECT pr.name AS pr_name
                               ,isnull(params.name, '') param_name
                               ,TYPE_NAME(user_type_id) as [type_name]
                        FROM   sys.procedures pr WITH(NOLOCK)
                               LEFT JOIN sys.parameters params WITH(NOLOCK) ON pr.object_id = params.object_id AND params.is_output = '0'
                        WHERE  pr.type = 'P' AND pr.name = @pr_name";
            SqlParameter[] sqlParameter = new SqlParameter[]
            {
                new SqlParameter("pr_name",spName)
            };
            DataTable dt = this.Repository.SqlQueryForDataTable(sql, sqlParameter).Tables[0];
            return dt;
        }

        /// <summary>
        /// 获取公共报表数据：执行名为 spName 的存储过程，输入参数按参数名（去掉 @）从 data 取值，取不到传 NULL
        /// </summary>
        public DataTable GetPubFuncData(string spName, Newtonsoft.Json.Linq.JObject data, out string msg)
        {
            msg = string.Empty;
            try
            {
                // No rows means the procedure does not exist. Callers can tell this null result
                // apart from an execution failure only by the text in msg.
                DataTable info = GetProcedureInfo(spName);
                if (info.Rows.Count == 0)
                {
                    msg = string.Format("存储过程{0}不存在", spName);
                    return null;
                }
                List<SqlParameter> param = new List<SqlParameter>();
                foreach (DataRow row in info.Rows)
                {
                    string name = row["param_name"].ToString();
                    // An empty name is the placeholder row of a parameterless procedure, so no
                    // parameter is added for it.
                    if (name == "")
                    {
                        continue;
                    }
                    // The JSON key is the parameter name without its @. For example, @branch_no is
                    // read from data["branch_no"]. A missing key or a JSON null is sent as DBNull;
                    // any other token is sent as its string form.
                    var value = data[name.TrimStart('@')];
                    param.Add(new SqlParameter(name, value == null || value.Type == Newtonsoft.Json.Linq.JTokenType.Null ? (object)DBNull.Value : value.ToString()));
                }
                // Each parameter is bound by name, as in "exec proc @a=@a,@b=@b", so the order of
                // the catalog rows does not need to match the procedure's declared order. The
                // procedure name is taken from the catalog row rather than from spName.
                string sql = "exec " + info.Rows[0]["pr_name"] + " " + string.Join(",", param.Select(p => p.ParameterName + "=" + p.ParameterName));
                // Only the first result set returned by the procedure is kept.
                return this.Repository.SqlQueryForDataTable(sql, param.ToArray()).Tables[0];
            }
            catch (Exception ex)
            {
                // Any failure, including a null data object, is turned into a null result with the
                // exception text in msg.
                msg = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Reads one value from t_sys_system by variable id, where a null id is queried as an empty
        /// string. msg is changed only when the query throws, and in that case an empty string is
        /// returned.
        /// </summary>
        public string GetSysVarValue(string sysVarId, ref string msg)
        {
            try
            {
                return EVMETOR.Common.SIString.TryStr(this.Repository.Database.SqlQuery<string>(@"select sys_var_value from t_sys_system (nolock) where sys_var_id = @sys_var_id", new SqlParameter("@sys_var_id", sysVarId ?? string.Empty)).FirstOrDefault());
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return string.Empty;
            }
        }


        /// <summary>
        /// EShopPro 数据正确性上传
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool ReportDogInfo(ref string msg)
        {
            // These start empty so that the payload can still be built and sent when the parameter
            // reads below fail.
            string dTmpListString = string.Empty;
            string bgridNo = string.Empty;
            string tradeVersions = string.Empty;
            var sysSettingService = new SysSettingService();
            try
            {
                tradeVersions = sysSettingService.GetSystemValByVarId("TradeVersions", "1");
                // These values come from t_sys_parameters, a different table from the one
                // GetSysVarValue reads.
                string sSqlNo = "SELECT Sys_var_value FROM dbo.t_sys_parameters WHERE Sys_var_id='soft_no'";
                dTmpListString = this.Repository.Database.SqlQuery<string>(sSqlNo).FirstOrDefault();
                sSqlNo = "SELECT Sys_var_value FROM dbo.t_sys_parameters WHERE Sys_var_id='customer'";
                bgridNo = this.Repository.Database.SqlQuery<string>(sSqlNo).FirstOrDefault();
            }
            catch (Exception e)
            {
                // A failure here only records the message; execution continues to the sending step
                // with whatever values were already read.
                msg = e.Message;
            }
            string url = "http://monitor.example/traceplatform/api/app/report";
            string title = "eShop5";
            // The title changes only when TradeVersions is exactly "A".
            if ("A".Equals(tradeVersions))
            {
                title = "小象5";
            }
            try
            {
                string version = sysSettingService.GetSystemValByVarId("DataBase_Version", "");
                // Apart from the two parameter values, the title and the database version, every
                // field is a constant.
                var data = new { dTmpListString = dTmpListString, checkResult = "0", messageNo = "0", bgridNo = bgridNo, title = title, remark = version, revertTag = string.Empty, errMess = "1" };
                string strData = JsonConvert.SerializeObject(data);
                // The JSON text is DES-encrypted before sending, so the body is the encrypted
                // string rather than plain JSON, despite the content type.
                strData =  DesHelper.DESEncrypt(strData, "YOUR_DES_KEY");
                HttpClient http = new HttpClient();
                http.Timeout = TimeSpan.FromMinutes(1.0);
                HttpContent httpContent = new StringContent(strData, Encoding.UTF8, "application/json");
                var response = http.PostAsync(url, httpContent);
            }
            catch (Exception e)
            {
                // If both steps fail, this message replaces the one set by the first step.
                msg = e.Message;
            }
            // The result is true in every case; failures appear only through msg.
            return true;
        }

        #region 盘点建单、出库确认
        /// <summary>
        /// 盘点建单插入数据
        /// </summary>
        /// <param name="list"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public DataTable InsertPickingItemsFJXT(List<PickingVoucherDetail> list, out string errorMsg)
        {
            errorMsg = string.Empty;
            DataTable dt = new DataTable();
            StringBuilder sb = new StringBuilder();
            List<SqlParameter> param = new List<SqlParameter>();
            // The server accepts at most 2100 parameters per command and each line uses 11.
            const int rowsPerBatch = 2100 / 11;
            int start = 0;
            try
            {
                do
                {
                    sb.Clear();
                    param.Clear();
                    sb.AppendLine("declare @maxFlowId numeric(16,0)");
                    sb.AppendLine("declare @newIds table(flow_id numeric(16,0))");
                    // The current highest flow_id is captured and the ids of rows inserted by this
                    // batch are collected, so that the final select returns only rows added by this batch.
                    sb.AppendLine("select @maxFlowId=ISNULL((select MAX(flow_id) from t_jh_sheet_detail with(nolock)),0.0)");
                    // 表身
                    if (list != null && list.Count > 0)
                    {
                        int i = 1;
                        // Batch k takes items k*190 to k*190+189. For example, 400 items run as
                        // three commands of 190, 190 and 20 rows. Parameter suffixes start again
                        // at _1 in each batch, which is possible because sb and param are cleared
                        // at the top of the loop.
                        foreach (var item in list.Skip(start).Take(rowsPerBatch))
                        {
                            sb.AppendLine("insert into t_jh_sheet_detail(sheet_no,voucher_no,d_branch_no,item_no,real_qty,large_qty,org_real_qty,branch_no,auto_sheettype,auto_custno,auto_dbranchno)");
                            sb.AppendLine("output inserted.flow_id into @newIds");
                            sb.AppendFormat("values(@sheet_no_{0},@voucher_no_{0},@d_branch_no_{0},@item_no_{0},@real_qty_{0},@large_qty_{0},@org_real_qty_{0},@branch_no_{0},@auto_sheettype_{0},@auto_custno_{0},@auto_dbranchno_{0})", i);
                            sb.AppendLine();

                            param.Add(new SqlParameter(string.Format("@sheet_no_{0}", i), item.sheet_no ?? string.Empty));
                            param.Add(new SqlParameter(string.Format("@voucher_no_{0}", i), item.voucher_no ?? string.Empty));
                            param.Add(new SqlParameter(string.Format("@d_branch_no_{0}", i), item.d_branch_no ?? string.Empty));
                            param.Add(new SqlParameter(string.Format("@item_no_{0}", i), item.item_no ?? string.Empty));
                            param.Add(new SqlParameter(string.Format("@real_qty_{0}", i), item.real_qty ?? 0));
                            param.Add(new SqlParameter(string.Format("@large_qty_{0}", i), item.large_qty ?? 0));
                            param.Add(new SqlParameter(string.Format("@org_real_qty_{0}", i), item.org_real_qty ?? 0));
                            param.Add(new SqlParameter(string.Format("@branch_no_{0}", i), item.branch_no ?? string.Empty));
                            param.Add(new SqlParameter(string.Format("@auto_sheettype_{0}", i), item.auto_sheettype ?? string.Empty));
                            param.Add(new SqlParameter(string.Format("@auto_custno_{0}", i), item.auto_custno ?? string.Empty));
                            param.Add(new SqlParameter(string.Format("@auto_dbranchno_{0}", i), item.auto_dbranchno ?? string.Empty));
                            i++;
                        }
                    }
                    // With an empty or null list, only the select runs, and it returns no rows.
                    sb.AppendLine("select flow_id,sheet_no,voucher_no,d_branch_no,item_no,real_qty,large_qty,org_real_qty,branch_no,auto_sheettype,auto_custno,auto_dbranchno");
                    sb.AppendLine("from t_jh_sheet_detail with(nolock) where flow_id>@maxFlowId and flow_id in (select flow_id from @newIds)");
                    // Each batch's inserted rows are appended to the one result table, so the
                    // caller receives the rows from all batches together.
                    dt.Merge(this.Repository.SqlQueryForDataTable(sb.ToString(), param.ToArray()).Tables[0]);
                    start += rowsPerBatch;
                } while (list != null && start < list.Count);
            }
            catch (Exception ex)
            {
                // On failure the caller gets an empty table even if earlier batches had already
                // been executed and their rows returned.
                dt = new DataTable();
                errorMsg = string.Format("执行异常:{0}", ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// 出库确认更新数据
        /// </summary>
        /// <param name="list"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public bool UpdatePickingItemsFJXT(List<PickingVoucherDetail> list, out string errorMsg)
        {
            // An empty or null list skips the database entirely and still reports success.
            bool result = true;
            errorMsg = string.Empty ;
            try
            {
                //表身
                if (list != null && list.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    List<SqlParameter> param = new List<SqlParameter>();
                    int i = 1;
                    sb.AppendLine("begin try");
                    sb.AppendLine("begin transaction");
                    foreach (var item in list)
                    {
                        // A line is inserted only when flow_id is 0 and org_real_qty is exactly 0.
                        // A null org_real_qty counts as 1 here, so a new line with no original
                        // quantity goes to the update branch.
                        if (item.flow_id == 0 && (item.org_real_qty ?? 1) == 0)
                        {
                            sb.AppendLine("insert into t_jh_sheet_detail(sheet_no,voucher_no,d_branch_no,item_no,real_qty,large_qty,org_real_qty,branch_no,auto_sheettype,auto_custno,auto_dbranchno)");
                            sb.AppendFormat("values(@sheet_no_{0},@voucher_no_{0},@d_branch_no_{0},@item_no_{0},@real_qty_{0},@large_qty_{0},@org_real_qty_{0},@branch_no_{0},@auto_sheettype_{0},@auto_custno_{0},@auto_dbranchno_{0})", i);
                            sb.AppendLine();

                            param.Add(new SqlParameter(string.Format("@sheet_no_{0}", i), item.sheet_no ?? string.Empty));
                            param.Add(new SqlParameter(string.Format("@voucher_no_{0}", i), item.voucher_no ?? string.Empty));
                            param.Add(new SqlParameter(string.Format("@d_branch_no_{0}", i), item.d_branch_no ?? string.Empty));
                            param.Add(new SqlParameter(string.Format("@item_no_{0}", i), item.item_no ?? string.Empty));
                            param.Add(new SqlParameter(string.Format("@real_qty_{0}", i), item.real_qty ?? 0));
                            param.Add(new SqlParameter(string.Format("@large_qty_{0}", i), item.large_qty ?? 0));
                            param.Add(new SqlParameter(string.Format("@org_real_qty_{0}", i), item.org_real_qty ?? 0));
                            param.Add(new SqlParameter(string.Format("@branch_no_{0}", i), item.branch_no ?? string.Empty));
                            param.Add(new SqlParameter(string.Format("@auto_sheettype_{0}", i), item.auto_sheettype ?? string.Empty));
                            param.Add(new SqlParameter(string.Format("@auto_custno_{0}", i), item.auto_custno ?? string.Empty));
                            param.Add(new SqlParameter(string.Format("@auto_dbranchno_{0}", i), item.auto_dbranchno ?? string.Empty));
                        }
                        else
                        {
                            // Updates match on both flow_id and sheet_no, so a flow_id from
                            // another sheet changes nothing.
                            sb.AppendFormat(@" UPDATE t_jh_sheet_detail
                                                SET real_qty=@real_qty_{0},large_qty=@large_qty_{0},item_state=@item_state_{0}
                                                where flow_id=@flow_id_{0} and sheet_no=@sheet_no_{0}", i);
                            sb.AppendLine();
                            param.Add(new SqlParameter(string.Format("@flow_id_{0}", i), item.flow_id));
                            param.Add(new SqlParameter(string.Format("@sheet_no_{0}", i), item.sheet_no ?? string.Empty));
                            param.Add(new SqlParameter(string.Format("@real_qty_{0}", i), item.real_qty ?? 0));
                            param.Add(new SqlParameter(string.Format("@large_qty_{0}", i), item.large_qty ?? 0));
                            param.Add(new SqlParameter(string.Format("@item_state_{0}", i), item.item_state ?? string.Empty));
                        }
                        // One counter covers both branches, so insert and update parameter names
                        // never repeat within the batch.
                        i++;
                    }
                    sb.AppendLine("commit transaction");
                    sb.AppendLine("end try");
                    // A SQL error inside the batch is caught in SQL, rolled back and raised
                    // again, so it reaches the exception handler here.
                    sb.AppendLine("begin catch");
                    sb.AppendLine("declare @errMsg nvarchar(4000)");
                    sb.AppendLine("select @errMsg=ERROR_MESSAGE()");
                    sb.AppendLine("rollback transaction");
                    sb.AppendLine("raiserror(@errMsg,16,1)");
                    sb.AppendLine("end catch");
                    // Every insert and update for the list is sent as one command inside one
                    // transaction. Either all of them apply or, after the rollback in the catch
                    // block, none do.
                    this.Repository.Database.ExecuteSqlCommand(sb.ToString(), param.ToArray());
                    result = true;
                }
            }
            catch (Exception ex)
            {
                result = false;
                errorMsg = string.Format("执行异常:{0}", ex.Message);
            }
            return result;
        }
        #endregion
    }
}
