/*
 * Maintains VIP gift-bag definitions stored as t_vip_certbags_set rows through the base info
 * service's insert, modify and delete hooks. The constructor creates the settings, grant and
 * sheet-number services. On insert the operator and the current time are stamped onto the entity.
 * CreateEntity returns an empty entity, and the delete entity carries only certbags_id. Coupon
 * type selection is passed to the common service.
 */
using System;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class VipCertBagAppService : BaseInfoAppService<VipCertBagDTO, VipCertBagDetailDTO, t_vip_certbags_set>
    {
        private IOperGrantService _operGrant;
        public VipCertBagAppService()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
            _sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// 券种选择，与公用服务的券种查询相同
        /// </summary>
        public System.Collections.Generic.List<Common.CouponTypeDTO> QueryCouponTypes(string query, int? pageIndex, int? pageSize, out int total,
            string currentAreaNo, string loginBranchNo, bool isAreaLogin)
        {
            // A new CommonAppService is created for each call, and total is the value it sets.
            return new Common.CommonAppService().QueryCouponTypes(query, pageIndex, pageSize, out total, currentAreaNo, loginBranchNo, isAreaLogin);
        }
        protected override void BeforeInsert(t_vip_certbags_set entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeInsert(entity, operId, operName, branchNo, branchName);
            // Set after the base hook so the stored operator and time are always the inserting
            // caller and the server clock.
            entity.oper_id = operId;
            entity.oper_date = DateTime.Now;
        }

        protected override void BeforeModify(t_vip_certbags_set entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
        }
        protected override void DealReturnDTOAfterInsert(VipCertBagDetailDTO dto, t_vip_certbags_set entity, string operId, string operName, string branchNo, string branchName)
        {
            base.DealReturnDTOAfterInsert(dto, entity, operId, operName, branchNo, branchName);
        }
        public virtual t_vip_certbags_set CreateUpdateMaster(VipCertBagDetailDTO dto)
        {
            // A null DTO returns null instead of an entity.
            if (dto == null) return null;
            // oper_id and oper_date are copied from the DTO as given, unlike BeforeInsert, which
            // stamps them.
            var request = new t_vip_certbags_set
            {
                certbags_id = dto.certbags_id,
                certbags_name = dto.certbags_name,
                memo = dto.memo,
                status = dto.status,
                certbags_price = dto.certbags_price,
                oper_id = dto.oper_id,
                oper_date = dto.oper_date
            };
            return request;
        }

        protected override t_vip_certbags_set CreateEntity(VipCertBagDetailDTO dto, string operId)
        {
            // Returns a blank entity; no DTO fields are copied here.
            var setEntity = new t_vip_certbags_set();
            return setEntity;
        }
        protected override t_vip_certbags_set CreateEntityForDelete(VipCertBagDTO dto)
        {
            // Only the key certbags_id is filled in; every other column keeps its default.
            var setEntity = new t_vip_certbags_set
            {
                certbags_id = dto.certbags_id,
            };
                return setEntity;
        }
    }
}
