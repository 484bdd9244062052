using System.Linq;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Application.Core;
using System.Text;
using System.Data.SqlClient;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipMarketingGroupAppService : BaseInfoAppService<VipMarketingGroupDTO, VipMarketingGroupDetailDTO, t_vip_marketing_group_master>
    {

        protected ISysSettingService _sysSetSrv = new SysSettingService();

        private IOperGrantService _operGrant = new OperGrantService();

        protected EVMETOR.ESHOP5.Domain.Common.Contract.ISheetNoService _sheetNoSrv = new EVMETOR.ESHOP5.Domain.Common.Implement.SheetNoService();

        /// <summary>
        /// 重新计算分组信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public bool Recalculate(VipMarketingGroupVipsFetchRequest request)
        {
            bool result = false;
            // The area-management setting is read fresh on every call and overwrites whatever the
            // caller sent. When the setting is absent, the value "0" is passed through.
            request.is_vip_manage_by_area = this._sysSetSrv.GetSystemValByVarId("vip_manage_by_area", "0");
            StringBuilder querySql = new StringBuilder();
            querySql.Append(" execute pr_vip_marketing_group_vip_fetch ");
            querySql.Append("  @group_no=@group_no");
            querySql.Append(" ,@login_branch_no=@login_branch_no");
            querySql.Append(" ,@is_area_login=@is_area_login");
            querySql.Append(" ,@is_vip_manage_by_area=@is_vip_manage_by_area");
            querySql.Append(" ,@current_branch_trade_type=@current_branch_trade_type");
            querySql.Append(" ,@is_vip_only=@is_vip_only");
            querySql.Append(" ,@sale_flag=@sale_flag");
            querySql.Append(" ,@sale_id=@sale_id");
            querySql.Append(" ,@oper_id=@oper_id");
            querySql.Append(" ,@flag=@flag");
            List<SqlParameter> paras = new List<SqlParameter>();
            paras.Add(new SqlParameter("@group_no", request.group_no)); //--会员分组编号
            paras.Add(new SqlParameter("@login_branch_no", request.login_branch_no)); //--登录网点编号
            paras.Add(new SqlParameter("@is_area_login", request.is_area_login)); //--是否区管理员
            paras.Add(new SqlParameter("@is_vip_manage_by_area", request.is_vip_manage_by_area));
            paras.Add(new SqlParameter("@current_branch_trade_type", request.current_branch_trade_type));
            paras.Add(new SqlParameter("@is_vip_only", request.is_vip_only));
            paras.Add(new SqlParameter("@sale_flag", request.sale_flag));
            paras.Add(new SqlParameter("@sale_id", request.sale_id));
            paras.Add(new SqlParameter("@oper_id", request.oper_id)); //--操作人编号
            // Flag 1 returns the matching members as rows. They are read here and the counts are
            // written afterwards by UpdateVipCount.
            paras.Add(new SqlParameter("@flag", "1")); //--标志（1=重新统计筛选会员；2=批量贴标签；3=批量发送短信；  ）
            List<VipMarketingGroupVipsFetchResponse> vips = new List<VipMarketingGroupVipsFetchResponse>();
            // The procedure runs inside an explicit read-uncommitted transaction, so the member
            // selection can see rows that other sessions have not yet committed.
            using (var tran = this.Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    var q = this.Repository.Database.SqlQuery<VipMarketingGroupVipsFetchResponse>(querySql.ToString(), paras.ToArray());
                    vips = q.ToList();
                    tran.Commit();
                    result = true;

                }
                catch (Exception ex)
                {
                    result = false;
                    tran.Rollback();
                    // "throw ex" resets the stack trace to this line. Before that, the rollback
                    // undoes anything the procedure wrote.
                    throw ex;
                }
            }
            // This runs only after the transaction has committed, so the count update is not part
            // of the same rollback. On failure it is never reached, because the exception has
            // already left the method.
            UpdateVipCount(request,vips);
            return result;

        }

        /// <summary>
        /// 批量贴标签
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public bool PasteLabel(VipMarketingGroupPasteLabelRequest request)
        {
            bool result = false;
            request.is_vip_manage_by_area = this._sysSetSrv.GetSystemValByVarId("vip_manage_by_area", "0");
            StringBuilder querySql = new StringBuilder();
            querySql.Append(" execute pr_vip_marketing_group_vip_fetch ");
            querySql.Append("  @group_no=@group_no");
            querySql.Append(" ,@login_branch_no=@login_branch_no");
            querySql.Append(" ,@is_area_login=@is_area_login");
            querySql.Append(" ,@is_vip_manage_by_area=@is_vip_manage_by_area");
            querySql.Append(" ,@current_branch_trade_type=@current_branch_trade_type");
            querySql.Append(" ,@is_vip_only=@is_vip_only");
            querySql.Append(" ,@sale_flag=@sale_flag");
            querySql.Append(" ,@sale_id=@sale_id");
            querySql.Append(" ,@oper_id=@oper_id");
            querySql.Append(" ,@flag=@flag");
            querySql.Append(" ,@tag_ids=@tag_ids");
            List<SqlParameter> paras = new List<SqlParameter>();
            paras.Add(new SqlParameter("@group_no", request.group_no)); //--会员分组编号
            paras.Add(new SqlParameter("@login_branch_no", request.login_branch_no)); //--登录网点编号
            paras.Add(new SqlParameter("@is_area_login", request.is_area_login)); //--是否区管理员
            paras.Add(new SqlParameter("@is_vip_manage_by_area", request.is_vip_manage_by_area));
            paras.Add(new SqlParameter("@current_branch_trade_type", request.current_branch_trade_type));
            paras.Add(new SqlParameter("@is_vip_only", request.is_vip_only));
            paras.Add(new SqlParameter("@sale_flag", request.sale_flag));
            paras.Add(new SqlParameter("@sale_id", request.sale_id));
            paras.Add(new SqlParameter("@oper_id", request.oper_id)); //--操作人编号
            paras.Add(new SqlParameter("@flag", "2")); //--标志（1=重新统计筛选会员；2=批量贴标签；3=批量发送短信；  ）
            // The tag ids are joined as a single comma-separated string, for example tags "A1" and
            // "B2" become "A1,B2". An empty label list sends an empty string, and a null list
            // throws before any SQL runs.
            paras.Add(new SqlParameter("@tag_ids", string.Join(",", request.labels.Select(x => x.tag_id)))); //--标签编码列表
            List<VipMarketingGroupVipsFetchResponse> vips = new List<VipMarketingGroupVipsFetchResponse>();
            using (var tran = this.Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    // Flag 2 is run as a command, not a query, so any rows the procedure returns
                    // are ignored.
                    var q = this.Repository.Database.ExecuteSqlCommand(querySql.ToString(), paras.ToArray());
                    tran.Commit();
                    result = true;
                }
                catch (Exception ex)
                {
                    result = false;
                    tran.Rollback();
                    throw ex;
                }
            }
            return result;
        }

        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public bool SendSMS(VipMarketingGroupSendSMSRequest request,out string msg)
        {
            bool result = false;
            request.is_vip_manage_by_area = this._sysSetSrv.GetSystemValByVarId("vip_manage_by_area", "0");
            StringBuilder querySql = new StringBuilder();
            querySql.Append(" execute pr_vip_marketing_group_vip_fetch ");
            querySql.Append("  @group_no=@group_no");
            querySql.Append(" ,@login_branch_no=@login_branch_no");
            querySql.Append(" ,@is_area_login=@is_area_login");
            querySql.Append(" ,@is_vip_manage_by_area=@is_vip_manage_by_area");
            querySql.Append(" ,@current_branch_trade_type=@current_branch_trade_type");
            querySql.Append(" ,@is_vip_only=@is_vip_only");
            querySql.Append(" ,@sale_flag=@sale_flag");
            querySql.Append(" ,@sale_id=@sale_id");
            querySql.Append(" ,@oper_id=@oper_id");
            querySql.Append(" ,@flag=@flag");
            List<SqlParameter> paras = new List<SqlParameter>();
            paras.Add(new SqlParameter("@group_no", request.group_no)); //--会员分组编号
            paras.Add(new SqlParameter("@login_branch_no", request.login_branch_no)); //--登录网点编号
            paras.Add(new SqlParameter("@is_area_login", request.is_area_login)); //--是否区管理员
            paras.Add(new SqlParameter("@is_vip_manage_by_area", request.is_vip_manage_by_area));
            paras.Add(new SqlParameter("@current_branch_trade_type", request.current_branch_trade_type));
            paras.Add(new SqlParameter("@is_vip_only", request.is_vip_only));
            paras.Add(new SqlParameter("@sale_flag", request.sale_flag));
            paras.Add(new SqlParameter("@sale_id", request.sale_id));
            paras.Add(new SqlParameter("@oper_id", request.oper_id)); //--操作人编号
            // Flag 3 only selects the recipients. The texts are sent after the commit, outside the
            // transaction, so a send failure cannot roll back anything the procedure wrote.
            paras.Add(new SqlParameter("@flag", "3")); //--标志（1=重新统计筛选会员；2=批量贴标签；3=批量发送短信；  ）
            List<VipMarketingGroupVipsFetchResponse> vips = new List<VipMarketingGroupVipsFetchResponse>();
            using (var tran = this.Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    var q = this.Repository.Database.SqlQuery<VipMarketingGroupVipsFetchResponse>(querySql.ToString(), paras.ToArray());
                    vips = q.ToList();
                    tran.Commit();
                }
                catch (Exception ex)
                {
                    result = false;
                    tran.Rollback();
                    throw ex;
                }
            }
            msg=SendMessageForVips(request, vips);
            // Success means the SMS service reported no message. An empty recipient list also
            // counts as success, because SendMessageForVips returns null for it.
            result = string.IsNullOrEmpty(msg);
            return result;
        }

        /// <summary>
        /// 对会员进行短信发送
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private string SendMessageForVips(VipMarketingGroupSendSMSRequest request,List<VipMarketingGroupVipsFetchResponse> response)
        {
            if (response == null || response.Count == 0)
            {
                return null;
            }
            string msg = string.Empty;
            ISMS sms = new SMSAppService();
            SMSInfo smsinfo = new SMSInfo();
            smsinfo.Title = request.title;
            smsinfo.Content = request.content;
            // Loan carries the bonus-point amount as text from the request. Every recipient in the
            // batch gets the same amount.
            smsinfo.Loan = request.loan;
            smsinfo.OperId = request.oper_id;
            smsinfo.Vips = new List<SMSVipInfo>();
            response.ForEach(x => { smsinfo.Vips.Add(new SMSVipInfo
            {
                Mobile = x.mobile,CardId=x.card_id,VipName=x.vip_name
            }); });
            sms.Send(smsinfo, out msg);
            return msg;

        }

        /// <summary>
        /// 把查询到的会员重新分配给另外一个导购员
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public bool AllocationSaleman(VipMarketingGroupAllocationSalemanRequest request)
        {
            bool result = false;
            request.is_vip_manage_by_area = this._sysSetSrv.GetSystemValByVarId("vip_manage_by_area", "0");
            StringBuilder querySql = new StringBuilder();
            querySql.Append(" execute pr_vip_marketing_group_vip_fetch ");
            querySql.Append("  @group_no=@group_no");
            querySql.Append(" ,@login_branch_no=@login_branch_no");
            querySql.Append(" ,@is_area_login=@is_area_login");
            querySql.Append(" ,@is_vip_manage_by_area=@is_vip_manage_by_area");
            querySql.Append(" ,@current_branch_trade_type=@current_branch_trade_type");
            querySql.Append(" ,@is_vip_only=@is_vip_only");
            querySql.Append(" ,@sale_flag=@sale_flag");
            querySql.Append(" ,@sale_id=@sale_id");
            querySql.Append(" ,@oper_id=@oper_id");
            querySql.Append(" ,@flag=@flag");
            querySql.Append(" ,@new_sale_id=@new_sale_id");
            List<SqlParameter> paras = new List<SqlParameter>();
            paras.Add(new SqlParameter("@group_no", request.group_no)); //--会员分组编号
            paras.Add(new SqlParameter("@login_branch_no", request.login_branch_no)); //--登录网点编号
            paras.Add(new SqlParameter("@is_area_login", request.is_area_login)); //--是否区管理员
            paras.Add(new SqlParameter("@is_vip_manage_by_area", request.is_vip_manage_by_area));
            paras.Add(new SqlParameter("@current_branch_trade_type", request.current_branch_trade_type));
            paras.Add(new SqlParameter("@is_vip_only", request.is_vip_only));
            paras.Add(new SqlParameter("@sale_flag", request.sale_flag));
            paras.Add(new SqlParameter("@sale_id", request.sale_id));
            paras.Add(new SqlParameter("@oper_id", request.oper_id)); //--操作人编号
            paras.Add(new SqlParameter("@flag", "4")); //--标志（1=重新统计筛选会员；2=批量贴标签；3=批量发送短信；4=重新分配导购员）
            // Joining a single-element array yields request.new_sale_id unchanged. The value is
            // passed through as is.
            paras.Add(new SqlParameter("@new_sale_id", string.Join(",", new string[]{request.new_sale_id}))); //--新导购员编号
            List<VipMarketingGroupVipsFetchResponse> vips = new List<VipMarketingGroupVipsFetchResponse>();
            using (var tran = this.Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    // Flag 4 reassigns the selected members to the new salesperson inside the
                    // procedure, and nothing is read back.
                    this.Repository.Database.ExecuteSqlCommand(querySql.ToString(), paras.ToArray());
                    tran.Commit();
                    result = true;
                }
                catch (Exception ex)
                {
                    result = false;
                    tran.Rollback();
                    throw ex;
                }
            }
            return result;
        }

        /// <summary>
        /// Insert and modify both stamp the operator and the local server time. They ignore the
        /// operator name and the branch.
        /// </summary>
        protected override void BeforeInsert(t_vip_marketing_group_master entity, string operId, string operName, string branchNo, string branchName)
        {
            entity.modify_id = operId;
            entity.modify_date = DateTime.Now;
        }

        protected override void BeforeModify(t_vip_marketing_group_master entity, string operId, string operName, string branchNo, string branchName)
        {
            entity.modify_id = operId;
            entity.modify_date = DateTime.Now;
        }

        /// <summary>
        /// A false value makes the base listing sort in descending order.
        /// </summary>
        protected override bool IsAscOrderBy()
        {
            return false;
        }

        protected override Func<VipMarketingGroupItemsDTO, bool> IsNeedAddSearchInDic()
        {
            // Ordinal comparison keeps the range as a plain string range. Item numbers "0031"
            // through "0039" inclusive match, and "0040" or "031" do not, because the comparison
            // is on text, not numbers.
            return (x) => { return string.CompareOrdinal(x.item_no, "0031") >= 0 && string.CompareOrdinal(x.item_no, "0039") <= 0; };
        }

        protected override Func<VipLabelTDTO, string> AddSearchValueInDic()
        {
            // Produces "name[id]" with both parts trimmed, for example "Gold[T01]". A null
            // tag_text or tag_id throws.
            return x => string.Format("{0}[{1}]", x.tag_text.Trim(), x.tag_id.Trim());
        }

        protected override bool Post(Expression<Func<t_vip_marketing_group_master, bool>> e)
        {
            // Any non-null filter expression counts as posted. The expression itself is never
            // evaluated.
            return e != null;
        }

        /// <summary>
        /// Builds a new group header from the form. flow_id is left unset so it can be assigned on
        /// save. A missing dto or master gives null.
        /// </summary>
        public virtual t_vip_marketing_group_master CreateNewMaster(VipMarketingGroupDetailDTO dto, string operId, string branchNo)
        {
            if (dto == null || dto.master == null)
            {
                return null;
            }
            return new t_vip_marketing_group_master
            {
                group_name=dto.master.group_name,
                english_name=dto.master.english_name,
                group_type=dto.master.group_type,
                brief_desc=dto.master.brief_desc,
                modify_id=operId,
                modify_date=DateTime.Now
            };
        }

        /// <summary>
        /// Maps each filter row of the form to a detail record keyed by the master's flow_id. That
        /// means the master must already carry its id. A null details list or master throws. Only a
        /// null dto returns null.
        /// </summary>
        public virtual List<t_vip_marketing_group_detail> CreateNewDetails(VipMarketingGroupDetailDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            List<t_vip_marketing_group_detail> details = new List<t_vip_marketing_group_detail>();
            foreach (var item in dto.details)
            {
                var detail = new t_vip_marketing_group_detail();
                detail.group_no = dto.master.flow_id;
                detail.filter_no = item.item_no;
                detail.value_text_from = item.value_text_from;
                detail.value_text_to = item.value_text_to;
                detail.value_amt_from = item.value_amt_from;
                detail.value_amt_to = item.value_amt_to;
                detail.value_num_from = item.value_num_from;
                detail.value_num_to = item.value_num_to;
                detail.value_list = item.value_list;
                detail.type = item.type;
                details.Add(detail);
            }
            return details;
        }

        /// <summary>
        /// The update copy takes modify_date and modify_id from the form as they are, without
        /// restamping. English name is not copied.
        /// </summary>
        public virtual t_vip_marketing_group_master CreateUpdateMaster(VipMarketingGroupDetailDTO dto)
        {
            if (dto == null)
            {
                return null;
            }
            return new t_vip_marketing_group_master
            {
                flow_id=dto.master.flow_id,
                group_type=dto.master.group_type,
                group_name=dto.master.group_name,
                brief_desc = dto.master.brief_desc,
                modify_date = dto.master.modify_date,
                modify_id = dto.master.modify_id
            };
        }

        /// <summary>
        /// master must not be null, because its flow_id becomes the detail's group_no.
        /// </summary>
        public virtual t_vip_marketing_group_detail CreateDetails(VipMarketingGroupFiltersDTO detailDto, t_vip_marketing_group_master master)
        {
            if (detailDto == null)
            {
                return null;
            }
            var entity = new t_vip_marketing_group_detail
            {
                group_no=master.flow_id,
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
            return entity;
        }

        protected override Func<cwl<string, string>, string> GetBranchKeyValueStrFunc()
        {
            // The branch, card type, class and brand formatters all render "name[code]". Their
            // paired functions join two rendered items with ";", for example "Main[01];East[02]".
            return x => string.Format("{0}[{1}]", x.branch_name.Trim(), x.branch_no.Trim());
        }

        protected override Func<string, string, string> GetBranchKeyValueStrFunc2()
        {
            return (x, y) => string.Format("{0};{1}", x, y);
        }

        protected override Func<cwm<string, string>, string> GetCardTypeKeyValueStrFunc()
        {
            return x => string.Format("{0}[{1}]", x.item_name.Trim(), x.item_no.Trim());
        }

        protected override Func<string, string, string> GetCardTypeKeyValueStrFunc2()
        {
            return (x, y) => string.Format("{0};{1}", x, y);
        }

        protected override Func<cwn<string, string>, string> GetClsKeyValueStrFunc()
        {
            return x => string.Format("{0}[{1}]", x.item_clsname.Trim(), x.item_clsno.Trim());
        }

        protected override Func<string, string, string> GetClsKeyValueStrFunc2()
        {
            return (x, y) => string.Format("{0};{1}", x, y);
        }

        protected override Func<cwo<string, string>, string> GetBrandKeyValueStrFunc()
        {
            return x => string.Format("{0}[{1}]", x.item_brandname.Trim(), x.item_brand.Trim());
        }

        protected override Func<string, string, string> GetBrandKeyValueStrFunc2()
        {
            return (x, y) => string.Format("{0};{1}", x, y);
        }

        /// <summary>
        /// Returns an empty entity. The dto and operator are not applied here.
        /// </summary>
        protected override t_vip_marketing_group_master CreateEntity(VipMarketingGroupDetailDTO dto, string operId)
        {
            var entity = new t_vip_marketing_group_master();
            return entity;
        }

        /// <summary>
        /// Only the key is set. That is enough to identify the row for deletion.
        /// </summary>
        protected override t_vip_marketing_group_master CreateEntityForDelete(VipMarketingGroupDTO dto)
        {
            return new t_vip_marketing_group_master
            {
                flow_id=dto.flow_id
            };
        }
    }
}
