/*
 * Supplies the approval hooks, detail loading, reference lookup and footer totals for a sheet
 * service over the check-record master and detail entities. For approval, the base class gets a
 * master built from the DTO's key fields and time stamp, with no extra properties to write back
 * and no extra post-approval work. Detail loading checks the paging arguments and builds SQL
 * parameters, then asks GetDetailsSqlString for the query text. It falls back to the base
 * GetDetails when that call throws NotImplementedException; otherwise it runs the full query and
 * pages the rows in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class YPAppService : BaseSheetAppService<YPMasterDTO, YPDetailDTO, YPOrderDTO, t_im_checkrecord_master, t_im_checkrecord_detail>
    {
        #region 属性变量
        #endregion

        #region IBaseAppService Members

        #region 审核
        protected override t_im_checkrecord_master CreateApproveMaster(YPMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO produces a null master rather than an exception.
            if (dto == null)
            {
                return null;
            }

            // Only sheet_no, branch_no and time_stamp are copied from the DTO; every other column
            // of the master keeps its default value.
            t_im_checkrecord_master master = new t_im_checkrecord_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.time_stamp = dto.time_stamp;

            return master;
        }

        /// <summary>
        /// 单据审核时，需要回写的原始单据属性
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_im_checkrecord_master, object>>> GetMasterApproveProperties()
        {
            // The empty list means approval writes back no master properties beyond what the base
            // class handles itself.
            List<Expression<Func<t_im_checkrecord_master, object>>> lst = new List<Expression<Func<t_im_checkrecord_master, object>>>();

            return lst;
        }

        protected override bool AfterApprove(t_im_checkrecord_master master, List<t_im_checkrecord_detail> details,
            string operId, string branchNo, ref string err)
        {
            // Adds no behaviour of its own; the base result and any error text pass straight
            // through.
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }

        #endregion

        #endregion

        #region IDTOConvert Members

        #endregion

        #region 扩展
        /// <summary>
        /// 生成查询明细的参数
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        protected List<SqlParameter> GetDetailsParams(Dictionary<string, object> dicParams, string sheetNo,
            string branchNo, int? pageIndex, int? pageSize)
        {
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }

            if (pageIndex.HasValue && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }

            if (pageSize.HasValue && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }

            // Reads pageIndex.Value and pageSize.Value directly, so both must carry values;
            // GetDetails fills in defaults before calling here. The VarChar lengths, 8 for branch
            // and 20 for sheet, bound the values sent.
            return new List<SqlParameter>()
            {
                new SqlParameter("@branchNo",SqlDbType.VarChar,8){ Value=branchNo},
                new SqlParameter("@sheetNo",SqlDbType.VarChar,20){ Value=sheetNo },
                new SqlParameter("@pageIndex",SqlDbType.Int){ Value=pageIndex.Value},
                new SqlParameter("@pageSize",SqlDbType.Int){ Value=pageSize.Value}
            };
        }

        /// <summary>
        /// 从数据库中，获取盘点单的明细
        /// </summary>
        /// <param name="dicParams"></param>
        /// <param name="sheetNo"></param>
        /// <param name="branchNo"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="sort"></param>
        /// <param name="asc"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<YPDetailDTO> GetDetails(Dictionary<string, object> dicParams, string sheetNo, string branchNo,
            int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }

            // These checks run before the defaults are applied, so an explicitly negative index or
            // a non-positive size still fails.
            if (pageIndex.HasValue && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }

            if (pageSize.HasValue && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }

            List<YPDetailDTO> details = new List<YPDetailDTO>();
            List<YPDetailDTO> queryDetail = new List<YPDetailDTO>();
            total = 0;

            // Missing paging values default to page 1 with 60 rows for the parameters; without both
            // (print, load all) every row is returned.
            bool paged = pageIndex.HasValue && pageSize.HasValue;
            // Example: pageIndex null and pageSize 20 gives paged false, parameters 1 and 20, and
            // every row is returned.
            pageIndex = pageIndex.HasValue ? pageIndex : 1;
            pageSize = pageSize.HasValue ? pageSize : 60;


            List<SqlParameter> sqlParams = GetDetailsParams(dicParams, sheetNo, branchNo, pageIndex, pageSize);

            string orderBy = string.Empty;
            // The ORDER BY text built from sort and asc is embedded by the SQL builder, so the row
            // order is decided in the database before paging.
            orderBy = CreateDetailDTOOrderBy(sort, asc);

            string sql = string.Empty;
            try
            {
                sql = GetDetailsSqlString(dicParams, sheetNo, branchNo, orderBy);
            }
            catch (NotImplementedException)
            {
                // In this fallback, total and the paging come entirely from the base
                // implementation.
                return base.GetDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);
            }

            // The query gets cloned copies of the parameters, because an ADO.NET SqlParameter can
            // belong to only one command's parameter collection at a time.
            List<SqlParameter> sqlParams2 = new List<SqlParameter>();
            sqlParams.ForEach(r =>
                { SqlParameter sp = (SqlParameter)((ICloneable)r).Clone(); sqlParams2.Add(sp); });

            // The whole result set is loaded, so the paging below works on the materialized list
            // rather than in SQL.
            queryDetail = Repository.QueryReadUncommitted<YPDetailDTO>(sql, sqlParams2.ToArray());
            if (queryDetail == null)
            {
                // A null result is passed back as null, with total left at 0.
                return null;
            }
            total = queryDetail.Count;
            // total counts all rows before paging. Example: pageIndex 3 and pageSize 60 skip 120
            // rows and take 60; pageIndex 0 is clamped by Math.Max, so it skips 0 rows like page
            // 1.
            details = paged ? queryDetail.Skip(Math.Max(pageIndex.Value - 1, 0) * pageSize.Value).Take(pageSize.Value).ToList() : queryDetail;
            return details;
        }

        /// <summary>
        /// 取得盘点单的明细
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public List<t_im_checkrecord_detail> GetDetailBySheetNo(string sheetNo)
        {
            // Filters only by sheet number, with no branch condition, and returns every matching
            // detail row.
            return Repository.t_im_checkrecord_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }

        /// <summary>
        /// 载入关联数据
        /// </summary>
        /// <param name="itemNo"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public ReferenceInfoDTO LoadReferenceInfo(string itemNo, string branchNo, Dictionary<string, object> queryParams)
        {
            ReferenceInfoDTO dto;
            // The indexer requires the itemBarcode key to exist in queryParams. A null value
            // converts to an empty string and takes the non-batch branch.
            string itemBarcode = Convert.ToString(queryParams["itemBarcode"]);
            if (!string.IsNullOrEmpty(itemBarcode))
            {
                // When a barcode is given, stock and price come from the batch-specific lookup.
                dto = GetItemBatchStockPrice(itemNo, itemBarcode, branchNo);
            }
            else
            {
                dto = GetItemStockPrice(itemNo, branchNo);
            }

            // Only the first combsplit row that lists this item is considered.
            t_bd_item_combsplit combiItem = Repository.t_bd_item_combsplit.Where(x => x.item_no == itemNo).FirstOrDefault();
            if (combiItem != null)
            {
                // The combination item's stock is used only when its combine_sta equals "4";
                // otherwise dto is returned unchanged.
                t_bd_item_info item = Repository.t_bd_item_info.Where(x => x.item_no == combiItem.comb_item_no && x.combine_sta == "4").FirstOrDefault();
                if (item != null)
                {
                    ReferenceInfoDTO dto2 = GetItemStockPrice(item.item_no, branchNo);
                    // Only stock_qty is replaced; price and every other field still come from the
                    // first lookup.
                    dto.stock_qty = dto2.stock_qty;
                }
            }

            return dto;
        }

        /// <summary>
        /// 加载表尾DTO
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        public override List<YPDetailDTO> GetFooterDTO(List<YPDetailDTO> details)
        {
            List<YPDetailDTO> lstFooterDTO = new List<YPDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal total_c_qty = 0;
                decimal total_f_qty = 0;
                decimal total_m_qty = 0;
                foreach (var detail in details)
                {
                    // Null quantities count as zero. Example: c_qty values 2, null and 3 total 5.
                    total_c_qty += detail.c_qty.GetValueOrDefault();
                    total_f_qty += detail.f_qty.GetValueOrDefault();
                    total_m_qty += detail.m_qty.GetValueOrDefault();
                }

                YPDetailDTO footerDetailDTO = new YPDetailDTO();
                footerDetailDTO.c_qty = total_c_qty;
                footerDetailDTO.f_qty = total_f_qty;
                footerDetailDTO.m_qty = total_m_qty;
                footerDetailDTO.item_no = "合计";
                lstFooterDTO.Add(footerDetailDTO);
            }

            // An empty or null details list still yields a single labelled row with its quantities
            // left unset, so the footer always holds exactly one row.
            if (lstFooterDTO.Count == 0)
            {
                YPDetailDTO footerDetailDTO = new YPDetailDTO();
                footerDetailDTO.item_no = "合计";
                lstFooterDTO.Add(footerDetailDTO);
            }

            return lstFooterDTO;
        }
        #endregion
    }
}
