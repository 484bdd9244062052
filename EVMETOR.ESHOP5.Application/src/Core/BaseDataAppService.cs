using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 单表资料维护基类：列表（按文本条件）、取一条、增、改、删，子类给出 DTO 与实体的转换
    /// </summary>
    public class BaseDataAppService<TEntityDTO, TEntity> : BaseGridAppService
        where TEntityDTO : BaseEntityDTO
        where TEntity : BaseEntity
    {
        #region 子类提供

        /// <summary>DTO 转为实体（默认按同名属性）</summary>
        protected virtual TEntity CreateEntity(TEntityDTO dto)
        {
            return MapTo<TEntity>(dto);
        }

        /// <summary>实体查询转为 DTO 查询，query 为前台的查询文本（默认按同名属性，不过滤）</summary>
        protected virtual IQueryable<TEntityDTO> CreateEntityDTO(IQueryable<TEntity> entities, string query)
        {
            return entities.ToList().Select(e => MapTo<TEntityDTO>(e)).AsQueryable();
        }

        protected virtual Expression<Func<TEntityDTO, object>> CreateDefaultOrderByExpression()
        {
            return null;
        }

        protected virtual bool ValidateBeforeInsert(TEntity entity, string operId, string operName, string branchNo, string branchName, ref string err)
        {
            return true;
        }

        protected virtual bool ValidateBeforeModify(TEntity entity, string operId, string operName, string branchNo, string branchName, ref string err)
        {
            return true;
        }

        protected virtual void BeforeInsert(TEntity entity, string operId, string operName, string branchNo, string branchName)
        {
        }

        protected virtual void AfterInsert(TEntity entity, string operId, string operName, string branchNo, string branchName)
        {
        }

        protected virtual void BeforeModify(TEntity entity, string operId, string operName, string branchNo, string branchName)
        {
        }

        protected virtual void AfterModify(TEntity entity, string operId, string operName, string branchNo, string branchName)
        {
        }

        #endregion

        /// <summary>
        /// 分页列表（page 从 1 起，为空时全部），total 为符合条件的总数
        /// </summary>
        public virtual List<TEntityDTO> LoadData(string query, int? page, int? rows, Expression<Func<TEntityDTO, object>> orderBy, bool? asc, out int total)
        {
            IQueryable<TEntityDTO> dtos = CreateEntityDTO(Repository.Set<TEntity>(), query);
            total = dtos.Count();
            dtos = OrderByExpression(dtos, orderBy ?? CreateDefaultOrderByExpression(), asc ?? true);
            return Page(dtos, page, rows).ToList();
        }

        public virtual TEntityDTO QueryEntity(List<Expression<Func<TEntity, bool>>> where)
        {
            IQueryable<TEntity> entities = Repository.Set<TEntity>();
            foreach (var exp in where ?? new List<Expression<Func<TEntity, bool>>>())
            {
                entities = entities.Where(exp);
            }
            return CreateEntityDTO(entities, null).FirstOrDefault();
        }

        /// <summary>
        /// 新增：校验不通过时返回 null，err 为原因
        /// </summary>
        public virtual TEntityDTO Insert(TEntityDTO dto, string operId, string operName, string branchNo, string branchName, ref string err)
        {
            if (dto == null)
            {
                err = string.Format(Message.ArgNull, "entity");
                return null;
            }
            TEntity entity = CreateEntity(dto);
            BeforeInsert(entity, operId, operName, branchNo, branchName);
            if (!ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref err))
            {
                return null;
            }
            using (var trans = Repository.Database.BeginTransaction())
            {
                Repository.Add(entity);
                Repository.Save();
                AfterInsert(entity, operId, operName, branchNo, branchName);
                trans.Commit();
            }
            CopyProperties(entity, dto);
            return dto;
        }

        /// <summary>
        /// 修改：校验不通过时返回 null，err 为原因
        /// </summary>
        public virtual TEntityDTO Modify(TEntityDTO dto, string operId, string operName, string branchNo, string branchName, ref string err)
        {
            if (dto == null)
            {
                err = string.Format(Message.ArgNull, "entity");
                return null;
            }
            TEntity entity = CreateEntity(dto);
            BeforeModify(entity, operId, operName, branchNo, branchName);
            if (!ValidateBeforeModify(entity, operId, operName, branchNo, branchName, ref err))
            {
                return null;
            }
            using (var trans = Repository.Database.BeginTransaction())
            {
                Repository.Update(entity);
                Repository.Save();
                AfterModify(entity, operId, operName, branchNo, branchName);
                trans.Commit();
            }
            CopyProperties(entity, dto);
            return dto;
        }

        /// <summary>删除一条</summary>
        public virtual bool Delete(TEntityDTO dto)
        {
            Repository.Remove(CreateEntity(dto));
            return Repository.Save() > 0;
        }

        public virtual bool Delete(TEntityDTO dto, string operId, string operName, string branchNo, string branchName, ref string err)
        {
            if (dto == null)
            {
                err = string.Format(Message.ArgNull, "entity");
                return false;
            }
            try
            {
                if (!Delete(dto))
                {
                    err = "数据不存在或已被删除";
                    return false;
                }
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
