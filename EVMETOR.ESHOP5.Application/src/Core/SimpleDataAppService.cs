using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 简单单表维护：DTO 与实体按同名属性互转；删除由子类给出 SQL，修改只写 GetMasterUpdateProperties 列出的列
    /// </summary>
    public class SimpleDataAppService<TEntityDTO, TEntity> : BaseAppService
        where TEntityDTO : class
        where TEntity : BaseEntity
    {
        #region 子类提供

        protected virtual bool ValidateBeforeInsert(TEntityDTO dto, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            return true;
        }

        protected virtual bool ValidateBeforeModify(TEntityDTO dto, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            return true;
        }

        protected virtual void BeforeInsert(TEntityDTO dto, string operId, string operName, string branchNo, string branchName)
        {
        }

        protected virtual void AfterInsert(TEntityDTO dto, string operId, string operName, string branchNo, string branchName)
        {
        }

        protected virtual void BeforeModify(TEntityDTO dto, string operId, string operName, string branchNo, string branchName)
        {
        }

        protected virtual void AfterModify(TEntityDTO dto, string operId, string operName, string branchNo, string branchName)
        {
        }

        /// <summary>删除的 SQL</summary>
        protected virtual string GetDeleteSql(TEntityDTO dto)
        {
            return null;
        }

        /// <summary>修改时写入的列（为空时整行更新）</summary>
        protected virtual List<Expression<Func<TEntity, object>>> GetMasterUpdateProperties()
        {
            return new List<Expression<Func<TEntity, object>>>();
        }

        #endregion

        /// <summary>
        /// 分页列表（pageIndex 从 1 起），total 为符合条件的总数
        /// </summary>
        public virtual List<TEntityDTO> LoadData(Expression<Func<TEntity, bool>> query, int pageIndex, int pageSize,
            Expression<Func<TEntity, decimal>> orderBy, bool? asc, out int total)
        {
            IQueryable<TEntity> entities = Repository.Set<TEntity>();
            if (query != null)
            {
                entities = entities.Where(query);
            }
            total = entities.Count();
            if (orderBy != null)
            {
                entities = asc == false ? entities.OrderByDescending(orderBy) : entities.OrderBy(orderBy);
            }
            return entities.Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList().Select(e => MapTo<TEntityDTO>(e)).ToList();
        }

        public virtual TEntityDTO QueryEntity(Expression<Func<TEntity, bool>> query)
        {
            return MapTo<TEntityDTO>(Repository.Set<TEntity>().Where(query).FirstOrDefault());
        }

        /// <summary>以当前登录的操作员、门店新增</summary>
        public TEntityDTO Insert(TEntityDTO dto, ref string message)
        {
            GlobalVar g = GlobalContext.Gvar ?? new GlobalVar();
            return Insert(dto, g.OperId, g.OperName, g.LoginBranchNo, g.LoginBranchName, ref message);
        }

        /// <summary>新增，校验不通过返回 null</summary>
        public virtual TEntityDTO Insert(TEntityDTO dto, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            BeforeInsert(dto, operId, operName, branchNo, branchName);
            if (!ValidateBeforeInsert(dto, operId, operName, branchNo, branchName, ref message))
            {
                return null;
            }
            TEntity entity = MapTo<TEntity>(dto);
            using (var trans = Repository.Database.BeginTransaction())
            {
                Repository.Add(entity);
                Repository.Save();
                CopyProperties(entity, dto);
                AfterInsert(dto, operId, operName, branchNo, branchName);
                trans.Commit();
            }
            return dto;
        }

        /// <summary>以当前登录的操作员、门店修改</summary>
        public TEntityDTO Modify(TEntityDTO dto, ref string message)
        {
            GlobalVar g = GlobalContext.Gvar ?? new GlobalVar();
            return Modify(dto, g.OperId, g.OperName, g.LoginBranchNo, g.LoginBranchName, ref message);
        }

        /// <summary>修改，校验不通过返回 null</summary>
        public virtual TEntityDTO Modify(TEntityDTO dto, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            BeforeModify(dto, operId, operName, branchNo, branchName);
            if (!ValidateBeforeModify(dto, operId, operName, branchNo, branchName, ref message))
            {
                return null;
            }
            TEntity entity = MapTo<TEntity>(dto);
            List<Expression<Func<TEntity, object>>> properties = GetMasterUpdateProperties();
            using (var trans = Repository.Database.BeginTransaction())
            {
                if (properties != null && properties.Count > 0)
                {
                    Repository.UpdateProperties(entity, properties);
                }
                else
                {
                    Repository.Update(entity);
                }
                Repository.Save();
                AfterModify(dto, operId, operName, branchNo, branchName);
                trans.Commit();
            }
            return dto;
        }

        /// <summary>按 GetDeleteSql 删除</summary>
        public virtual bool Delete(TEntityDTO dto, ref string message)
        {
            string sql = dto == null ? null : GetDeleteSql(dto);
            if (string.IsNullOrEmpty(sql))
            {
                message = "无效参数";
                return false;
            }
            try
            {
                return Repository.Database.ExecuteSqlCommand(sql) > 0;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
        }
    }
}
