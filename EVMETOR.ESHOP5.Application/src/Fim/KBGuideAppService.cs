/*
 * Looks up price-adjustment guide rows through a stored procedure, and turns the rows the caller
 * selected into adjustment sheets, each with a matching supplier account entry. QueryGuideItemData
 * reads its filters from a dictionary whose values are converted with ToObject. It binds them as
 * SQL parameters and runs pr_kbItem_searchData inside a read-uncommitted transaction.
 * QueryGuideBuildKB filters the submitted rows by branch and groups them by branch and supplier.
 * For each group it calls CreateNewMaster, CreateDetail, SaveNew and AfterApprove in that order,
 * all inside one transaction. The helper services are created in the constructor and kept in
 * fields.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data;
using Newtonsoft.Json;

using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 调价指导服务
    /// </summary>
    public class KBGuideAppService : BaseAppService
    {
        #region 初始化连接

        /// <summary>
        /// 系统设置处理
        /// </summary>
        private ISysSettingService _sysSetSrv = null;

        /// <summary>
        /// 权限操作处理
        /// </summary>
        private IOperGrantService _operGrant = null;

        /// <summary>
        /// 单号处理
        /// </summary>
        private ISheetNoService _sheetNoSrv = null;

        /// <summary>
        /// 初始化
        /// </summary>
        public KBGuideAppService()
        {
            // Each helper is built directly with new, so every instance of this service gets its
            // own helper objects.
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
            _sheetNoSrv = new SheetNoService();
        }
        #endregion

        #region 调价指导

        #region 查询

        /// <summary>
        /// 查询调价指导信息
        /// </summary> 
        /// <param name="conditions">查询条件 begin_date,end_date,kb_type,kbStock0,voucher_no</param> 
        /// <param name="pageIndex">页索引</param>
        /// <param name="pageSize">每页多少</param> 
        /// <returns>调价指导信息列表</returns>
        public List<KBGuideItemDTO> QueryGuideItemData(Dictionary<string, dynamic> conditions, int? pageIndex, int? pageSize, string CurrentAreaNo, string CurrentBranchNo, bool IsAreaLogin)
        {
            try
            {

                // A missing voucher_no becomes an empty string, and a present value is trimmed
                // before it is bound.
                string voucherNo = conditions.ContainsKey("voucher_no") ? conditions["voucher_no"].ToObject<string>().Trim() : "";

                // A missing key falls back to 1900-01-01. A key that is present but null also
                // falls back to 1900-01-01.
                DateTime begDate = conditions.ContainsKey("begin_date") ? (conditions["begin_date"].ToObject<DateTime?>() ?? DateTime.Parse("1900-01-01")) : DateTime.Parse("1900-01-01");
                DateTime endDate = conditions.ContainsKey("end_date") ? (conditions["end_date"].ToObject<DateTime?>() ?? DateTime.Parse("1900-01-01")) : DateTime.Parse("1900-01-01");
                // A missing kb_type becomes 0. A key present with a null value also becomes 0.
                int kb_type = conditions.ContainsKey("kb_type") ? (conditions["kb_type"].ToObject<int?>() ?? 0) : 0;
                // A missing kbStock0 becomes false. The value is held as dynamic, so the ternary
                // below is resolved at run time.
                dynamic chooseStock = conditions.ContainsKey("kbStock0") ? conditions["kbStock0"].ToObject<bool>() : false;

                List<KBGuideItemDTO> results = null;

                // The builder ends up holding a single exec statement that refers to the
                // parameters by name, so no filter value is written into the SQL text.
                StringBuilder sqlBuilder = new StringBuilder();
                //- 要使用的参数
                List<SqlParameter> parameters = new List<SqlParameter>(){     
                    new SqlParameter("@voucher_no", SqlDbType.VarChar, 20)
                    {
                        SqlValue = voucherNo
                    },
                    new SqlParameter("@begin_date", SqlDbType.DateTime)
                    {
                        SqlValue = begDate
                    },
                    new SqlParameter("@end_date", SqlDbType.DateTime)
                    {
                        SqlValue = endDate
                    },
                    new SqlParameter("@kb_type", SqlDbType.Int)
                    {
                        SqlValue = kb_type
                    }
                  };

                // The flag is inverted when it is sent: a checked kbStock0 (true) sends 0, and an
                // unchecked one sends 1.
                parameters.Add(new SqlParameter("@kbStock0", SqlDbType.Int)
                {
                    SqlValue = ((chooseStock) ? 0 : 1)
                });

                sqlBuilder.Append(
                      " exec pr_kbItem_searchData @voucher_no =@voucher_no,@begin_date=@begin_date,@end_date=@end_date,@kb_type = @kb_type,@kbStock0=@kbStock0; "
                      );

                //- 创建事务
                using (DbContextTransaction tran = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
                {
                    try
                    {
                        // SqlQuery maps the procedure's result columns to KBGuideItemDTO
                        // properties by name. ToList runs the query here, so the rows are read
                        // before the transaction commits.
                        DbRawSqlQuery<KBGuideItemDTO> dbSQL = Repository.Database.SqlQuery<KBGuideItemDTO>(sqlBuilder.ToString(), parameters.ToArray());
                        results = dbSQL.ToList();
                        // The transaction only wraps a read. Under ReadUncommitted the rows may
                        // include changes that other transactions have not yet committed.
                        tran.Commit();
                        return results;
                    }
                    catch (Exception ex)
                    {
                        // The transaction is rolled back before the exception is rethrown, and the
                        // outer catch rethrows it again.
                        tran.Rollback();
                        throw ex;
                    }

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region 生成调价单

        /// <summary>
        /// 按调价指导生成KB单：list 中属 branch_list 所列门店的商品，按门店+供应商各生成一张单据（来源单号 voucher_no），
        /// 保存后记供应商账款；全部在一个事务内，失败时返回 null，message 为原因
        /// </summary>
        public List<KBGuideOrderDTO> QueryGuideBuildKB(Dictionary<string, dynamic> conditions, int? pageIndex, int? pageSize, string operId,
            string CurrentAreaNo, string CurrentBranchNo, bool IsAreaLogin, ref string message, FocusHelper focus)
        {
            // The keys voucher_no, branch_list and list are read with the indexer, so a missing
            // key throws KeyNotFoundException before any transaction starts.
            string voucherNo = conditions["voucher_no"].ToObject<string>();
            List<string> branches = conditions["branch_list"].ToObject<List<string>>();
            List<KBGuideItemDTO> items = conditions["list"].ToObject<List<KBGuideItemDTO>>();
            // operName is null when no operator matches operId, and that null is copied into every
            // result row.
            string operName = Repository.t_sys_operator.Where(o => o.oper_id == operId).Select(o => o.oper_name).FirstOrDefault();
            var results = new List<KBGuideOrderDTO>();
            // All groups share one transaction. If any group fails, the transaction is rolled back
            // and null is returned, with message holding the reason.
            using (DbContextTransaction tran = Repository.Database.BeginTransaction())
            {
                // Example: rows for branches 001 and 002, with branch_list ["001"] and suppliers
                // S1 and S2 in branch 001. The 002 rows are dropped, and two sheets are built
                // (001/S1 and 001/S2). If no row matches, an empty list is returned after commit.
                foreach (var group in items.Where(i => branches.Contains(i.branch_no)).GroupBy(i => new { i.branch_no, i.supcust_no }))
                {
                    // The dto is never null here, so CreateNewMaster always returns a master. The
                    // sheet number is drawn for CurrentBranchNo, not for the group's branch.
                    t_kb_sheet_master master = CreateNewMaster(new KBMasterDTO { voucher_no = voucherNo, branch_no = group.Key.branch_no, supcust_no = group.Key.supcust_no, oper_id = operId }, operId, CurrentBranchNo);
                    List<t_kb_sheet_detail> details = group.Select(i => CreateDetail(master.sheet_no, i)).ToList();
                    // The sheet total is the sum of the client-supplied kb_amt values, with null
                    // counted as 0. For example, 12.5 + null + 7.5 gives 20.
                    master.sheet_amt = details.Sum(d => d.kb_amt ?? 0);
                    // The || short-circuits: AfterApprove runs only if SaveNew succeeded, and
                    // message carries the error from whichever call failed.
                    if (!SaveNew(master, details, operId, CurrentBranchNo, ref message) || !AfterApprove(master, details, operId, CurrentBranchNo, ref message))
                    {
                        tran.Rollback();
                        return null;
                    }
                    // branch_name and supcust_name are taken from the group's first row. row_id
                    // numbers the results 1, 2, 3 in build order.
                    KBGuideItemDTO first = group.First();
                    results.Add(new KBGuideOrderDTO { row_id = results.Count + 1, sheet_no = master.sheet_no, branch_no = master.branch_no, branch_name = first.branch_name, sheet_amt = master.sheet_amt, oper_name = operName, oper_date = master.oper_date, supcust_name = first.supcust_name });
                }
                // The commit happens only after every group has been saved and its account entry
                // recorded.
                tran.Commit();
            }
            return results;
        }

        #endregion

        #region 只调价不确认审批处理

        /// <summary>
        /// 只调价不确认审批处理
        /// </summary>
        /// <param name="master">主表</param>
        /// <param name="details">明细表</param>
        /// <param name="operId">操作人</param>
        /// <param name="branchNo">本地的门店ID</param>
        /// <param name="err">错误信息</param>
        /// <returns>成功或失败</returns>
        private bool AfterApprove(t_kb_sheet_master master, List<t_kb_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Records one account entry per sheet, whose should_amt is the negated sheet total.
            // For example, sheet_amt 20 gives should_amt -20, and a null total gives 0.
            t_fm_recpay_flow recpay = new t_fm_recpay_flow();
            recpay.pay_type = -1;
            recpay.voucher_no = master.sheet_no;
            recpay.trans_no = "KB";
            recpay.should_amt = -1 * (master.sheet_amt ?? 0);
            recpay.sheet_amt = 0;
            recpay.already_amt = 0;
            recpay.tax_amt = 0;
            recpay.sale_way = "A";
            recpay.oper_date = master.work_date;
            recpay.settle_flag = "0";
            recpay.supcust_no = master.supcust_no;
            recpay.pay_way = "A";
            recpay.branch_no = master.branch_no;
            recpay.acc_type = "S";
            recpay.memo = master.memo;
            recpay.check_flag = "0";
            recpay.coin_no = "RMB";
            recpay.com_flag = "0";
            try
            {
                Repository.Add<t_fm_recpay_flow>(recpay);
                // A failure while saving is caught, and its message goes to err. The false result
                // makes the caller roll back.
                Repository.Save();

                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }

        }


        #endregion

        #region 保存

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="master">主表</param>
        /// <param name="details">明细表</param>
        /// <param name="operId">操作人</param>
        /// <param name="branchNo">操作机构</param> 
        /// <param name="err">错误信息</param>
        /// <returns>成功或失败</returns>
        private bool SaveNew(t_kb_sheet_master master, List<t_kb_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // Details are saved before the master. A null or empty list skips that save, and
                // only the master is stored.
                if (details != null && details.Count > 0)
                {
                    Repository.Add<t_kb_sheet_detail>(details);
                    Repository.Save();
                }

                Repository.Add<t_kb_sheet_master>(master);
                Repository.Save();

                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }
        #endregion

        #region 新增新的主表数据

        /// <summary>
        /// 新增新的主表数据
        /// </summary>
        /// <param name="dto">主表DTO</param>
        /// <param name="operId">操作人</param>
        /// <param name="branchNo">门店ID</param>
        /// <returns>主表</returns>
        private t_kb_sheet_master CreateNewMaster(KBMasterDTO dto, string operId, string branchNo)
        {
            // A null dto yields null, and no sheet number is drawn.
            if (dto == null) return null;

            t_kb_sheet_master master = new t_kb_sheet_master();

            master.voucher_no = dto.voucher_no;
            master.branch_no = dto.branch_no;
            master.memo = dto.memo;
            master.supcust_no = dto.supcust_no;
            // A new sheet starts as not approved with audit_status "0", even though AfterApprove
            // records its account entry right away.
            master.approve_flag = ApproveFlag.NotApproved;
            master.oper_date = DateTime.Now;
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;
            // Each call draws a new "KB" sheet number for branchNo, and every detail of the sheet
            // is stamped with it.
            master.sheet_no = _sheetNoSrv.GetSheetNo("KB", branchNo);
            master.trans_no = "KB";

            master.audit_status = "0";
            // branch_flag keeps the operating branch, separately from branch_no, which is the
            // branch the sheet is for.
            master.branch_flag = branchNo;

            return master;
        }
        #endregion

        #region 创建明细表数据

        /// <summary>
        /// 创建明细表数据
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <param name="dto">前台传进来的DTO</param>
        /// <returns>单据明细</returns>
        private t_kb_sheet_detail CreateDetail(string sheetNo, KBGuideItemDTO dto)
        {
            t_kb_sheet_detail item = new t_kb_sheet_detail();

            item.flow_id = -1;
            // The decimal row number is truncated to int, so 3.7 becomes 3. A value outside the
            // int range throws OverflowException.
            item.row_id = (int)dto.row_id;
            item.sheet_no = sheetNo;
            item.item_no = dto.item_no;
            // kb_amt and kb_qty are copied as sent by the client and are not recomputed from the
            // prices.
            item.kb_amt = dto.kb_amt;
            item.kb_qty = dto.kb_qty;
            item.new_price = dto.new_price;
            item.old_price = dto.old_price;
            // The price difference is recomputed as old minus new, with null as 0, so old 10 and
            // new 8 give 2. The dto's own price_balance is ignored.
            item.price_balance = (dto.old_price ?? 0) - (dto.new_price ?? 0);

            return item;
        }

        #endregion
        #endregion
    }
}
