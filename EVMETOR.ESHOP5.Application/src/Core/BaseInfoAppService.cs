using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 档案维护基类：列表 DTO（TEntityListDTO）用于表格，明细 DTO（TEntityDTO）用于编辑，TEntity 为表实体
    /// </summary>
    public class BaseInfoAppService<TEntityListDTO, TEntityDTO, TEntity> : BaseGridAppService
        where TEntityListDTO : BaseEntityDTO
        where TEntityDTO : BaseEntityDTO, new()
        where TEntity : BaseEntity
    {
        #region 子类提供

        /// <summary>明细 DTO 转为实体（默认按同名属性）</summary>
        protected virtual TEntity CreateEntity(TEntityDTO dto, string operId)
        {
            return MapTo<TEntity>(dto);
        }

        /// <summary>要删除的实体（默认按同名属性）</summary>
        protected virtual TEntity CreateEntityForDelete(TEntityListDTO dto)
        {
            return MapTo<TEntity>(dto);
        }

        /// <summary>实体查询转为列表 DTO 查询（默认按同名属性）</summary>
        protected virtual IQueryable<TEntityListDTO> CreateBaseEntityDTO(IQueryable<TEntity> entities)
        {
            return entities.ToList().Select(e => MapTo<TEntityListDTO>(e)).AsQueryable();
        }

        /// <summary>实体查询转为明细 DTO 查询（默认按同名属性）</summary>
        protected virtual IQueryable<TEntityDTO> CreateBaseDetailEntityDTO(IQueryable<TEntity> entities)
        {
            return entities.ToList().Select(e => MapTo<TEntityDTO>(e)).AsQueryable();
        }

        protected virtual Expression<Func<TEntityListDTO, object>> CreateDefaultOrderByExpression()
        {
            return null;
        }

        /// <summary>未指定排序方向时是否升序</summary>
        protected virtual bool IsAscOrderBy()
        {
            return true;
        }

        protected virtual void BeforeInsert(TEntity entity, string operId, string operName, string branchNo, string branchName)
        {
        }

        protected virtual bool ValidateBeforeInsert(TEntity entity, string operId, string operName, string branchNo, string branchName, ref string err)
        {
            return true;
        }

        protected virtual void AfterInsert(TEntity entity, string operId, string operName, string branchNo, string branchName)
        {
        }

        /// <summary>新增后回写 DTO（默认按同名属性）</summary>
        protected virtual void DealReturnDTOAfterInsert(TEntityDTO dto, TEntity entity, string operId, string operName, string branchNo, string branchName)
        {
            CopyProperties(entity, dto);
        }

        protected virtual void BeforeModify(TEntity entity, string operId, string operName, string branchNo, string branchName)
        {
        }

        protected virtual bool ValidateBeforeModify(TEntity entity, string operId, string operName, string branchNo, string branchName, ref string err)
        {
            return true;
        }

        protected virtual void AfterModify(TEntity entity, string operId, string operName, string branchNo, string branchName)
        {
        }

        /// <summary>修改后回写 DTO（默认按同名属性）</summary>
        protected virtual void DealReturnDTOAfterModify(TEntityDTO dto, TEntity entity, string operId, string operName, string branchNo, string branchName)
        {
            CopyProperties(entity, dto);
        }

        protected virtual bool ValidateBeforeDelete(TEntity entity, string operId, string operName, string branchNo, string branchName, ref string err)
        {
            return true;
        }

        #endregion

        /// <summary>
        /// 分页列表（page 从 1 起，为空时全部），count 为符合条件的总数
        /// </summary>
        public virtual List<TEntityListDTO> LoadData(List<Expression<Func<TEntityListDTO, bool>>> where, int? page, int? rows,
            Expression<Func<TEntityListDTO, object>> orderBy, bool? asc, out int count)
        {
            IQueryable<TEntityListDTO> dtos = CreateBaseEntityDTO(Repository.Set<TEntity>());
            foreach (var exp in where ?? new List<Expression<Func<TEntityListDTO, bool>>>())
            {
                dtos = dtos.Where(exp);
            }
            count = dtos.Count();
            dtos = OrderByExpression(dtos, orderBy ?? CreateDefaultOrderByExpression(), asc ?? IsAscOrderBy());
            return Page(dtos, page, rows).ToList();
        }

        public virtual TEntityDTO QueryEntity(List<Expression<Func<TEntity, bool>>> where)
        {
            IQueryable<TEntity> entities = Repository.Set<TEntity>();
            foreach (var exp in where ?? new List<Expression<Func<TEntity, bool>>>())
            {
                entities = entities.Where(exp);
            }
            return CreateBaseDetailEntityDTO(entities).FirstOrDefault();
        }

        /// <summary>
        /// 新增：校验不通过或出错时返回 null，err 为原因
        /// </summary>
        public virtual TEntityDTO Insert(TEntityDTO dto, string operId, string operName, string branchNo, string branchName, ref string err)
        {
            if (dto == null)
            {
                throw new ArgumentNullException("dto");
            }
            try
            {
                TEntity entity = CreateEntity(dto, operId);
                using (var trans = Repository.Database.BeginTransaction())
                {
                    BeforeInsert(entity, operId, operName, branchNo, branchName);
                    if (!ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref err))
                    {
                        trans.Rollback();
                        return null;
                    }
                    Repository.Add(entity);
                    Repository.Save();
                    AfterInsert(entity, operId, operName, branchNo, branchName);
                    trans.Commit();
                }
                DealReturnDTOAfterInsert(dto, entity, operId, operName, branchNo, branchName);
                return dto;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 修改：校验不通过或出错时返回 null，err 为原因
        /// </summary>
        public virtual TEntityDTO Modify(TEntityDTO dto, string operId, string operName, string branchNo, string branchName, ref string err)
        {
            if (dto == null)
            {
                throw new ArgumentNullException("dto");
            }
            try
            {
                TEntity entity = CreateEntity(dto, operId);
                using (var trans = Repository.Database.BeginTransaction())
                {
                    BeforeModify(entity, operId, operName, branchNo, branchName);
                    if (!ValidateBeforeModify(entity, operId, operName, branchNo, branchName, ref err))
                    {
                        trans.Rollback();
                        return null;
                    }
                    Repository.Update(entity);
                    Repository.Save();
                    AfterModify(entity, operId, operName, branchNo, branchName);
                    trans.Commit();
                }
                DealReturnDTOAfterModify(dto, entity, operId, operName, branchNo, branchName);
                return dto;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 删除：校验不通过或出错时返回 false，err 为原因
        /// </summary>
        public virtual bool Delete(TEntityListDTO dto, string operId, string operName, string branchNo, string branchName, ref string err)
        {
            if (dto == null)
            {
                throw new ArgumentNullException("dto");
            }
            try
            {
                TEntity entity = CreateEntityForDelete(dto);
                if (!ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref err))
                {
                    return false;
                }
                Repository.Remove(entity);
                Repository.Save();
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }
    }
}
