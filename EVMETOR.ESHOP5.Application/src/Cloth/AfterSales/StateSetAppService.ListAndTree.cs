/*
 * Serves status codes kept in t_bd_base_code under type "ZT" by overriding hooks of the generic
 * base service. The two projections shape query rows for the list and detail views. The validate
 * overrides return false and set the ref message to refuse an operation. Insert is refused when
 * the type and code key already exists, and delete is refused while any after-sales flow row uses
 * the code. It also builds a one-level selection tree of these codes and lists an item's barcodes.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Cloth.AfterSales
{
    /// <summary>
    /// 描述：状态设置 应用服务
    /// 表名：t_bd_base_code
    /// 创建时间：2019-09-25 10:24:00
    /// </summary>
    public partial class StateSetAppService : BaseInfoAppService<StateSetListDTO, StateSetDetailDTO, t_bd_base_code>
    {

        /// <summary>
        /// ToUpper makes the type filter case-insensitive, so rows stored as "zt" or "Zt" are
        /// listed too.
        /// </summary>
        protected override IQueryable<StateSetListDTO> CreateBaseEntityDTO(IQueryable<t_bd_base_code> entities)
        {
            return from entity in entities
                   where entity.type_no.ToUpper() == "ZT"
                   select new StateSetListDTO
                   {
                       code_id = entity.code_id,
                       code_name = entity.code_name,
                       code_type = entity.code_type,
                       memo = entity.memo
                   };
        }

        protected override IQueryable<StateSetDetailDTO> CreateBaseDetailEntityDTO(IQueryable<t_bd_base_code> entities)
        {
            // The left join with DefaultIfEmpty keeps codes that have no operator whose oper_id
            // equals their code_id; nothing from the joined row is projected.
            return from entity in entities
                   join opernameFrom in Repository.t_sys_operator on entity.code_id equals opernameFrom.oper_id into opernameInto
                   from opernameFrom in opernameInto.DefaultIfEmpty()
                   where entity.type_no.ToUpper() == "ZT"
                   select new StateSetDetailDTO
                   {
                       code_id=entity.code_id,
                       code_name=entity.code_name,
                       english_name=entity.english_name,
                       code_type=entity.code_type,
                       memo=entity.memo
                   };
        }

        protected override bool ValidateBeforeInsert(t_bd_base_code entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Find takes key values in the entity's key order, here type_no then code_id, and can
            // return an entity already tracked by the context without a database query.
            var entitys = Repository.t_bd_base_code.Find(entity.type_no, entity.code_id);
            // A duplicate key stops here, so the base validation is skipped.
            if (entitys != null)
            {
                message = string.Format("已存在编号[{0}]！", entity.code_id);
                return false;
            }
            return base.ValidateBeforeInsert(entity, operId,operName, branchNo, branchName, ref message);
        }
        protected override bool ValidateBeforeModify(t_bd_base_code entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            return base.ValidateBeforeModify(entity, operId,operName, branchNo, branchName, ref message);
        }

        protected override bool ValidateBeforeDelete(t_bd_base_code entity, string operId,string operName, string branchNo, string branchName, ref string message)
        {
            // Flow rows are matched on code_id alone, so one flow row using the code blocks the
            // delete.
            var sum =( from e in Repository.t_rm_as_flow where e.code_id == entity.code_id select e.flow_no).Count();
            if(sum>0)
            {
                message = string.Format("已使用的编号[{0}]不能删除！", entity.code_id);
                return false;
            }
            return base.ValidateBeforeDelete(entity, operId, operName , branchNo, branchName, ref message);
        }
        /// <summary>
        /// Returns a single root with id "-1" and one child per code, ordered by code_type; with no
        /// codes, the root keeps an empty children list.
        /// </summary>
        public List<StateSetTree> GetStateSetTree()
        {
            var mTreeList = new List<StateSetTree>();
            #region 树形结构
            // Unlike the projections, this compares type_no exactly, so codes stored as "zt" are
            // left out of the tree.
            var mList = Repository.t_bd_base_code.Where(e => e.type_no == "ZT").OrderBy(x => x.code_type).ToList();
            var mTree = new StateSetTree() { id = "-1", text = "全部" };
            mTreeList.Add(mTree);
            mTree.children = new List<StateSetTree>();
            if (mList != null && mList.Count() > 0)
            {
                mList.ForEach(p =>
                {
                    mTree.children.Add(new StateSetTree() { id = p.code_id, text = p.code_name });
                });
            }
            #endregion
            return mTreeList;
        }

        /// <summary>
        /// 商品的全部条码(子码)，按条码排序
        /// </summary>
        public List<string> GetItembarcodeByItemNo(string itemNo)
        {
            // Sorting is applied after the projection, so the barcode strings come back in
            // ascending order; an item with no barcodes yields an empty list.
            return Repository.t_bd_item_barcode.Where(e => e.item_no == itemNo).Select(e => e.item_barcode).OrderBy(e => e).ToList();
        }
    }
    public partial class StateSetListDTO : BaseEntityDTO
    {
        public string type_no { get; set; }
    }
}
