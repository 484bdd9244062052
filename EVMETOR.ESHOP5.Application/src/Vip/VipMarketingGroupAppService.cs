/*
 * Supports VIP marketing groups, which are filters that select member cards. It copies a send
 * request and the fetched members into an SMSInfo and hands it to an ISMS sender. It maps a
 * group's filter rows into detail entities linked to the master's flow_id. It exposes overridable
 * lambdas that format lookup rows as "name[code]" and join two strings with ";". It also overrides
 * base-class hooks that stamp the modifier on insert, turn off ascending order and build a blank
 * master entity.
 */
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
    public partial class VipMarketingGroupAppService : BaseInfoAppService<VipMarketingGroupDTO, VipMarketingGroupDetailDTO, t_vip_marketing_group_master>
    {

        /// <summary>
        /// Each service instance creates its own concrete service objects here instead of receiving
        /// them from outside.
        /// </summary>
        protected ISysSettingService _sysSetSrv = new SysSettingService();

        private IOperGrantService _operGrant = new OperGrantService();

        protected EVMETOR.ESHOP5.Domain.Common.Contract.ISheetNoService _sheetNoSrv = new EVMETOR.ESHOP5.Domain.Common.Implement.SheetNoService();

        /// <summary>
        /// 对会员进行短信发送
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private string SendMessageForVips(VipMarketingGroupSendSMSRequest request,List<VipMarketingGroupVipsFetchResponse> response)
        {
            // An empty or null member list returns null without creating a sender, so callers must
            // expect both null and the sender's message.
            if (response == null || response.Count == 0)
            {
                return null;
            }
            string msg = string.Empty;
            ISMS sms = new SMSAppService();
            SMSInfo smsinfo = new SMSInfo();
            smsinfo.Title = request.title;
            smsinfo.Content = request.content;
            smsinfo.Loan = request.loan;
            smsinfo.OperId = request.oper_id;
            smsinfo.Vips = new List<SMSVipInfo>();
            // Each fetched member becomes one recipient in the same order, carrying only mobile,
            // card_id and vip_name.
            response.ForEach(x => { smsinfo.Vips.Add(new SMSVipInfo
            {
                Mobile = x.mobile,CardId=x.card_id,VipName=x.vip_name
            }); });
            // Send reports its result through msg, and that text is what this method returns.
            sms.Send(smsinfo, out msg);
            return msg;

        }

        protected override void BeforeInsert(t_vip_marketing_group_master entity, string operId, string operName, string branchNo, string branchName)
        {
            // Insert records the operator and the server's local time as the last modifier, while
            // operName and the branch arguments are ignored.
            entity.modify_id = operId;
            entity.modify_date = DateTime.Now;
        }

        protected override bool IsAscOrderBy()
        {
            return false;
        }

        protected virtual Func<VipMarketingGroupItemsDTO, bool> IsNeedAddSearchInDic()
        {
            // Ordinal comparison includes codes "0031" through "0039" inclusive. "0035" and
            // "0031A" pass, but "004" fails because '4' sorts after '3'.
            return (x) => { return string.CompareOrdinal(x.item_no, "0031") >= 0 && string.CompareOrdinal(x.item_no, "0039") <= 0; };
        }

        protected virtual Func<VipLabelTDTO, string> AddSearchValueInDic()
        {
            // Both tag fields are trimmed, so neither may be null. For example, " Gold " and "T1"
            // produce "Gold[T1]".
            return x => string.Format("{0}[{1}]", x.tag_text.Trim(), x.tag_id.Trim());
        }

        protected virtual bool Post(Expression<Func<t_vip_marketing_group_master, bool>> e)
        {
            // Only the predicate's presence is checked. It is never compiled or evaluated.
            return e != null;
        }

        public virtual List<t_vip_marketing_group_detail> CreateNewDetails(VipMarketingGroupDetailDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                // A null dto yields null rather than an empty list. A non-null dto requires both
                // details and master to be set.
                return null;
            }
            List<t_vip_marketing_group_detail> details = new List<t_vip_marketing_group_detail>();
            foreach (var item in dto.details)
            {
                var detail = new t_vip_marketing_group_detail();
                // Every detail row points to the master's flow_id, so the master's flow_id must be
                // assigned before this is called.
                detail.group_no = dto.master.flow_id;
                detail.filter_no = item.item_no;
                detail.value_text_from = item.value_text_from;
                detail.value_text_to = item.value_text_to;
                detail.value_amt_from = item.value_amt_from;
                detail.value_amt_to = item.value_amt_to;
                detail.value_num_from = item.value_num_from;
                detail.value_num_to = item.value_num_to;
                detail.value_list = item.value_list;
                // All range bounds, value_list and type are copied unchanged. No check is made
                // that from is not greater than to.
                detail.type = item.type;
                details.Add(detail);
            }
            return details;
        }

        protected virtual Func<t_bd_branch_info, string> GetBranchKeyValueStrFunc()
        {
            return x => string.Format("{0}[{1}]", x.branch_name.Trim(), x.branch_no.Trim());
        }

        protected virtual Func<string, string, string> GetBranchKeyValueStrFunc2()
        {
            // Folding "A[1]", "B[2]", "C[3]" pairwise with this gives "A[1];B[2];C[3]". The same
            // separator is used by the card-type, class and brand variants.
            return (x, y) => string.Format("{0};{1}", x, y);
        }

        protected virtual Func<t_bd_item_info, string> GetCardTypeKeyValueStrFunc()
        {
            return x => string.Format("{0}[{1}]", x.item_name.Trim(), x.item_no.Trim());
        }

        protected virtual Func<string, string, string> GetCardTypeKeyValueStrFunc2()
        {
            return (x, y) => string.Format("{0};{1}", x, y);
        }

        protected virtual Func<t_bd_item_cls, string> GetClsKeyValueStrFunc()
        {
            return x => string.Format("{0}[{1}]", x.item_clsname.Trim(), x.item_clsno.Trim());
        }

        protected virtual Func<string, string, string> GetClsKeyValueStrFunc2()
        {
            return (x, y) => string.Format("{0};{1}", x, y);
        }

        protected virtual Func<t_bd_item_brand, string> GetBrandKeyValueStrFunc()
        {
            return x => string.Format("{0}[{1}]", x.item_brandname.Trim(), x.item_brand.Trim());
        }

        protected virtual Func<string, string, string> GetBrandKeyValueStrFunc2()
        {
            return (x, y) => string.Format("{0};{1}", x, y);
        }

        protected override t_vip_marketing_group_master CreateEntity(VipMarketingGroupDetailDTO dto, string operId)
        {
            // The dto and operId are not used, so every field of the returned master keeps its
            // default value.
            var entity = new t_vip_marketing_group_master();
            return entity;
        }

    }
}
