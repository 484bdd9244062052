/*
 * Serves the audit setup screens by reading and writing audit project settings. It filters audit
 * project master rows into DTOs for the base data grid, and reads audit nodes and their assigned
 * operators by joining the detail and operator-list tables to the master and operator tables. Each
 * read builds a LINQ query against Repository and runs it with ToList or FirstOrDefault, so a
 * missing key gives an empty list or null. Writing a node's operators follows a fixed order: the
 * node's existing operator rows are deleted first, then new ones are added only when the node is
 * pointed.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Adm
{
    /// <summary>
    /// 审核基础设置
    /// </summary>
    public partial class AuditBaseSetAppService:BaseDataAppService<AuditBaseSetDTO, t_au_project_master>
    {

        /// <summary>
        /// Base class hook that turns the master table into the grid's DTO query; the query is
        /// returned unexecuted so the caller can still page or sort it.
        /// </summary>
        protected override IQueryable<AuditBaseSetDTO> CreateEntityDTO(IQueryable<t_au_project_master> entities, string query)
        {
            var iq = entities;
            // A null or empty search term returns every row; otherwise a row matches when the term
            // appears anywhere in its sheet_id or sheet_name, e.g. "PO" matches a row with
            // sheet_id "PO01".
            if (!string.IsNullOrEmpty(query))
                iq = iq.Where(e => e.sheet_id.Contains(query) || e.sheet_name.Contains(query));

            var lm = iq.Select(t => new AuditBaseSetDTO() { sheet_id=t.sheet_id, trans_type=t.trans_type, sheet_name=t.sheet_name, is_audited=t.is_audited, max_cnt=t.max_cnt, real_cnt=t.real_cnt, is_amt=t.is_amt, amt_type=t.amt_type, table_name=t.table_name});
            return lm;
        }

        /// <summary>
        /// Left empty, so saving a master row triggers no follow-up work.
        /// </summary>
        protected override void AfterModify(t_au_project_master entity, string operId, string operName, string branchNo, string branchName)
        {
        }

        /// <summary>
        /// 加载审核节点
        /// </summary>
        /// <param name="sheetId"></param>
        /// <returns></returns>
        public List<AuditNodeSetDTO> LoadAuditNodeData(string sheetId)
        {
            // Inner join, so a detail row whose sheet_id has no master row is dropped; sheet_name
            // comes from the master because the detail row carries only the id.
            var lm = from i in Repository.t_au_project_detail
                     join s in Repository.t_au_project_master on i.sheet_id equals s.sheet_id
                     where i.sheet_id == sheetId
                     select new {
                         Entity = i,
                         Entity2 = s
                     } into x
                     select new AuditNodeSetDTO() {
                         sheet_id=x.Entity.sheet_id,
                         sheet_name=x.Entity2.sheet_name,
                         au_id=x.Entity.au_id,
                         is_pointed=x.Entity.is_pointed,
                         memo=x.Entity.memo
                     };
            var list = lm.ToList();
            return list;
        }
        /// <summary>
        /// 按主键查询节点
        /// </summary>
        /// <param name="sheetId"></param>
        /// <param name="auId"></param>
        /// <returns></returns>
        public AuditNodeSetDTO QueryNodeEntity(string sheetId,int auId)
        {
            // A node is keyed by sheet_id plus au_id; the same inner join applies, and the result
            // is null when no row matches.
            var lm = from t in Repository.t_au_project_detail
                     join m in Repository.t_au_project_master on t.sheet_id equals m.sheet_id
                     where t.sheet_id == sheetId && t.au_id == auId
                     select new {
                         EntityDetail=t,
                         EntityMaster=m
                     } into x
                     select new AuditNodeSetDTO() {
                         sheet_id=x.EntityDetail.sheet_id,
                         sheet_name =x.EntityMaster.sheet_name,
                         au_id=x.EntityDetail.au_id,
                         is_pointed=x.EntityDetail.is_pointed,
                         memo=x.EntityDetail.memo
                     };
            return lm.FirstOrDefault();
        }

        public AuditOperSetDTO QueryOper(string sheetId,int auId,string operId)
        {
            // Because of the inner join to t_sys_operator, an assigned oper_id that has no
            // operator record returns null here, the same as an operator that is not assigned.
            var lm = from t in Repository.t_au_project_operlist
                     join o in Repository.t_sys_operator on t.oper_id equals o.oper_id
                     where t.sheet_id == sheetId && t.au_id == auId && t.oper_id==operId
                     select new {
                         Entity=t,
                         Entity2=o
                     } into x
                     select new AuditOperSetDTO() {
                         sheet_id=x.Entity.sheet_id,
                         au_id=x.Entity.au_id,
                         oper_id=x.Entity.oper_id,
                         oper_name=x.Entity2.oper_name,
                         check_amt=x.Entity.check_amt
                     };
            return lm.FirstOrDefault();
        }

        /// <summary>
        /// 加载审核操作员
        /// </summary>
        /// <param name="sheetId"></param>
        /// <param name="auId"></param>
        /// <returns></returns>
        public List<AuditOperSetDTO> LoadAuditOpers(string sheetId,int auId)
        {
            // check_amt is taken from the assignment row, so the same operator can carry a
            // different amount on each node.
            var lm = from t in Repository.t_au_project_operlist
                     join o in Repository.t_sys_operator on t.oper_id equals o.oper_id
                     where t.sheet_id == sheetId && t.au_id == auId
                     select new {
                         Entity = t,
                         Entity2 = o
                     } into x
                     select new AuditOperSetDTO() {
                         sheet_id=x.Entity.sheet_id,
                         au_id=x.Entity.au_id,
                         oper_id=x.Entity.oper_id,
                         oper_name=x.Entity2.oper_name,
                         check_amt=x.Entity.check_amt
                     };
            var list = lm.ToList();
            return list;
        }

        /// <summary>
        /// 查询有效操作员
        /// </summary>
        /// <returns></returns>
        public List<ValidAuditOperDTO> LoadValidOpers()
        {
            // Only operators whose status is not the disabled value and whose audit_flag is
            // exactly "1" are offered as audit candidates.
            var lm = from o in Repository.t_sys_operator
                     where o.oper_status!="停用" && o.audit_flag=="1"
                     select new ValidAuditOperDTO() { 
                         oper_id=o.oper_id,
                         oper_name=o.oper_name
                     };
            var list = lm.ToList();
            return list;
        }

        /// <summary>
        /// 从DTO创建审核节点实体
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private t_au_project_detail CreateAuditNodeEntity(AuditNodeSetDTO data)
        {
            // Copies only the key and node fields; sheet_name on the DTO is display data from the
            // master and has no column in the detail table.
            return new t_au_project_detail()
            {
                sheet_id=data.sheet_id,
                au_id=data.au_id,
                is_pointed=data.is_pointed,
                memo=data.memo
            };
        }

        /// <summary>
        /// 保存审核节点明细后清空审核点对应的操作员,然后再添加对应操作员
        /// </summary>
        /// <param name="entity"></param>
        private void AfterModifyAuditNode(t_au_project_detail entity, List<t_au_project_operlist> lstOperEntity, string operId, string operName, string branchNo, string branchName)
        {
            // ExecuteSqlCommand runs the delete at once as its own command, so it takes effect
            // before and apart from the later Repository.Save.
            var sql = @"DELETE FROM t_au_project_operlist WHERE sheet_id=@sheet_id AND au_id=@au_id";
            Repository.Database.ExecuteSqlCommand(sql,
                                                  new System.Data.SqlClient.SqlParameter("@sheet_id", entity.sheet_id),
                                                  new System.Data.SqlClient.SqlParameter("@au_id", entity.au_id));

            // A node with is_pointed "0" keeps no operator list, so returning right after the
            // delete leaves it with none and ignores lstOperEntity.
            if (entity.is_pointed == "0")
                return;

            // Any other is_pointed value, including null, adds the supplied operator rows and
            // saves them.
            Repository.Add(lstOperEntity);
            Repository.Save();
        }

        /// <summary>
        /// 根据参数sheet_id查找对应审核单据类型设置，若单据类型设置 is_audited 为 1 则返回 True
        /// </summary>
        /// <param name="sheet_id"></param>
        /// <returns></returns>
        public bool GetAuGrantBySheetId(string sheet_id)
        {
            bool auGrant = false;
            var data = Repository.t_au_project_master.Where(c => c.sheet_id == sheet_id);
            if (data != null && data.Count()>0)
            {
                // Only the first matching master row is checked; is_audited must be exactly "1",
                // so any other value, or no matching row, returns false.
                auGrant = data.FirstOrDefault().is_audited == "1" ? true : false;
            }
            
            return auGrant;
        }
    }
}
