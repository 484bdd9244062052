/*
 * Manages VIP marketing groups: one master row per group, its filter rows in
 * t_vip_marketing_group_detail and a stored member count in t_vip_marketing_group_vip. The four
 * batch actions (Recalculate, PasteLabel, SendSMS, AllocationSaleman) all run the stored procedure
 * pr_vip_marketing_group_vip_fetch with the same nine request parameters plus a @flag of 1 to 4
 * that picks the action, each inside a read-uncommitted transaction. Each of them first reads the
 * vip_manage_by_area setting and writes it onto the request. Recalculate stores the returned row
 * count through UpdateVipCount, and QueryEntity reads that count back. Insert, Modify and Delete
 * override the base CRUD, wrap their writes in one transaction and report caught exceptions
 * through the error ref parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Linq.Expressions;

using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class VipMarketingGroupAppService : BaseInfoAppService<VipMarketingGroupDTO, VipMarketingGroupDetailDTO, t_vip_marketing_group_master>
    {

        /// <summary>
        /// Each instance builds its own SysSettingService, OperGrantService and SheetNoService;
        /// _sysSetSrv is the one the methods below read system values from.
        /// </summary>
        public VipMarketingGroupAppService()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();            
            _sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// 筛选项目的数据源
        /// </summary>
        /// <returns></returns>
        public List<VipMarketingGroupItemsDTO> FetchMarketingGroupItems()
        {
            // Holds every filter item, minus those a system setting hides; the list is returned
            // even when the table is empty.
            List<VipMarketingGroupItemsDTO> items = new List<VipMarketingGroupItemsDTO>();

            // The table's filter_no and filter_name become the DTO's item_no and item_name, the
            // same item_no key that QueryEntity and CreateDetails use for detail rows.
            var query = from e in Repository.t_vip_marketing_group_items
                        select new VipMarketingGroupItemsDTO()
                               {                                    
                                   item_no = e.filter_no,
                                   item_name = e.filter_name,
                                   english_name = e.english_name,
                                   brief_desc = e.brief_desc,
                                   category = e.category,
                                   sequence = e.sequence,
                                   memo = e.memo
                               };
            items = query.ToList();

            if (items.Count > 0)
            {
                // Ordinal string comparison selects items numbered "0031" through "0039"
                // inclusive; these numbers are compared as text, so "0031" to "0039" match and
                // "0040" does not.
                var hidePhoneItems = items.Where(x => string.CompareOrdinal(x.item_no, "0031") >= 0 && string.CompareOrdinal(x.item_no, "0039") <= 0).ToList();
                if (hidePhoneItems.Count > 0)
                {
                    // The loop walks the separate hidePhoneItems list, so removing entries from
                    // items inside it does not disturb the enumeration.
                    foreach (var x in hidePhoneItems)
                    {
                        //是否隐藏数据字段 0是隐藏，1是显示
                        var isHide = _sysSetSrv.GetSystemValByVarId("item_pro_code" + x.item_no.Remove(0, x.item_no.Length - 1), "0");
                        // The setting id is "item_pro_code" plus the last character of item_no,
                        // e.g. "0033" reads "item_pro_code3", and a missing setting defaults to
                        // "0", which drops the item.
                        if ("0".Equals(isHide))
                        {
                            items.Remove(x);
                        }
                        else
                        {
                            // Any other value keeps the item and renames it to the setting value
                            // without its first two characters, e.g. a value "1,Mobile" gives
                            // "Mobile"; a value shorter than two characters makes Remove throw.
                            x.item_name = isHide.Remove(0, 2);
                        }
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// 重新计算
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public bool Recalculate(VipMarketingGroupVipsFetchRequest request)
        {
            // This method only reaches its return after a successful commit, so it returns true; a
            // failure is rethrown as an exception rather than returned as false.
            bool result = false;
            // The area setting is read on every call and stored on the request so the procedure
            // receives the current value, with "0" when the setting is absent.
            request.is_vip_manage_by_area = _sysSetSrv.GetSystemValByVarId("vip_manage_by_area", "0");

            // The call text names each procedure parameter explicitly, so the order of the
            // SqlParameter list below does not have to match the procedure's declared order.
            var sb = new System.Text.StringBuilder();
            sb.Append(" execute pr_vip_marketing_group_vip_fetch ");
            sb.Append("  @group_no=@group_no");
            sb.Append(" ,@login_branch_no=@login_branch_no");
            sb.Append(" ,@is_area_login=@is_area_login");
            sb.Append(" ,@is_vip_manage_by_area=@is_vip_manage_by_area");
            sb.Append(" ,@current_branch_trade_type=@current_branch_trade_type");
            sb.Append(" ,@is_vip_only=@is_vip_only");
            sb.Append(" ,@sale_flag=@sale_flag");
            sb.Append(" ,@sale_id=@sale_id");
            sb.Append(" ,@oper_id=@oper_id");
            sb.Append(" ,@flag=@flag");

            List<SqlParameter> sqlParams = new List<SqlParameter>();
            sqlParams.Add(new SqlParameter("@group_no", request.group_no));
            sqlParams.Add(new SqlParameter("@login_branch_no", request.login_branch_no));
            sqlParams.Add(new SqlParameter("@is_area_login", request.is_area_login));
            sqlParams.Add(new SqlParameter("@is_vip_manage_by_area", request.is_vip_manage_by_area));
            sqlParams.Add(new SqlParameter("@current_branch_trade_type", request.current_branch_trade_type));

            sqlParams.Add(new SqlParameter("@is_vip_only", request.is_vip_only));
            sqlParams.Add(new SqlParameter("@sale_flag", request.sale_flag));
            sqlParams.Add(new SqlParameter("@sale_id", request.sale_id));
            sqlParams.Add(new SqlParameter("@oper_id", request.oper_id));

            // Flag 1 makes the procedure return the group's member rows; the other flags are used
            // by PasteLabel, SendSMS and AllocationSaleman.
            sqlParams.Add(new SqlParameter("@flag", "1")); //1重新计算，2打标签，3发短信

            List<VipMarketingGroupVipsFetchResponse> items = new List<VipMarketingGroupVipsFetchResponse>();
            // The read-uncommitted transaction covers only the procedure call, so the count update
            // below runs after it has already been committed.
            using (var dbTran = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    // SqlQuery is lazy; the ToList on the next line is what actually runs the
                    // procedure, which is why it must stay inside the try and before Commit.
                    var query = Repository.Database.SqlQuery<VipMarketingGroupVipsFetchResponse>(sb.ToString(), sqlParams.ToArray());
                    items = query.ToList();
                    dbTran.Commit();
                    result = true;
                }
                catch (Exception ex)
                {
                    result = false;
                    // After rollback the exception propagates, so UpdateVipCount is skipped and
                    // the stored member count keeps its previous value.
                    dbTran.Rollback();
                    throw ex;
                }
            }

            // Only the number of returned rows is stored; e.g. a procedure result of 250 rows sets
            // vip_count to 250 and task_date to now for this group.
            UpdateVipCount(request, items);

            return result;
        }

        /// <summary>
        /// 贴标签
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public bool PasteLabel(VipMarketingGroupPasteLabelRequest request)
        {
            bool result = false;
            // Same setup as Recalculate, with flag 2 and an extra @tag_ids parameter; the
            // procedure is executed as a command and no rows are read back.
            request.is_vip_manage_by_area = _sysSetSrv.GetSystemValByVarId("vip_manage_by_area", "0");

            var sb = new System.Text.StringBuilder();
            sb.Append(" execute pr_vip_marketing_group_vip_fetch ");
            sb.Append("  @group_no=@group_no");
            sb.Append(" ,@login_branch_no=@login_branch_no");
            sb.Append(" ,@is_area_login=@is_area_login");
            sb.Append(" ,@is_vip_manage_by_area=@is_vip_manage_by_area");
            sb.Append(" ,@current_branch_trade_type=@current_branch_trade_type");
            sb.Append(" ,@is_vip_only=@is_vip_only");
            sb.Append(" ,@sale_flag=@sale_flag");
            sb.Append(" ,@sale_id=@sale_id");
            sb.Append(" ,@oper_id=@oper_id");
            sb.Append(" ,@flag=@flag");
            sb.Append(" ,@tag_ids=@tag_ids");

            List<SqlParameter> sqlParams = new List<SqlParameter>();
            sqlParams.Add(new SqlParameter("@group_no", request.group_no));
            sqlParams.Add(new SqlParameter("@login_branch_no", request.login_branch_no));
            sqlParams.Add(new SqlParameter("@is_area_login", request.is_area_login));
            sqlParams.Add(new SqlParameter("@is_vip_manage_by_area", request.is_vip_manage_by_area));
            sqlParams.Add(new SqlParameter("@current_branch_trade_type", request.current_branch_trade_type));

            sqlParams.Add(new SqlParameter("@is_vip_only", request.is_vip_only));
            sqlParams.Add(new SqlParameter("@sale_flag", request.sale_flag));
            sqlParams.Add(new SqlParameter("@sale_id", request.sale_id));
            sqlParams.Add(new SqlParameter("@oper_id", request.oper_id));

            sqlParams.Add(new SqlParameter("@flag", "2")); //1重新计算，2打标签，3发短信
            // Tag ids are joined with commas, e.g. labels with tag_id 3 and 7 send "3,7"; an empty
            // label list sends an empty string and a null list makes Select throw.
            sqlParams.Add(new SqlParameter("@tag_ids", string.Join(",", request.labels.Select(x => x.tag_id))));

            List<VipMarketingGroupVipsFetchResponse> items = new List<VipMarketingGroupVipsFetchResponse>();
            using (var dbTran = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    // ExecuteSqlCommand runs immediately, so unlike Recalculate no member count is
                    // updated after this call.
                    Repository.Database.ExecuteSqlCommand(sb.ToString(), sqlParams.ToArray());
                    dbTran.Commit();
                    result = true;
                }
                catch (Exception ex)
                {
                    result = false;
                    dbTran.Rollback();
                    throw ex;
                }
            }

            return result;
        }

        /// <summary>
        /// 发短信
        /// </summary>
        /// <param name="request"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool SendSMS(VipMarketingGroupSendSMSRequest request, out string msg)
        {
            bool result = false;
            // Same procedure call with flag 3; the returned member rows are passed on to
            // SendMessageForVips after the transaction commits.
            request.is_vip_manage_by_area = _sysSetSrv.GetSystemValByVarId("vip_manage_by_area", "0");

            var sb = new System.Text.StringBuilder();
            sb.Append(" execute pr_vip_marketing_group_vip_fetch ");
            sb.Append("  @group_no=@group_no");
            sb.Append(" ,@login_branch_no=@login_branch_no");
            sb.Append(" ,@is_area_login=@is_area_login");
            sb.Append(" ,@is_vip_manage_by_area=@is_vip_manage_by_area");
            sb.Append(" ,@current_branch_trade_type=@current_branch_trade_type");
            sb.Append(" ,@is_vip_only=@is_vip_only");
            sb.Append(" ,@sale_flag=@sale_flag");
            sb.Append(" ,@sale_id=@sale_id");
            sb.Append(" ,@oper_id=@oper_id");
            sb.Append(" ,@flag=@flag");

            List<SqlParameter> sqlParams = new List<SqlParameter>();
            sqlParams.Add(new SqlParameter("@group_no", request.group_no));
            sqlParams.Add(new SqlParameter("@login_branch_no", request.login_branch_no));
            sqlParams.Add(new SqlParameter("@is_area_login", request.is_area_login));
            sqlParams.Add(new SqlParameter("@is_vip_manage_by_area", request.is_vip_manage_by_area));
            sqlParams.Add(new SqlParameter("@current_branch_trade_type", request.current_branch_trade_type));

            sqlParams.Add(new SqlParameter("@is_vip_only", request.is_vip_only));
            sqlParams.Add(new SqlParameter("@sale_flag", request.sale_flag));
            sqlParams.Add(new SqlParameter("@sale_id", request.sale_id));
            sqlParams.Add(new SqlParameter("@oper_id", request.oper_id));

            sqlParams.Add(new SqlParameter("@flag", "3")); //1重新计算，2打标签，3发短信

            List<VipMarketingGroupVipsFetchResponse> items = new List<VipMarketingGroupVipsFetchResponse>();
            using (var dbTran = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    // The member list is materialised inside the transaction and the message
                    // sending happens outside it, so a sending failure cannot roll back the
                    // procedure call.
                    var query = Repository.Database.SqlQuery<VipMarketingGroupVipsFetchResponse>(sb.ToString(), sqlParams.ToArray());
                    items = query.ToList();
                    dbTran.Commit();
                }
                catch (Exception ex)
                {
                    result = false;
                    dbTran.Rollback();
                    throw ex;
                }
            }

            msg = SendMessageForVips(request, items);
            // Success is judged only from the message text: a null or empty msg means true, any
            // text means false and is handed to the caller through the out parameter.
            result = string.IsNullOrEmpty(msg);

            return result;
        }

        /// <summary>
        /// 刷新会员数
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void UpdateVipCount(VipMarketingGroupVipsFetchRequest request, List<VipMarketingGroupVipsFetchResponse> response)
        {
            // One count row per group is expected; SingleOrDefault throws if several rows share
            // the group_no, and returns null when the group has never been counted.
            var count = Repository.t_vip_marketing_group_vip.Where(c => c.group_no == request.group_no).SingleOrDefault();
            if (count == null)
            {
                // A first count creates the row keyed by group_no; later calls overwrite vip_count
                // and task_date on the same row.
                count = new t_vip_marketing_group_vip();
                count.group_no = request.group_no;
                count.task_date = DateTime.Now;

                count.vip_count = response.Count();
                Repository.Add(count);
            }
            else
            {
                count.vip_count = response.Count();
                count.task_date = DateTime.Now;
                Repository.Update(count);
            }

            // Both repository save calls run outside any transaction opened here, so the count is
            // written independently of the procedure call.
            Repository.Save();
            Repository.SaveChanges();
        }

        /// <summary>
        /// 查询营业员
        /// </summary>
        /// <returns></returns>
        public List<VipAllocationSalesmanDTO> QuerySaleMans(string query, int? pageIndex, int? pageSize, out int total)
        {
            // Starts with no conditions, so a blank query lists every salesperson except those
            // filtered by status below.
            var whereLambads = new List<Expression<Func<t_rm_saleman, bool>>>();

            if (!string.IsNullOrWhiteSpace(query))
            {
                // The trimmed search text is matched as a substring of either the id or the name,
                // e.g. "01" matches sale_id "S0102".
                whereLambads.Add(e => e.sale_id.Contains(query.Trim()) || e.sale_name.Contains(query.Trim()));
            }

            // whereLambads2 refers to the same list object, so the status condition is added to
            // whereLambads and is part of the filters passed to Repository.Query.
            var whereLambads2 = whereLambads;
            whereLambads2.Add(e => e.sale_status != "1");

            // Paging, ordering by sale_id and the total count come from Repository.Query; total is
            // the out value it sets.
            var items2 = Repository.Query(whereLambads,
                e => e.sale_id, true,
                pageIndex, pageSize,
                out total);

            //直接选择"所有分店"，会多出一条记录，这里是一行专为ALL分店而创建
            var query2 = from e in items2
                         join b in Repository.t_bd_branch_info
                         on e.branch_no equals b.branch_no into bs
                         from b in bs.DefaultIfEmpty()
                         select new VipAllocationSalesmanDTO //SelectMany，这样子才能形成左连接（left join）
                         {
                             sale_id = e.sale_id,
                             sale_name = e.sale_name.Trim(),
                             branch_no = e.branch_no.Trim(),
                             branch_name = "ALL".Equals(e.branch_no, StringComparison.CurrentCultureIgnoreCase) ? "所有分店" : b.branch_name
                         };

            // The join into bs with DefaultIfEmpty keeps salespeople whose branch_no has no branch
            // row; their branch_name comes out null unless branch_no is "ALL", which gets the
            // fixed label.
            return query2.ToList();
        }

        /// <summary>
        /// 分配营业员
        /// </summary>
        /// <returns></returns>
        public bool AllocationSaleman(VipMarketingGroupAllocationSalemanRequest request)
        {
            bool result = false;
            // Same procedure call with flag 4 and an extra @new_sale_id parameter; nothing is read
            // back and no count is updated.
            request.is_vip_manage_by_area = _sysSetSrv.GetSystemValByVarId("vip_manage_by_area", "0");

            var sb = new System.Text.StringBuilder();
            sb.Append(" execute pr_vip_marketing_group_vip_fetch ");
            sb.Append("  @group_no=@group_no");
            sb.Append(" ,@login_branch_no=@login_branch_no");
            sb.Append(" ,@is_area_login=@is_area_login");
            sb.Append(" ,@is_vip_manage_by_area=@is_vip_manage_by_area");
            sb.Append(" ,@current_branch_trade_type=@current_branch_trade_type");
            sb.Append(" ,@is_vip_only=@is_vip_only");
            sb.Append(" ,@sale_flag=@sale_flag");
            sb.Append(" ,@sale_id=@sale_id");
            sb.Append(" ,@oper_id=@oper_id");
            sb.Append(" ,@flag=@flag");
            sb.Append(" ,@new_sale_id=@new_sale_id");

            List<SqlParameter> sqlParams = new List<SqlParameter>();
            sqlParams.Add(new SqlParameter("@group_no", request.group_no));
            sqlParams.Add(new SqlParameter("@login_branch_no", request.login_branch_no));
            sqlParams.Add(new SqlParameter("@is_area_login", request.is_area_login));
            sqlParams.Add(new SqlParameter("@is_vip_manage_by_area", request.is_vip_manage_by_area));
            sqlParams.Add(new SqlParameter("@current_branch_trade_type", request.current_branch_trade_type));

            sqlParams.Add(new SqlParameter("@is_vip_only", request.is_vip_only));
            sqlParams.Add(new SqlParameter("@sale_flag", request.sale_flag));
            sqlParams.Add(new SqlParameter("@sale_id", request.sale_id));
            sqlParams.Add(new SqlParameter("@oper_id", request.oper_id));

            sqlParams.Add(new SqlParameter("@flag", "4")); //1重新计算，2打标签，3发短信，4分配营业员
            // Joining a one-element array yields the id itself, e.g. "S01" stays "S01"; a null
            // new_sale_id becomes an empty string because Join treats null elements as empty.
            sqlParams.Add(new SqlParameter("@new_sale_id", string.Join(",", new string[] { request.new_sale_id })));

            List<VipMarketingGroupVipsFetchResponse> items = new List<VipMarketingGroupVipsFetchResponse>();
            using (var dbTran = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    // The whole reassignment happens inside the procedure in one command,
                    // committed or rolled back as a unit.
                    Repository.Database.ExecuteSqlCommand(sb.ToString(), sqlParams.ToArray());
                    dbTran.Commit();
                    result = true;
                }
                catch (Exception ex)
                {
                    result = false;
                    dbTran.Rollback();
                    throw ex;
                }
            }

            return result;
        }

        /// <summary>
        /// 修改群组前的操作
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void BeforeModify(t_vip_marketing_group_master entity, string operId, string operName, string branchNo, string branchName)
        {
            // Stamps the operator and the current time on the entity; in Modify this runs after
            // CreateUpdateMaster, so it replaces the modify_id and modify_date copied from the
            // DTO.
            entity.modify_id = operId;
            entity.modify_date = DateTime.Now;
        }

        /// <summary>
        /// Builds one group with its filters: the first master matching all given conditions, its
        /// stored member count and each filter row with a readable name for its values, or null
        /// when no master matches.
        /// </summary>
        public override VipMarketingGroupDetailDTO QueryEntity(List<Expression<Func<t_vip_marketing_group_master, bool>>> lstWhere)
        {
            VipMarketingGroupDetailDTO result = new VipMarketingGroupDetailDTO();
            var masterDTO = new VipMarketingGroupDTO();
            var detailsDTO = new List<VipMarketingGroupFiltersDTO>();

            lstWhere.Where(e => e != null).ToList();
            // Each condition is applied in turn with Where, so the filters are combined with AND.
            var query = Repository.t_vip_marketing_group_master.Select(i => i);
            if (lstWhere != null && lstWhere.Count > 0)
            {
                foreach (var where in lstWhere)
                {
                    query = query.Where(where);
                }
            }
            var master = query.FirstOrDefault();
            if (master == null)
            {
                return null;
            }

            masterDTO.flow_id = master.flow_id;
            masterDTO.group_name = master.group_name;
            masterDTO.brief_desc = master.brief_desc;
            masterDTO.english_name = master.english_name;
            masterDTO.group_type = master.group_type;
            masterDTO.modify_date = master.modify_date;
            masterDTO.modify_id = master.modify_id;

            // vip_count stays at its default when the group has no count row yet, i.e. before the
            // first Recalculate.
            var count = Repository.t_vip_marketing_group_vip.Where(c => c.group_no == masterDTO.flow_id).SingleOrDefault();
            if (count != null)
            {
                masterDTO.vip_count = count.vip_count;
            }
            // Detail rows are linked to the master by group_no equal to the master's flow_id.
            var detail = Repository.t_vip_marketing_group_detail.Where(c => c.group_no == master.flow_id);

            var qyeryDetails = from i in detail
                               select new VipMarketingGroupFiltersDTO()
                               {
                                   flow_id = i.flow_id,
                                   group_no = i.group_no,
                                   item_no = i.filter_no,
                                   value_text_from = i.value_text_from,
                                   value_text_to = i.value_text_to,
                                   value_num_from = i.value_num_from,
                                   value_num_to = i.value_num_to,
                                   value_amt_from = i.value_amt_from,
                                   value_amt_to = i.value_amt_to,
                                   value_list = i.value_list,
                                   type = i.type
                               };

            detailsDTO = qyeryDetails.ToList();

            if (detailsDTO != null && detailsDTO.Count > 0)
            {
                // These arrays map filter item numbers to the lookup table used to turn their
                // stored codes into names, following the labels in the comments below.
                string[] wangLaiArr = new string[] { "0010", "0016", "0017" };
                string[] timesArr = new string[] { "0020", "0023" };
                string[] amountArr = new string[] { "0021", "0024" };
                string[] dateArr = new string[] { "0022", "0025", "0029" };

                string[] baseCodeArr = new string[] { "0031", "0032", "0033", "0034", "0035", "0036" };

                // baseCodeType is captured by the query below and reassigned before each use, so
                // each lookup sees the value set for its own detail row.
                string baseCodeType = string.Empty;
                foreach (var detail1 in detailsDTO)
                {
                    // Filters with an empty value_list get no name_value_list at all.
                    if (!string.IsNullOrEmpty(detail1.value_list))
                    {
                        if ("0002".Equals(detail1.item_no))
                        {
                            //会员类型
                            detail1.name_value_list = Repository.t_rm_vip_type.Where(b => b.type_id.Equals(detail1.value_list)).Select(b => b.type_name.Trim()).FirstOrDefault();
                        }
                        else if ("0013".Equals(detail1.item_no))
                        {
                            //营业员
                            detail1.name_value_list = Repository.t_rm_saleman.Where(b => b.sale_id.Equals(detail1.value_list)).Select(b => b.sale_name.Trim()).FirstOrDefault();
                        }
                        else if (baseCodeArr.Contains(detail1.item_no))
                        {
                            // The base code type is "S" plus the last digit of the item number,
                            // e.g. "0034" looks up type_no "S4"; the single value is matched
                            // against code_id.
                            baseCodeType = "S" + detail1.item_no.Remove(0, detail1.item_no.Length - 1);
                            detail1.name_value_list = Repository.t_bd_base_code.Where(b => baseCodeType.Equals(b.type_no) && b.code_id.Equals(detail1.value_list)).Select(b => b.code_name.Trim()).FirstOrDefault();
                        }
                        else
                        {
                            // The remaining kinds may hold several codes separated by semicolons,
                            // e.g. "001;002" is looked up as two codes.
                            string[] arr = detail1.value_list.Split(';');

                            if (wangLaiArr.Contains(detail1.item_no))
                            {
                                //分店
                                var query5 = Repository.t_bd_branch_info.Where(b => arr.Contains(b.branch_no)).Select(b => new { b.branch_no, b.branch_name }).ToList();
                                // Names are formatted as name[code] and joined with semicolons,
                                // e.g. "Main[001];East[002]"; codes with no matching row are left
                                // out and the order follows the query result, not value_list.
                                detail1.name_value_list = string.Join(";", query5.Select(x => string.Format("{0}[{1}]", x.branch_name.Trim(), x.branch_no.Trim())));
                            }
                            else if (timesArr.Contains(detail1.item_no))
                            {
                                //商品
                                var query5 = Repository.t_bd_item_info.Where(b => arr.Contains(b.item_no)).Select(b => new { b.item_no, b.item_name }).ToList();
                                detail1.name_value_list = string.Join(";", query5.Select(x => string.Format("{0}[{1}]", x.item_name.Trim(), x.item_no.Trim())));
                            }
                            else if (amountArr.Contains(detail1.item_no))
                            {
                                //商品类别
                                var query5 = Repository.t_bd_item_cls.Where(b => arr.Contains(b.item_clsno)).Select(b => new { b.item_clsno, b.item_clsname }).ToList();
                                detail1.name_value_list = string.Join(";", query5.Select(x => string.Format("{0}[{1}]", x.item_clsname.Trim(), x.item_clsno.Trim())));
                            }
                            else if (dateArr.Contains(detail1.item_no))
                            {
                                //品牌
                                var query5 = Repository.t_bd_item_brand.Where(b => arr.Contains(b.item_brand)).Select(b => new { b.item_brand, b.item_brandname }).ToList();
                                detail1.name_value_list = string.Join(";", query5.Select(x => string.Format("{0}[{1}]", x.item_brandname.Trim(), x.item_brand.Trim())));
                            }
                        }
                    }

                }
            }

            result.master = masterDTO;
            result.details = detailsDTO;

            return result;
        }

        /// <summary>
        /// Default ordering for the base class combines modify_date and flow_id in one anonymous
        /// key.
        /// </summary>
        protected override Expression<Func<VipMarketingGroupDTO, object>> CreateDefaultOrderByExpression()
        {
            return t => new { t.modify_date, t.flow_id };
        }

        protected override bool ValidateBeforeInsert(t_vip_marketing_group_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Group names must be unique: any existing master with the same group_name stops the
            // insert with a message naming it.
            var query = Repository.t_vip_marketing_group_master.Where(c => c.group_name == entity.group_name).FirstOrDefault();

            if (query != null)
            {
                message = string.Format("已经存在群体名称【{0}】！请使用其它名称。", entity.group_name);
                return false;
            }

            // When the name is free, the base class's own insert checks still decide the result.
            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }

        /// <summary>
        /// 保存新的会员营销群组数据
        /// </summary>
        /// <param name="data">前台传过来的数据</param>
        /// <returns></returns>
        public override VipMarketingGroupDetailDTO Insert(VipMarketingGroupDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            // A null argument throws before the try block, so it is not turned into an error
            // message like other failures.
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            try
            {
                using (var ts = Repository.Database.BeginTransaction())
                {
                    // The new master carries no flow_id yet; the hooks and the name check run on
                    // it before anything is written.
                    var master = CreateNewMaster(data, operId, branchNo);
                    BeforeInsert(master, operId, operName, branchNo, branchName);
                    if (!ValidateBeforeInsert(master, operId, operName, branchNo, branchName, ref error))
                    {
                        // A failed validation rolls back and returns null with error already set
                        // by the validator.
                        ts.Rollback();
                        return null;
                    }


                    Repository.Add(master);
                    // The master is saved on its own first so its flow_id is available; it is
                    // copied into data before CreateNewDetails builds the detail rows from data.
                    Repository.Save();
                    data.master.flow_id = master.flow_id;

                    var details = CreateNewDetails(data, operId, branchNo);

                    Repository.Add(details);
                    Repository.Save();

                    AfterInsert(master, operId, operName, branchNo, branchName);
                    // Commit happens only after AfterInsert, so an exception in that hook rolls
                    // the whole insert back through the using block.
                    ts.Commit();
                    DealReturnDTOAfterInsert(data, master, operId, operName, branchNo, branchName);
                }
                return data;
            }
            catch (Exception ex)
            {
                // Any exception inside the transaction is reported through error and a null
                // result, not rethrown.
                error = ex.Message;
                return null;
            }

        }

        /// <summary>
        /// 保存修改的会员营销群组数据
        /// </summary>
        /// <param name="data">前台传过来的数据</param>
        /// <returns></returns>
        public override VipMarketingGroupDetailDTO Modify(VipMarketingGroupDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }


            try
            {
                using (var ts = Repository.Database.BeginTransaction())
                {
                    // The master is built from the DTO's own flow_id and fields, and each filter
                    // DTO becomes a new detail row linked to that flow_id.
                    var master = CreateUpdateMaster(data);
                    var details1 = data.details;
                    var details = new List<t_vip_marketing_group_detail>();

                    // A null or empty details list leaves details empty, so after the delete step
                    // below the group has no filters.
                    if (details1 != null && details1.Count > 0)
                    {
                        details = details1.Select(t => CreateDetails(t, master)).ToList();
                    }

                    BeforeModify(master, operId, operName, branchNo, branchName);
                    if (!ValidateBeforeModify(master, operId, operName, branchNo, branchName, ref error))
                    {
                        ts.Rollback();
                        return null;
                    }

                    // Details are replaced wholesale: every existing row for the group is removed
                    // and the new set added, and one Save writes the update, removals and
                    // additions together.
                    Repository.Update(master);
                    //先删除再新增
                    var query2 = Repository.t_vip_marketing_group_detail.Where(t => t.group_no == master.flow_id).ToList();

                    if (query2 != null && query2.Count > 0)
                    {
                        Repository.Remove(query2);
                    }
                    if (details != null && details.Count() > 0)
                    {
                        Repository.Add(details);
                    }

                    Repository.Save();

                    AfterModify(master, operId, operName, branchNo, branchName);
                    ts.Commit();
                    // The DTO is returned after the commit; DealReturnDTOAfterModify gets both the
                    // DTO and the saved master.
                    DealReturnDTOAfterModify(data, master, operId, operName, branchNo, branchName);
                }
                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 删除前的操作
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        protected override bool ValidateBeforeDelete(t_vip_marketing_group_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // The check reads the stored row by flow_id, because the entity built for deletion
            // carries only flow_id and not group_type.
            var isDefaultGroup = Repository.t_vip_marketing_group_master
                    .Any(x => x.flow_id == entity.flow_id && x.group_type == "D");

            // A group whose stored group_type is "D" cannot be deleted; every other group passes.
            if (isDefaultGroup)
            {
                message = "不能删除系统默认的群组";
                return false;
            }

            return true;
        }

        /// <summary>
        /// 删除会员营销群组数据
        /// </summary>
        /// <param name="data">前台传过来的数据</param>
        /// <returns></returns>
        public override bool Delete(VipMarketingGroupDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {

            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            try
            {
                using (var ts = Repository.Database.BeginTransaction())
                {
                    // The stub entity has only flow_id; the group's detail rows and its member
                    // count rows are loaded before validation so all three can be removed
                    // together.
                    var entity = CreateEntityForDelete(data);
                    var items = Repository.t_vip_marketing_group_detail.Where(t => t.group_no == entity.flow_id).ToList();
                    var vipItems = Repository.t_vip_marketing_group_vip.Where(t => t.group_no == entity.flow_id).ToList();

                    if (!ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        ts.Rollback();
                        return false;
                    }
                    if (entity != null)
                    {
                        // Master, details and count rows are removed in one Save inside the
                        // transaction, so either all of them disappear or none does.
                        Repository.Remove(entity);
                    }
                    if (items != null && items.Count > 0)
                    {
                        Repository.Remove(items);
                    }
                    if (vipItems != null && vipItems.Count > 0)
                    {
                        Repository.Remove(vipItems);
                    }
                    Repository.Save();
                    ts.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions are reported through error with false, the same result as a failed
                // validation.
                error = ex.Message;
                return false;
            }
        }


        /// <summary>
        /// 适用于新增的时候 使用
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public virtual t_vip_marketing_group_master CreateNewMaster(VipMarketingGroupDetailDTO dto, string operId, string branchNo)
        {
            // Returns null when either the DTO or its master part is missing.
            if (dto == null || dto.master == null)
            {
                return null;
            }
            // flow_id is left unset, so Insert reads it back after the first save; the modify
            // fields are stamped with the operator and the current time.
            return new t_vip_marketing_group_master()
            {
                group_name = dto.master.group_name,
                english_name = dto.master.english_name,
                group_type = dto.master.group_type,
                brief_desc = dto.master.brief_desc,


                modify_id = operId,
                modify_date = DateTime.Now
            };
        }

        /// <summary>
        /// Returns null for a null DTO; otherwise copies the master fields including flow_id, which
        /// Modify uses to find and replace the group's details.
        /// </summary>
        public virtual t_vip_marketing_group_master CreateUpdateMaster(VipMarketingGroupDetailDTO dto)
        {
            if (dto == null)
            {
                return null;
            }
            // english_name is copied, so a modify writes the entity with it.
            return new t_vip_marketing_group_master()
            {
                flow_id = dto.master.flow_id,
                english_name = dto.master.english_name,
                group_type = dto.master.group_type,
                group_name = dto.master.group_name,
                brief_desc = dto.master.brief_desc,
                modify_date = dto.master.modify_date,
                modify_id = dto.master.modify_id
            };
        }

        /// <summary>
        /// The detail's own flow_id is not copied, so each result is a new row; its group_no comes
        /// from the given master and item_no becomes filter_no.
        /// </summary>
        public virtual t_vip_marketing_group_detail CreateDetails(VipMarketingGroupFiltersDTO detailDto, t_vip_marketing_group_master master)
        {
            if (detailDto == null)
            {
                return null;
            }
            t_vip_marketing_group_detail result =
                new t_vip_marketing_group_detail()
                {
                    group_no = master.flow_id,
                    filter_no = detailDto.item_no,
                    value_text_from = detailDto.value_text_from,
                    value_text_to = detailDto.value_text_to,
                    value_num_from = detailDto.value_num_from,
                    value_num_to = detailDto.value_num_to,
                    value_amt_from = detailDto.value_amt_from,
                    value_amt_to = detailDto.value_amt_to,
                    value_list = detailDto.value_list,
                    type = detailDto.type
                };

            return result;
        }

        /// <summary>
        /// Only the key is needed: Delete removes the master by flow_id and ValidateBeforeDelete
        /// reads the rest from the database.
        /// </summary>
        protected override t_vip_marketing_group_master CreateEntityForDelete(VipMarketingGroupDTO dto)
        {
            t_vip_marketing_group_master entity = new t_vip_marketing_group_master()
            {
                flow_id = dto.flow_id
            };

            return entity;
        }
    }
}
