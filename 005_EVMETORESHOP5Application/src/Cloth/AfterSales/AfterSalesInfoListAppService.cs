using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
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
            // The base step runs first, so the fields set below override anything it sets.
            base.BeforeInsert(entity, operId, operName, branchNo, branchName);

            if (string.IsNullOrEmpty(entity.flow_no))
            {
                // A number prefixed "SH" is drawn only when the caller gave no flow_no; a given
                // flow_no is kept.
                entity.flow_no = CommonBLL.GetSheetNo("SH", branchNo);
            }

            entity.oper_id = operId;
            // Operator and dates always use the server's clock here, replacing values sent by the
            // client.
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
        /// Only flow_no and item_barcode are set, so deletion is keyed on these two fields.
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
            // Default listing order is by flow_no.
            System.Linq.Expressions.Expression<Func<AfterSalesInfoListDTO, object>> ret = t => t.flow_no;
            return ret;
        }
    }
}
