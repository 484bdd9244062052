/*
 * Adapts season codes to BaseInfoAppService and builds the season drop-down list. The insert and
 * modify hooks call the base class first and then stamp the row with the operator id and local
 * time. GetSeasonComboxList reads every season row from the repository and can put an 'all' entry
 * in front.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Common.Extensions;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// 季节应用服务类
    /// </summary>
    public partial class ClothSeasonAppService : BaseInfoAppService<ClothSeasonDTO, ClothSeasonDetailDTO, t_bd_season_code>
    {
        #region 成员变量和构造函数
        /// <summary>
        /// Both helper services are created with new in the constructor, once per service instance.
        /// </summary>
        private ISysSettingService _sysSetSrv = null;
        private IOperGrantService _operGrant = null;
        public ClothSeasonAppService()
        {
            this._sysSetSrv = new SysSettingService();
            this._operGrant = new OperGrantService();
        }
        #endregion

        #region implement methods

        protected override void BeforeInsert(t_bd_season_code entity, string operId, string operName, string branchNo, string branchName)
        {
            // The base hook runs first, so the operator stamp below is the value that gets saved.
            base.BeforeInsert(entity, operId, operName, branchNo, branchName);

            entity.oper_id = operId;
            entity.oper_date = DateTime.Now;
        }

        protected override void BeforeModify(t_bd_season_code entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
            entity.oper_date = DateTime.Now;
            entity.oper_id = operId;
        }

        public List<ComboxModel> GetSeasonComboxList(bool isNeedAll = true)
        {
            List<ComboxModel> lst = new List<ComboxModel>();
            if (isNeedAll)
            {
                // The 'all' entry uses the enum's numeric value as text for its id and the enum's
                // description for its name.
                string _id = ((int)EConstVal.QUAN_BU).ToString();
                string _name = EConstVal.QUAN_BU.GetDescription();
                
                lst.Add(new ComboxModel() { id = _id, name = _name });
            }

            // Select(a => a) returns every season row with no filter or order, so items appear in
            // whatever order the store returns them.
            var qry = this.Repository.t_bd_season_code.Select(a => a);
            // Count() and ToList() each send a query to the store. With no seasons the list holds
            // only the 'all' entry, or is empty when isNeedAll is false.
            if (qry != null && qry.Count() > 0)
            {
                List<t_bd_season_code> seaList = qry.ToList();
                seaList.ForEach(p => {
                    lst.Add(new ComboxModel() { id = p.season_id, name = p.season_name });
                });
            }
            return lst;
        }
        #endregion
    }
}
