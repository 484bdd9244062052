/*
 * Manages coupon ticket segment records through BaseInfoController, which pairs VipCertBagDTO
 * headers, VipCertBagDetailDTO details and the t_vip_certbags_set entity. On top of the base
 * controller's endpoints it adds a paged list of the codes in one segment and a paged or full
 * coupon type dropdown, both served by VipCertBagAppService. The two overridden expression
 * builders turn JSON filter fields into LINQ predicates. The DTO builder uses substring, date
 * range and status filters, while the entity builder adds an exact id match to the base
 * conditions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Web.Http;

using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Domain.Admin.Implement;


namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// 优惠券票段Controller
    /// </summary>
    public class VipCertBagController : BaseInfoController<VipCertBagDTO, VipCertBagDetailDTO, t_vip_certbags_set>
    {
        private GridCommonAppService _gridAS;
        private SysSettingService _sys;

        /// <summary>
        /// 票段服务
        /// </summary>
        protected VipCertBagAppService fxAS { get => (VipCertBagAppService)_dataAS; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public VipCertBagController() : base(new VipCertBagAppService())
        {
            // Creates a grid helper service and a system setting service next to the
            // VipCertBagAppService passed to the base, which fxAS casts back from _dataAS.
            _gridAS = new GridCommonAppService();
            _sys = new SysSettingService();
        }

        /// <summary>
        /// 查询票段券号明细（分页）
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual GridResponseDTO<VipCertBagCodeDTO> LoadCertDetail([FromBody]JObject data)
        {
            GridResponseDTO<VipCertBagCodeDTO> result = new GridResponseDTO<VipCertBagCodeDTO>();

            // 检查参数
            if (data == null)
            {
                result.success = false;
                result.message = string.Format(Message.ArgNull, "data");
                return result;
            }

            if (data["rows"] == null)
            {
                result.success = false;
                result.message = string.Format(Message.ArgNull, "rows");
                return result;
            }

            if (data["page"] == null)
            {
                result.success = false;
                result.message = string.Format(Message.ArgNull, "page");
                return result;
            }

            // certbags_id is required in addition to the paging fields, because codes are listed
            // for one segment at a time.
            if (data["certbags_id"] == null)
            {
                result.success = false;
                result.message = string.Format(Message.ArgNull, "certbags_id");
                return result;
            }

            try
            {
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool _loadAll = false;
                if (data["loadAll"] != null)
                {
                    _loadAll = data["loadAll"].ToObject<bool>();
                }
                // loadAll nulls rows and page so the service returns every code; otherwise the
                // values read above are read again unchanged.
                if (_loadAll)
                {
                    rows = null;
                    page = null;
                }
                else
                {
                    rows = data["rows"].ToObject<int?>();
                    page = data["page"].ToObject<int?>();
                }

                string certbags_id = data["certbags_id"].ToObject<string>();

                int total = 0;

                // Unlike QueryCouponTypes, total keeps the service's out value even when loadAll
                // is set.
                var list = fxAS.LoadCodeDetail(certbags_id, page, rows, out total);

                result.total = total;

                // Checking for null and Any before AddRange means a null or empty result leaves
                // rows untouched.
                if (list != null && list.Any())
                {
                    result.rows.AddRange(list);
                }

                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// 查询券种下拉列表（分页）
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<CouponTypeDTO> QueryCouponTypes([FromBody]JObject data)
        {
            GridResponseDTO<CouponTypeDTO> result = new GridResponseDTO<CouponTypeDTO>();

            // 检查参数
            if (data == null)
            {
                result.success = false;
                result.message = string.Format(Message.ArgNull, "data");
                return result;
            }

            if (data["rows"] == null)
            {
                result.success = false;
                result.message = string.Format(Message.ArgNull, "rows");
                return result;
            }

            if (data["page"] == null)
            {
                result.success = false;
                result.message = string.Format(Message.ArgNull, "page");
                return result;
            }

            try
            {
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool _loadAll = false;
                if (data["loadAll"] != null)
                {
                    _loadAll = data["loadAll"].ToObject<bool>();
                }
                // Same paging logic as LoadCertDetail: rows and page are still required even
                // though loadAll discards them.
                if (_loadAll)
                {
                    rows = null;
                    page = null;
                }
                else
                {
                    rows = data["rows"].ToObject<int?>();
                    page = data["page"].ToObject<int?>();
                }
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();

                int total = 0;

                // Unlike the plan controller's version, no status flag is passed; the area number,
                // branch number and IsAreaLogin are passed through.
                var list = fxAS.QueryCouponTypes(query, page, rows, out total, this.CurrentAreaNo, CurrentBranchNo, IsAreaLogin);
                // With loadAll, total becomes the list length, so a full load of 12 types reports
                // total 12 whatever the out value was.
                if (_loadAll)
                {
                    total = list.Count;
                }
                if (list != null && list.Count > 0)
                {
                    result.rows.AddRange(list);
                }

                result.total = total;

                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }

        }

        #region 私有方法

        /// <summary>
        /// 分页查询公共过滤
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected override List<System.Linq.Expressions.Expression<Func<VipCertBagDTO, bool>>> CreateQueryDTOWhereExpression(JObject data)
        {
            //创建表达式
            var whereList = new List<System.Linq.Expressions.Expression<Func<VipCertBagDTO, bool>>>();

            // Both dates must be present; a lone beginDate or endDate adds no date condition.
            if (data != null && data["beginDate"] != null && data["endDate"] != null)
            {
                DateTime beginDate = data["beginDate"].ToObject<DateTime>();
                // Each date is widened to a whole day by formatting its date part and parsing it
                // back with a fixed time, both in the current culture. The range therefore runs
                // from midnight of the begin day through 23:59:59 of the end day, inclusive at
                // both ends.
                beginDate = DateTime.Parse(beginDate.ToShortDateString() + " 00:00:00");
                DateTime endDate = data["endDate"].ToObject<DateTime>();
                endDate = DateTime.Parse(endDate.ToShortDateString() + " 23:59:59");

                whereList.Add(t =>
                    t.oper_date >= beginDate &&
                    t.oper_date <= endDate);
            }

            if (data != null && data["certbags_id"] != null)
            {
                // The value is trimmed and matched as a substring, so CB1 also matches CB10 and
                // XCB1; blank input adds no condition.
                string certbags_id = data["certbags_id"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(certbags_id))
                {
                    whereList.Add(t => t.certbags_id.Contains(certbags_id));
                }
            }

            if (data != null && data["certbags_name"] != null)
            {
                string certbags_name = data["certbags_name"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(certbags_name))
                {
                    whereList.Add(t => t.certbags_name.Contains(certbags_name));
                }
            }

            if (data != null && data["status"] != null)
            {
                string status = data["status"].ToObject<string>().Trim();
                // Matching is case-insensitive through ToUpper. TRUE keeps rows whose status is
                // "0", FALSE keeps rows whose status is "1", and ALL or any other value adds no
                // condition.
                switch (status.ToUpper())
                {
                    case "ALL":
                        break;
                    case "TRUE":
                        whereList.Add(t => t.status == "0");
                        break;
                    case "FALSE":
                        whereList.Add(t => t.status == "1");
                        break;

                }
            }

            // The list is empty when the request has none of the recognised filter fields.
            return whereList;
        }

        protected override List<System.Linq.Expressions.Expression<Func<t_vip_certbags_set, bool>>> CreateQueryEntityWhereExpression(JObject data)
        {
            // Starts from the base controller's entity conditions and appends to that list, so
            // those conditions are kept.
            var expList = base.CreateQueryEntityWhereExpression(data);

            if (data != null && data["certbags_id"] != null)
            {
                string certbags_id = data["certbags_id"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(certbags_id))
                {
                    // Here the id must match exactly, unlike the substring match on the DTO side:
                    // CB1 matches only CB1, not CB10.
                    expList.Add(t => t.certbags_id == certbags_id);
                }
            }

            return expList;
        }

        #endregion
    }

}
