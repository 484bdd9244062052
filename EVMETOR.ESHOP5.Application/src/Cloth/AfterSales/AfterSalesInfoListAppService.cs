/*
 * Manages after-sales records on top of the generic base service. New records get a flow number,
 * an operator and timestamps, and DTOs are mapped to t_rm_as_info entities for saving and
 * deleting. Lists default to flow_no order. A separate query pulls the item, colour and size lines
 * of a sale flow so that a registration can be prefilled.
 */
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Application.Common;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using System.Data.Entity;
using System.Net.Http;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ISHOP4.BLL;

namespace EVMETOR.ESHOP5.Application.Cloth.AfterSales
{
    /// <summary>
    /// 售后信息档案
    /// </summary>
    public class AfterSalesInfoListAppService : BaseInfoAppService<AfterSalesInfoListDTO, AfterSalesInfoListDetailDTO, t_rm_as_info>
    {

        protected override void BeforeInsert(t_rm_as_info entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeInsert(entity, operId, operName, branchNo, branchName);

            // A flow number supplied by the client is kept; only an empty one is drawn from
            // CommonBLL.GetSheetNo with the "SH" prefix for the current branch.
            if (string.IsNullOrEmpty(entity.flow_no))
            {
                entity.flow_no = CommonBLL.GetSheetNo("SH", branchNo);
            }

            // The operator and both dates are always replaced with the current operator and time,
            // whatever values the entity carried.
            entity.oper_id = operId;
            entity.oper_date = DateTime.Now;
            entity.as_date = DateTime.Now;
        }

        protected override t_rm_as_info CreateEntity(AfterSalesInfoListDetailDTO dto, string operId)
        {
            t_rm_as_info mst = new t_rm_as_info()
            {
                flow_no = dto.flow_no,
                code_id = dto.code_id,
                item_no = dto.item_no,
                item_barcode = dto.item_barcode,
                as_oper = dto.as_oper,
                as_tel = dto.as_tel,
                as_date = dto.as_date,
                as_amt = dto.as_amt,
                oper_id = dto.oper_id,
                oper_date = dto.oper_date,
                as_info = dto.as_info,
                memo = dto.memo,
                
            };

            return mst;
        }

        /// <summary>
        /// Only flow_no and item_barcode are set; every other field of the entity keeps its default
        /// value.
        /// </summary>
        protected override t_rm_as_info CreateEntityForDelete(AfterSalesInfoListDTO dto)
        {
            t_rm_as_info entity = new t_rm_as_info()
            {
                flow_no = dto.flow_no,                   //流水号

                item_barcode = dto.item_barcode
            };

            return entity;
        }



        protected override System.Linq.Expressions.Expression<Func<AfterSalesInfoListDTO, object>> CreateDefaultOrderByExpression()
        {
            System.Linq.Expressions.Expression<Func<AfterSalesInfoListDTO, object>> ret = t => t.flow_no;
            return ret;
        }

        /// <summary>
        /// 销售流水的商品明细(品名、颜色、尺码)，售后登记时按流水号带出
        /// </summary>
        public List<QuerySaleFlowDTO> QuerySaleflowByNo(string flowNo)
        {
            // The left joins keep each sale-flow line even when its item, barcode, colour or size
            // record is missing, and those names then come back null. One row is returned for each
            // line of the flow.
            string sql = @"SELECT a.flow_no, a.item_no, a.item_barcode, b.item_name, c.color_id, d.color_name, c.size_id, e.size_name
                FROM t_rm_saleflow a
                LEFT JOIN t_bd_item_info b ON b.item_no = a.item_no
                LEFT JOIN t_bd_item_barcode c ON c.item_barcode = a.item_barcode
                LEFT JOIN t_bd_color_code d ON d.color_id = c.color_id
                LEFT JOIN t_bd_size_code e ON e.size_id = c.size_id
                WHERE a.flow_no = @flow_no";
            return Repository.Database.SqlQuery<QuerySaleFlowDTO>(sql, new SqlParameter("@flow_no", flowNo)).ToList();
        }
    }
}
