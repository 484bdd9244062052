using System;
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Common;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.Common;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购业务基类
    /// </summary>
    /// <typeparam name="TMasterDTO"></typeparam>
    /// <typeparam name="TDetailDTO"></typeparam>
    /// <typeparam name="TOrderDTO"></typeparam>
    /// <typeparam name="TMaster"></typeparam>
    /// <typeparam name="TDetail"></typeparam>
    public abstract class PFBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TMaster, TDetail> : BaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, PFItemDTO, BaseBarcodeQtyDTO, TMaster, BaseBusinessDetail>
        where TMasterDTO : BaseBusinessMasterDTO
        where TDetailDTO : BaseBusinessDetailDTO, new()
        where TMaster : BaseBusinessMaster, new()
        where TDetail : BaseSheetDetail
    {
        /// <summary>
        /// 采购业务构造：明细按 TDetail 校验（基类的明细是 BaseBusinessDetail，校验器不交给基类）
        /// </summary>
        /// <param name="validator">单据校验器</param>
        protected PFBusinessAppService(BaseSheetValidator<TMaster, TDetail> validator)
        {
            DetailValidator = validator;
        }

        /// <summary>
        /// 按 TDetail 明细的单据校验器
        /// </summary>
        protected BaseSheetValidator<TMaster, TDetail> DetailValidator { get; private set; }

        /// <summary>
        /// 根据单据编号获取明细档
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="isSub"></param>
        /// <returns></returns>
        public abstract List<TDetail> GetDetailBySheetNo(string sheetNo, bool isSub = true);
        /// <summary>
        /// 创建明细档
        /// </summary>
        /// <param name="sheetNo">单据号</param>
        /// <param name="dto">数据传输对象</param>
        /// <param name="isSub"></param>
        /// <returns></returns>
        protected abstract TDetail CreateDetail(string sheetNo, TDetailDTO dto, bool isSub = true);
        /// <summary>
        /// 获取DTO集合
        /// </summary>
        /// <param name="details"></param>
        /// <param name="isSub"></param>
        /// <returns></returns>
        protected abstract List<TDetailDTO> GetDetailDTO(IQueryable<TDetail> details, bool isSub = true);
        /// <summary>
        /// 根据单据编号获取明细档
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public override List<BaseBusinessDetail> GetDetailBySheetNo(string sheetNo)
        {
            // These overrides of the non-generic base members return empty results. Real detail
            // handling goes through the abstract TDetail overloads that take isSub.
            return new List<BaseBusinessDetail>();
        }
        /// <summary>
        /// 串码多商品处理
        /// </summary>
        /// <param name="sheetNo">单据号</param>
        /// <param name="dto">数据传输对象</param>
        protected override BaseBusinessDetail CreateDetail(string sheetNo, TDetailDTO dto)
        {
            return new BaseBusinessDetail();
        }
        /// <summary>
        /// 获取DTO集合
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        protected override List<TDetailDTO> GetDetailDTO(IQueryable<BaseBusinessDetail> details)
        {
            return new List<TDetailDTO>();
        }

        /// <summary>
        /// 删除单据明细档sql
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        protected override string GetDeleteDetailSql(string sheetNo)
        {
            string detailTable = "t_pf_sheet_detail";
            // The sheet number is put into the SQL text with single quotes doubled so it stays
            // inside the string literal. For example, AB'1 becomes 'AB''1'. A null value deletes
            // rows whose sheet_no is empty.
            string sql = String.Format("DELETE FROM {0} WHERE sheet_no='{1}'", detailTable, (sheetNo ?? string.Empty).Replace("'", "''"));
            return sql;
        }
    }
}
