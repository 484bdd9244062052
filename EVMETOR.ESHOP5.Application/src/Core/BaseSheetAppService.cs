using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 单据应用服务基类：主表与明细在一个事务中保存、审核、删除，查询单据、明细、合计与单据列表。
    /// 子类给出 DTO 与实体的转换（Create*Master、CreateDetail、Get*DTO）及各步骤前后的处理。
    /// </summary>
    public partial class BaseSheetAppService<TMasterDTO, TDetailDTO, TOrderDTO, TMaster, TDetail> : BaseGridAppService
        where TMasterDTO : BaseSheetMasterDTO
        where TDetailDTO : BaseSheetDetailDTO
        where TMaster : BaseSheetMaster, new()
        where TDetail : BaseSheetDetail
    {
        public BaseSheetAppService()
            : this(new BaseSheetValidator<TMaster, TDetail>())
        {
        }

        public BaseSheetAppService(BaseSheetValidator<TMaster, TDetail> validator)
        {
            SheetValidator = validator ?? new BaseSheetValidator<TMaster, TDetail>();
        }

        /// <summary>单据校验</summary>
        protected BaseSheetValidator<TMaster, TDetail> SheetValidator { get; private set; }

        public ISysSettingService sysSetSrv { get { return _sysSetSrv; } }

        /// <summary>明细查询的特殊方式（如 "ss"），由控制器在查询前设置</summary>
        public string GetDetailIsSpecail { get; set; }

        public virtual int QueryDayRange { get { return SysSettingSrv.SheetQueryDayRange(); } }

        public int PrintDetailFontSize { get { return SysSettingSrv.PrintDetailFontSize(); } }

        public bool ItemBatch { get { return SysSettingSrv.ItemBatch(); } }

        #region 单据参数

        public bool PrintAfterApprove { get { return SysSettingSrv.ShowSysVarId("print_after_approve"); } }

        public bool PromptApproveAfterSave { get { return SysSettingSrv.ShowSysVarId("prompt_approve_after_save"); } }

        public bool InvalidSaveWhenLargeNum { get { return SysSettingSrv.ShowSysVarId("invalid_save_when_large_num"); } }

        public bool PrintBranch { get { return SysSettingSrv.ShowSysVarId("print_branch"); } }

        public bool AutoSave { get { return SysSettingSrv.ShowSysVarId("auto_save"); } }

        /// <summary>单据可上传附件（图片）</summary>
        public bool UploadFile { get { return SysSettingSrv.ShowSysVarId("upload_file"); } }

        /// <summary>付款单保存后生成核销单</summary>
        public bool CPAfterDP { get { return SysSettingSrv.ShowSysVarId("cp_after_dp"); } }

        #endregion

        #region 子类提供：转换

        protected virtual TMasterDTO GetMasterDTO(TMaster master)
        {
            return MapTo<TMasterDTO>(master);
        }

        protected virtual List<TDetailDTO> GetDetailDTO(IQueryable<TDetail> details)
        {
            return details.ToList().Select(d => MapTo<TDetailDTO>(d)).ToList();
        }

        /// <summary>门店 branchNo 查看的明细 DTO（默认同 GetDetailDTO）</summary>
        protected virtual List<TDetailDTO> GetDetailDTO(IQueryable<TDetail> details, string branchNo)
        {
            return GetDetailDTO(details);
        }

        /// <summary>明细分组（如按门店加小计行），默认不变</summary>
        protected virtual List<TDetailDTO> GroupByList(List<TDetailDTO> details)
        {
            return details;
        }

        protected virtual IQueryable<TOrderDTO> GetOrderDTO(IQueryable<TMaster> masters)
        {
            return masters.ToList().Select(m => MapTo<TOrderDTO>(m)).AsQueryable();
        }

        protected virtual TMaster CreateNewMaster(TMasterDTO dto, string operId, string branchNo)
        {
            return MapTo<TMaster>(dto);
        }

        protected virtual TMaster CreateUpdateMaster(TMasterDTO dto, string operId, string branchNo)
        {
            return MapTo<TMaster>(dto);
        }

        protected virtual TMaster CreateApproveMaster(TMasterDTO dto, string operId, string branchNo)
        {
            return MapTo<TMaster>(dto);
        }

        protected virtual TDetail CreateDetail(string sheetNo, TDetailDTO dto)
        {
            TDetail detail = MapTo<TDetail>(dto);
            SetValue(detail, "sheet_no", sheetNo);
            return detail;
        }

        protected virtual void DealNewReturnMasterDTO(TMasterDTO mstDTO, TMaster master, string operId, string operName, string branchNo, string branchName)
        {
            CopyProperties(master, mstDTO);
        }

        protected virtual void DealUpdateReturnMasterDTO(TMasterDTO mstDTO, TMaster master, string operId, string operName, string branchNo, string branchName)
        {
            CopyProperties(master, mstDTO);
        }

        protected virtual void DealApproveReturnMasterDTO(TMasterDTO mstDTO, TMaster master, string operId, string operName, string branchNo, string branchName)
        {
            CopyProperties(master, mstDTO);
        }

        /// <summary>修改时写入的主表列（为空时整行）</summary>
        protected virtual List<Expression<Func<TMaster, object>>> GetMasterUpdateProperties()
        {
            return new List<Expression<Func<TMaster, object>>>();
        }

        /// <summary>审核时写入的主表列（为空时整行）</summary>
        protected virtual List<Expression<Func<TMaster, object>>> GetMasterApproveProperties()
        {
            return new List<Expression<Func<TMaster, object>>>();
        }

        /// <summary>修改的明细写入的列（为空时整行）</summary>
        protected virtual List<Expression<Func<TDetail, object>>> GetDetailUpdateProperties()
        {
            return new List<Expression<Func<TDetail, object>>>();
        }

        /// <summary>明细 DTO 的排序</summary>
        protected virtual Func<TDetailDTO, object> CreateDetailDTOOrderBy(string sort)
        {
            return null;
        }

        /// <summary>明细实体的排序（默认按 flow_id）</summary>
        protected virtual Expression<Func<TDetail, object>> CreateDetailOrderByExpression(string sort)
        {
            return PropertyExpression<TDetail>(typeof(TDetail).GetProperty("flow_id") != null ? "flow_id" : "sheet_no");
        }

        /// <summary>删除明细的 SQL（为空时按实体删除）</summary>
        protected virtual string GetDeleteDetailSql(string sheetNo)
        {
            return null;
        }

        /// <summary>删除主表的 SQL（为空时按实体删除）</summary>
        protected virtual string GetDeleteMasterSql(string sheetNo)
        {
            return null;
        }

        #endregion

        #region 子类提供：各步骤前后

        protected virtual void BeforeNewSave(TMaster master, List<TDetail> details, string operId, string branchNo)
        {
        }

        protected virtual bool AfterNewSave(TMaster master, List<TDetail> details, string operId, string branchNo, ref string err)
        {
            return true;
        }

        protected virtual void BeforeUpdateSave(TMaster master, List<TDetail> details, List<TDetail> addedDetails, List<TDetail> deletedDetails,
            List<TDetail> updatedDetails, string operId, string branchNo)
        {
        }

        protected virtual bool AfterUpdateSave(TMaster master, List<TDetail> details, List<TDetail> addedDetails, List<TDetail> deletedDetails,
            List<TDetail> updatedDetails, string operId, string branchNo, ref string err)
        {
            return true;
        }

        protected virtual bool BeforeApprove(TMaster master, List<TDetail> details, string operId, string branchNo, ref string err)
        {
            return true;
        }

        protected virtual bool AfterApprove(TMaster master, List<TDetail> details, string operId, string branchNo, ref string err)
        {
            return true;
        }

        /// <summary>写入新单据（主表与全部明细）</summary>
        protected virtual bool SaveNew(TMaster master, List<TDetail> details, string operId, string branchNo, ref string err)
        {
            Repository.Add(master);
            if (details != null && details.Count > 0)
            {
                Repository.Add(details);
            }
            Repository.Save();
            return true;
        }

        /// <summary>写入修改：主表，删除、新增、修改的明细</summary>
        protected virtual bool SaveUpdate(TMaster master, List<TDetail> details, List<TDetail> addedDetails, List<TDetail> deletedDetails,
            List<TDetail> updatedDetails, string operId, string branchNo, ref string err)
        {
            UpdateEntity(master, GetMasterUpdateProperties());
            if (deletedDetails != null && deletedDetails.Count > 0)
            {
                Repository.Remove(deletedDetails);
            }
            if (addedDetails != null && addedDetails.Count > 0)
            {
                Repository.Add(addedDetails);
            }
            foreach (TDetail detail in updatedDetails ?? new List<TDetail>())
            {
                UpdateEntity(detail, GetDetailUpdateProperties());
            }
            Repository.Save();
            return true;
        }

        #endregion

        #region 保存、审核、删除

        /// <summary>
        /// 保存单据：单号为空时新增，否则修改（insertedDetails/deletedDetails/updatedDetails 为修改的明细）。
        /// 失败返回 null，err 为原因，focus 指出出错的单元格。
        /// </summary>
        public virtual TMasterDTO SaveSheet(TMasterDTO masterDTO, List<TDetailDTO> detailDTOs, List<TDetailDTO> insertedDetails,
            List<TDetailDTO> deletedDetails, List<TDetailDTO> updatedDetails, string operId, string operName, string branchNo,
            string branchName, ref string err, FocusHelper focus = null)
        {
            if (masterDTO == null)
            {
                throw new ArgumentNullException("masterDTO");
            }
            detailDTOs = detailDTOs ?? new List<TDetailDTO>();
            if (string.IsNullOrEmpty(masterDTO.sheet_no))
            {
                TMaster master = CreateNewMaster(masterDTO, operId, branchNo);
                string sheetNo = GetString(master, "sheet_no");
                List<TDetail> details = detailDTOs.Select(d => CreateDetail(sheetNo, d)).ToList();
                BeforeNewSave(master, details, operId, branchNo);
                if (!SheetValidator.ValidateBeforeNewSave(master, details, ref err, focus))
                {
                    return null;
                }
                if (!InTransaction(ref err, (ref string e) => SaveNew(master, details, operId, branchNo, ref e)
                    && AfterNewSave(master, details, operId, branchNo, ref e)))
                {
                    return null;
                }
                DealNewReturnMasterDTO(masterDTO, master, operId, operName, branchNo, branchName);
                return masterDTO;
            }
            else
            {
                if (!CheckEditable(masterDTO.sheet_no, ref err))
                {
                    return null;
                }
                TMaster master = CreateUpdateMaster(masterDTO, operId, branchNo);
                string sheetNo = masterDTO.sheet_no;
                List<TDetail> details = detailDTOs.Select(d => CreateDetail(sheetNo, d)).ToList();
                List<TDetail> added = (insertedDetails ?? new List<TDetailDTO>()).Select(d => CreateDetail(sheetNo, d)).ToList();
                List<TDetail> deleted = (deletedDetails ?? new List<TDetailDTO>()).Select(d => CreateDetail(sheetNo, d)).ToList();
                List<TDetail> updated = (updatedDetails ?? new List<TDetailDTO>()).Select(d => CreateDetail(sheetNo, d)).ToList();
                BeforeUpdateSave(master, details, added, deleted, updated, operId, branchNo);
                if (!SheetValidator.ValidateBeforeUpdateSave(master, details, added, updated, deleted, ref err, focus))
                {
                    return null;
                }
                if (!InTransaction(ref err, (ref string e) => SaveUpdate(master, details, added, deleted, updated, operId, branchNo, ref e)
                    && AfterUpdateSave(master, details, added, deleted, updated, operId, branchNo, ref e)))
                {
                    return null;
                }
                DealUpdateReturnMasterDTO(masterDTO, master, operId, operName, branchNo, branchName);
                return masterDTO;
            }
        }

        /// <summary>
        /// 审核单据：单据不存在或已审核时返回 null，err 为原因
        /// </summary>
        public virtual TMasterDTO ApproveSheet(TMasterDTO masterDTO, List<TDetailDTO> detailDTOs, string operId, string operName, string branchNo,
            string branchName, ref string err, FocusHelper focus = null)
        {
            if (masterDTO == null)
            {
                throw new ArgumentNullException("masterDTO");
            }
            if (!CheckEditable(masterDTO.sheet_no, ref err))
            {
                return null;
            }
            TMaster master = CreateApproveMaster(masterDTO, operId, branchNo);
            List<TDetail> details = (detailDTOs ?? new List<TDetailDTO>()).Select(d => CreateDetail(masterDTO.sheet_no, d)).ToList();
            if (!SheetValidator.ValidateBeforeApprove(master, details, ref err, focus))
            {
                return null;
            }
            if (!InTransaction(ref err, (ref string e) =>
            {
                if (!BeforeApprove(master, details, operId, branchNo, ref e))
                {
                    return false;
                }
                UpdateEntity(master, GetMasterApproveProperties());
                Repository.Save();
                return AfterApprove(master, details, operId, branchNo, ref e);
            }))
            {
                return null;
            }
            DealApproveReturnMasterDTO(masterDTO, master, operId, operName, branchNo, branchName);
            return masterDTO;
        }

        /// <summary>
        /// 删除未审核的单据（主表与明细）：不存在或已审核时返回 false，err 为原因
        /// </summary>
        public virtual bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            if (!CheckEditable(sheetNo, ref err))
            {
                return false;
            }
            return InTransaction(ref err, (ref string e) =>
            {
                string detailSql = GetDeleteDetailSql(sheetNo);
                string masterSql = GetDeleteMasterSql(sheetNo);
                if (!string.IsNullOrEmpty(detailSql))
                {
                    Repository.Database.ExecuteSqlCommand(detailSql);
                }
                else
                {
                    Repository.Set<TDetail>().RemoveRange(Repository.Set<TDetail>().Where(SheetNoEquals<TDetail>(sheetNo)));
                }
                if (!string.IsNullOrEmpty(masterSql))
                {
                    Repository.Database.ExecuteSqlCommand(masterSql);
                }
                else
                {
                    Repository.Set<TMaster>().RemoveRange(Repository.Set<TMaster>().Where(SheetNoEquals<TMaster>(sheetNo)));
                }
                Repository.Save();
                return true;
            });
        }

        /// <summary>
        /// 打印次数加一，返回更新后的主表 DTO
        /// </summary>
        public virtual TMasterDTO IncPrintNum(TMasterDTO masterDTO, string operId, string operName, string branchNo, string branchName, ref string err)
        {
            TMaster master = masterDTO == null ? null : FindMaster(masterDTO.sheet_no);
            if (master == null)
            {
                err = string.Format(Message.SheetNoNotExist, masterDTO == null ? string.Empty : masterDTO.sheet_no);
                return null;
            }
            var property = typeof(TMaster).GetProperty("print_num");
            if (property != null)
            {
                object value = property.GetValue(master, null);
                decimal printNum = (value == null ? 0 : Convert.ToDecimal(value)) + 1;
                Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                property.SetValue(master, Convert.ChangeType(printNum, type), null);
                Repository.Save();
                masterDTO.print_num = printNum;
            }
            return masterDTO;
        }

        public virtual List<TMasterDTO> BatchPrintIncPrintNum(List<TMasterDTO> masterDTOs, string operId, string operName, string branchNo,
            string branchName, ref string err)
        {
            var result = new List<TMasterDTO>();
            foreach (TMasterDTO dto in masterDTOs ?? new List<TMasterDTO>())
            {
                TMasterDTO updated = IncPrintNum(dto, operId, operName, branchNo, branchName, ref err);
                if (updated == null)
                {
                    return null;
                }
                result.Add(updated);
            }
            return result;
        }

        #endregion

        #region 查询

        public virtual TMasterDTO GetMaster(string sheetNo)
        {
            TMaster master = FindMaster(sheetNo);
            return master == null ? null : GetMasterDTO(master);
        }

        public virtual List<TMasterDTO> GetMasters(List<string> sheetNos)
        {
            return (sheetNos ?? new List<string>()).Select(GetMaster).Where(m => m != null).ToList();
        }

        public virtual List<TMasterDTO> GetMasterDTOBySheetNo(string sheetNo)
        {
            return GetMasters(new List<string> { sheetNo });
        }

        public virtual List<TDetail> GetDetailBySheetNo(string sheetNo)
        {
            return Repository.Set<TDetail>().Where(SheetNoEquals<TDetail>(sheetNo)).ToList();
        }

        public virtual List<TDetailDTO> GetDetailDTOBySheetNo(string sheetNo)
        {
            return GetDetailDTO(Repository.Set<TDetail>().Where(SheetNoEquals<TDetail>(sheetNo)));
        }

        /// <summary>
        /// 单据明细：按 sort 排序（没有时按实体默认顺序），page 从 1 起，total 为明细行数
        /// </summary>
        public virtual List<TDetailDTO> GetDetails(string sheetNo, int? page, int? rows, string sort, bool asc, out int total)
        {
            List<TDetailDTO> dtos = GetDetailDTO(GetInnerDetails(sheetNo, page, rows, sort, asc, out total));
            Func<TDetailDTO, object> orderBy = string.IsNullOrEmpty(sort) ? null : CreateDetailDTOOrderBy(sort);
            return orderBy == null ? dtos : (asc ? dtos.OrderBy(orderBy) : dtos.OrderByDescending(orderBy)).ToList();
        }

        /// <summary>单据明细（查询参数 dicParams、查看门店 branchNo；默认同上）</summary>
        public virtual List<TDetailDTO> GetDetails(Dictionary<string, object> dicParams, string sheetNo, string branchNo, int? page, int? rows, string sort, bool asc,
            out int total)
        {
            return GetDetails(sheetNo, page, rows, sort, asc, out total);
        }

        public virtual List<TDetailDTO> GetDetails(List<string> sheetNos)
        {
            var result = new List<TDetailDTO>();
            int total;
            foreach (string sheetNo in sheetNos ?? new List<string>())
            {
                result.AddRange(GetDetails(sheetNo, null, null, null, true, out total));
            }
            return result;
        }

        protected IQueryable<TDetail> GetInnerDetails(string sheetNo, int? page, int? rows, out int total)
        {
            return GetInnerDetails(sheetNo, page, rows, null, true, out total);
        }

        /// <summary>单据的明细实体：按 sort 排序（没有时按实体默认顺序）后取一页，total 为明细行数</summary>
        protected IQueryable<TDetail> GetInnerDetails(string sheetNo, int? page, int? rows, string sort, bool asc, out int total)
        {
            IQueryable<TDetail> details = Repository.Set<TDetail>().Where(SheetNoEquals<TDetail>(sheetNo));
            total = details.Count();
            return Page(OrderByExpression(details, CreateDetailOrderByExpression(sort), string.IsNullOrEmpty(sort) || asc), page, rows);
        }

        /// <summary>
        /// 明细合计行：数量、金额类（名称含 qty、amt、num）的列求和，item_no 显示“合计”
        /// </summary>
        public virtual List<TDetailDTO> GetFooterDTO(List<TDetailDTO> details)
        {
            TDetailDTO footer = Activator.CreateInstance<TDetailDTO>();
            foreach (var p in typeof(TDetailDTO).GetProperties().Where(p => p.CanWrite))
            {
                Type type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                if (type == typeof(decimal) && (p.Name.Contains("qty") || p.Name.Contains("amt") || p.Name.Contains("num")))
                {
                    p.SetValue(footer, (details ?? new List<TDetailDTO>()).Sum(d => (decimal?)p.GetValue(d, null) ?? 0), null);
                }
            }
            SetValue(footer, "item_no", "合计");
            return new List<TDetailDTO> { footer };
        }

        /// <summary>
        /// 单据列表：条件为主表表达式，page 从 1 起（为空时全部）
        /// </summary>
        public virtual List<TOrderDTO> GetOrders(List<Expression<Func<TMaster, bool>>> where, int? page, int? rows,
            Expression<Func<TOrderDTO, object>> orderBy, bool asc, out int total)
        {
            IQueryable<TMaster> masters = Repository.Set<TMaster>();
            foreach (var exp in where ?? new List<Expression<Func<TMaster, bool>>>())
            {
                masters = masters.Where(exp);
            }
            IQueryable<TOrderDTO> orders = GetOrderDTO(masters);
            total = orders.Count();
            return Page(OrderByExpression(orders, orderBy, asc), page, rows).ToList();
        }

        /// <summary>按区域等条件的单据列表（默认同 GetOrders）</summary>
        public virtual List<TOrderDTO> GetOrdersByWhere(List<Expression<Func<TMaster, bool>>> wheres, string areaNo, int? page, int? rows,
            Expression<Func<TOrderDTO, object>> orderBy, bool asc, out int total)
        {
            return GetOrders(wheres, page, rows, orderBy, asc, out total);
        }

        /// <summary>打印时的报表标题：菜单名称</summary>
        public virtual string LoadOldSettingReportName(string menuId, string operId)
        {
            return Repository.t_sys_menu.Where(m => m.menu_id == menuId).Select(m => m.menu_name).FirstOrDefault();
        }

        #endregion

        #region 内部

        protected TMaster FindMaster(string sheetNo)
        {
            return string.IsNullOrEmpty(sheetNo) ? null : Repository.Set<TMaster>().FirstOrDefault(SheetNoEquals<TMaster>(sheetNo));
        }

        /// <summary>单据存在且未审核时可修改、审核、删除</summary>
        protected bool CheckEditable(string sheetNo, ref string err)
        {
            TMaster master = FindMaster(sheetNo);
            if (master == null)
            {
                err = string.Format(Message.SheetNoNotExist, sheetNo);
                return false;
            }
            if (GetString(master, "approve_flag") == ApproveFlag.Approved)
            {
                err = string.Format(Message.SheetNoIsOkDisable, sheetNo);
                return false;
            }
            Repository.Entry(master).State = System.Data.Entity.EntityState.Detached;
            return true;
        }

        protected delegate bool TransactionWork(ref string err);

        /// <summary>在一个事务中执行，返回 false 或出错时回滚</summary>
        protected bool InTransaction(ref string err, TransactionWork work)
        {
            using (var trans = Repository.Database.BeginTransaction())
            {
                try
                {
                    if (!work(ref err))
                    {
                        trans.Rollback();
                        return false;
                    }
                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    err = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                    return false;
                }
            }
        }

        /// <summary>只写入列出的属性（为空时整行）</summary>
        protected void UpdateEntity<T>(T entity, List<Expression<Func<T, object>>> properties) where T : BaseEntity
        {
            if (properties != null && properties.Count > 0)
            {
                Repository.UpdateProperties(entity, properties);
            }
            else
            {
                Repository.Update(entity);
            }
        }

        /// <summary>e => e.sheet_no == sheetNo</summary>
        protected static Expression<Func<T, bool>> SheetNoEquals<T>(string sheetNo)
        {
            return PropertyEquals<T>("sheet_no", sheetNo);
        }

        /// <summary>e => e.property == value</summary>
        protected static Expression<Func<T, bool>> PropertyEquals<T>(string property, string value)
        {
            ParameterExpression e = Expression.Parameter(typeof(T), "e");
            Expression<Func<string>> closure = () => value;
            return Expression.Lambda<Func<T, bool>>(Expression.Equal(Expression.Property(e, property), closure.Body), e);
        }

        /// <summary>e => (object)e.property</summary>
        protected static Expression<Func<T, object>> PropertyExpression<T>(string property)
        {
            ParameterExpression e = Expression.Parameter(typeof(T), "e");
            return Expression.Lambda<Func<T, object>>(Expression.Convert(Expression.Property(e, property), typeof(object)), e);
        }

        protected static string GetString(object obj, string property)
        {
            var p = obj == null ? null : obj.GetType().GetProperty(property);
            object value = p == null ? null : p.GetValue(obj, null);
            return value == null ? null : value.ToString().Trim();
        }

        protected static void SetValue(object obj, string property, object value)
        {
            var p = obj == null ? null : obj.GetType().GetProperty(property);
            if (p != null && p.CanWrite && (value == null || p.PropertyType.IsInstanceOfType(value)))
            {
                p.SetValue(obj, value, null);
            }
        }

        #endregion
    }
}
