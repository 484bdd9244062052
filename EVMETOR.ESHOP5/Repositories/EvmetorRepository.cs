using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Infrastructure.Repositories
{
    /// <summary>
    /// ESHOP5 数据库仓储:EF6 DbContext,每张表一个 DbSet(属性名即表名)
    /// </summary>
    public partial class EvmetorRepository : DbContext, IEvmetorRepository
    {
        /// <summary>
        /// 连接串名称(Web.config connectionStrings,内容为 Base64 编码的 SQL Server 连接串)
        /// </summary>
        public const string ConnectionStringName = "issESHOP5";

        static EvmetorRepository()
        {
            // 数据库已存在,不建库、不迁移
            Database.SetInitializer<EvmetorRepository>(null);
        }

        public EvmetorRepository()
            : base(GetConnectionString())
        {
        }

        private static string GetConnectionString()
        {
            var setting = ConfigurationManager.ConnectionStrings[ConnectionStringName];
            if (setting == null)
                throw new ConfigurationErrorsException("connectionStrings/" + ConnectionStringName + " is missing");
            return Encoding.ASCII.GetString(Convert.FromBase64String(setting.ConnectionString));
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // 表名即类名
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            // 基类不是表:其属性归各派生实体所在的表
            modelBuilder.Ignore<BaseEntity>();
            modelBuilder.Ignore<BaseSheetMaster>();
            modelBuilder.Ignore<BaseSheetDetail>();
            modelBuilder.Ignore<BaseBusinessMaster>();
            modelBuilder.Ignore<BaseBusinessDetail>();
            // 金额、数量、单价列为 numeric(16,4):参数按 4 位小数传,不按默认的 (18,2) 截断
            modelBuilder.Conventions.Remove<DecimalPropertyConvention>();
            modelBuilder.Conventions.Add(new DecimalPropertyConvention(16, 4));
            base.OnModelCreating(modelBuilder);
        }

        #region 增删改

        public void Add<T>(T entity) where T : BaseEntity
        {
            Set<T>().Add(entity);
        }

        public void Add<T>(IEnumerable<T> entities) where T : BaseEntity
        {
            Set<T>().AddRange(entities);
        }

        /// <summary>
        /// 整行更新:实体(可来自其他上下文)标记为已修改
        /// </summary>
        public void Update<T>(T entity) where T : BaseEntity
        {
            var entry = Attach(entity);
            if (entry.State != EntityState.Added)
                entry.State = EntityState.Modified;
        }

        public void Update<T>(IEnumerable<T> entities) where T : BaseEntity
        {
            foreach (var entity in entities.ToList())
                Update(entity);
        }

        /// <summary>
        /// 只更新列出的属性(新增中的实体照常整行插入)
        /// </summary>
        public void UpdateProperties<T>(T entity, IEnumerable<Expression<Func<T, object>>> properties) where T : BaseEntity
        {
            var entry = Attach(entity);
            if (entry.State == EntityState.Added)
                return;
            entry.State = EntityState.Unchanged;
            foreach (var property in properties)
                entry.Property(MemberName(property)).IsModified = true;
        }

        public void UpdateProperties<T>(IEnumerable<T> entities, IEnumerable<Expression<Func<T, object>>> properties) where T : BaseEntity
        {
            var list = properties.ToList();
            foreach (var entity in entities.ToList())
                UpdateProperties(entity, list);
        }

        public void Remove<T>(T entity) where T : BaseEntity
        {
            var entry = Attach(entity);
            // 尚未保存的新增实体直接丢弃
            entry.State = entry.State == EntityState.Added ? EntityState.Detached : EntityState.Deleted;
        }

        public void Remove<T>(IEnumerable<T> entities) where T : BaseEntity
        {
            foreach (var entity in entities.ToList())
                Remove(entity);
        }

        /// <summary>
        /// 提交所有改动,返回受影响的行数
        /// </summary>
        public int Save()
        {
            return SaveChanges();
        }

        private DbEntityEntry<T> Attach<T>(T entity) where T : BaseEntity
        {
            var entry = Entry(entity);
            if (entry.State == EntityState.Detached)
            {
                // 同键的实体已被本上下文跟踪时,改动写到被跟踪的那一个上
                var tracked = FindTracked(entry);
                if (tracked != null)
                {
                    tracked.CurrentValues.SetValues(entity);
                    return tracked;
                }
                Set<T>().Attach(entity);
            }
            return entry;
        }

        private DbEntityEntry<T> FindTracked<T>(DbEntityEntry<T> entry) where T : BaseEntity
        {
            var keyNames = ((IObjectContextAdapter)this).ObjectContext.CreateObjectSet<T>().EntitySet.ElementType.KeyMembers.Select(k => k.Name).ToList();
            var keys = keyNames.Select(k => entry.Property(k).CurrentValue).ToList();
            return ChangeTracker.Entries<T>().FirstOrDefault(e => keyNames.Select(k => e.Property(k).CurrentValue).SequenceEqual(keys));
        }

        private static string MemberName(LambdaExpression property)
        {
            var body = property.Body;
            if (body is UnaryExpression) body = ((UnaryExpression)body).Operand;
            var member = body as MemberExpression;
            if (member == null)
                throw new ArgumentException("Not a property expression: " + property);
            return member.Member.Name;
        }

        #endregion

        #region 查询

        public T GetByKey<T>(params object[] keyValues) where T : BaseEntity
        {
            return Set<T>().Find(keyValues);
        }

        public bool Exists<T>(Expression<Func<T, bool>> where) where T : BaseEntity
        {
            return Set<T>().Any(where);
        }

        public IQueryable<T> Query<T, TKey>(Expression<Func<T, bool>> where, Expression<Func<T, TKey>> orderBy, bool isAsc = true) where T : BaseEntity
        {
            return Query(new[] { where }, orderBy, isAsc);
        }

        public IQueryable<T> Query<T>(Expression<Func<T, bool>> where, Expression<Func<T, object>> orderBy, bool isAsc = true) where T : BaseEntity
        {
            return Query<T, object>(where, orderBy, isAsc);
        }

        /// <summary>
        /// 按条件(全部成立)过滤,按 orderBy 排序(可为空)
        /// </summary>
        public IQueryable<T> Query<T, TKey>(IEnumerable<Expression<Func<T, bool>>> wheres, Expression<Func<T, TKey>> orderBy, bool isAsc = true) where T : BaseEntity
        {
            IQueryable<T> query = Set<T>();
            if (wheres != null)
            {
                foreach (var where in wheres)
                {
                    if (where != null)
                        query = query.Where(where);
                }
            }
            return orderBy == null ? query : OrderBy(query, orderBy, isAsc);
        }

        public IQueryable<T> Query<T, TKey>(Expression<Func<T, bool>> where, Expression<Func<T, TKey>> orderBy, bool isAsc, int? pageIndex, int? pageSize, out int total) where T : BaseEntity
        {
            return Query(new[] { where }, orderBy, isAsc, pageIndex, pageSize, out total);
        }

        /// <summary>
        /// 过滤、排序后分页:pageIndex 从 1 起,两者都给时才分页(未给排序时按主键排);total 为过滤后的总行数
        /// </summary>
        public IQueryable<T> Query<T, TKey>(IEnumerable<Expression<Func<T, bool>>> wheres, Expression<Func<T, TKey>> orderBy, bool asc, int? pageIndex, int? pageSize, out int total) where T : BaseEntity
        {
            var query = Query(wheres, orderBy, asc);
            total = query.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                if (orderBy == null)
                    query = OrderByKey(query);
                query = query.Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            return query;
        }

        /// <summary>
        /// 以 READ UNCOMMITTED 隔离级别执行 SQL,结果按列名映射到 T
        /// </summary>
        public List<T> QueryReadUncommitted<T>(string sql, params object[] parameters)
        {
            if (Database.CurrentTransaction != null)
                return Database.SqlQuery<T>(sql, parameters ?? new object[0]).ToList();
            using (var tran = Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                var list = Database.SqlQuery<T>(sql, parameters ?? new object[0]).ToList();
                tran.Commit();
                return list;
            }
        }

        /// <summary>
        /// 执行 SQL,结果集放进 DataSet(每个结果集一张表)
        /// </summary>
        public DataSet SqlQueryForDataTable(string sql, params object[] parameters)
        {
            return Database.SqlQueryForDataSet(sql, CommandType.Text, parameters);
        }

        private static IQueryable<T> OrderBy<T, TKey>(IQueryable<T> query, Expression<Func<T, TKey>> orderBy, bool isAsc)
        {
            // Func<T, object> 之类的装箱键 LINQ to Entities 不能排序:去掉转换,按属性的真实类型排
            LambdaExpression key = orderBy;
            var body = orderBy.Body;
            while (body.NodeType == ExpressionType.Convert || body.NodeType == ExpressionType.ConvertChecked)
                body = ((UnaryExpression)body).Operand;
            if (body != orderBy.Body)
                key = Expression.Lambda(body, orderBy.Parameters);
            var call = Expression.Call(typeof(Queryable), isAsc ? "OrderBy" : "OrderByDescending",
                new[] { typeof(T), key.ReturnType }, query.Expression, Expression.Quote(key));
            return query.Provider.CreateQuery<T>(call);
        }

        private IQueryable<T> OrderByKey<T>(IQueryable<T> query) where T : BaseEntity
        {
            // 分页要求有序:未给排序时按主键排
            var keyNames = ((IObjectContextAdapter)this).ObjectContext.CreateObjectSet<T>().EntitySet.ElementType.KeyMembers.Select(k => k.Name);
            var p = Expression.Parameter(typeof(T), "e");
            bool first = true;
            foreach (var name in keyNames)
            {
                var key = Expression.Lambda(Expression.Property(p, name), p);
                var call = Expression.Call(typeof(Queryable), first ? "OrderBy" : "ThenBy",
                    new[] { typeof(T), key.ReturnType }, query.Expression, Expression.Quote(key));
                query = query.Provider.CreateQuery<T>(call);
                first = false;
            }
            return query;
        }

        #endregion
    }
}
