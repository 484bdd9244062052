/*
 * Exposes Yun report management: listing report types, listing reports by type, and downloading,
 * updating or deleting a report by id. Each action checks its argument, then casts _dataAS to
 * YunRptManagerAppService and returns that service's result unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Web;
using System.Web.Http;

using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Yun;


using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.WebApi.Yun
{
    /// <summary>
    /// 平台报表管理
    /// </summary>
    public class YunRptManagerController : BaseInfoController<YunReportDTO, YunReportDTO, BaseEntity>
    {
        public YunRptManagerController()
            : base(new YunRptManagerAppService())
        {
        }

        /// <summary>
        /// Returns null, so no where-expressions are built from request data here.
        /// </summary>
        protected override List<Expression<Func<YunReportDTO, bool>>> CreateQueryDTOWhereExpression(JObject data)
        {
            return null;
        }

        [HttpPost]
        public YunResponseDTO<object> GetReportTypes()
        {
            // A direct cast, so a _dataAS of another type throws InvalidCastException instead of
            // yielding null.
            var ys = (YunRptManagerAppService)_dataAS;
            return ys.GetReportTypes();
        }

        [HttpPost]
        public override GridResponseDTO<YunReportDTO> LoadData(JObject data)
        {
            var rp = new GridResponseDTO<YunReportDTO>();
            // A missing type is not an error: the grid gets success with zero rows and the service
            // is not called.
            if (data == null || data["type"] == null)
            {
                rp.success = true;
                rp.total = 0;
                return rp;
            }

            var rptType = data["type"].ToObject<string>().Trim();
            // Type -1 and blank types are handled alike; " -1 " trims to -1 and also returns an
            // empty grid.
            if (rptType == "-1" || rptType.Length == 0)
            {
                rp.success = true;
                rp.total = 0;
                return rp;
            }

            var ys = (YunRptManagerAppService)_dataAS;
            var list = ys.GetAllReports(rptType);

            rp.success = true;
            // total is the full list count; the rows are not paged.
            rp.total = list.Count;
            rp.rows.AddRange(list);
            return rp;
        }

        [HttpPost]
        public YunResponseDTO DownloadReport(JObject data)
        {
            var response = new YunResponseDTO();
            // A missing id returns only a message; success keeps YunResponseDTO's default.
            if (data == null || data["id"] == null)
            {
                response.message = string.Format(Message.ArgNull, "id");
                return response;
            }
            // The id is trimmed, so an id of only spaces counts as missing.
            var id = data["id"].ToObject<string>().Trim();
            if (id.Length == 0)
            {
                response.message = string.Format(Message.ArgNull, "id");
                return response;
            }

            var ys = (YunRptManagerAppService)_dataAS;
            return ys.DownloadReport(id);
        }

        [HttpPost]
        public YunResponseDTO UpdateReport(JObject data)
        {
            var response = new YunResponseDTO();
            // Applies the same id checks as DownloadReport before delegating the update.
            if (data == null || data["id"] == null)
            {
                response.message = string.Format(Message.ArgNull, "id");
                return response;
            }
            var id = data["id"].ToObject<string>().Trim();
            if (id.Length == 0)
            {
                response.message = string.Format(Message.ArgNull, "id");
                return response;
            }

            var ys = (YunRptManagerAppService)_dataAS;
            return ys.UpdateReport(id);
        }

        [HttpPost]
        public YunResponseDTO DeleteReport(JObject data)
        {
            var response = new YunResponseDTO();
            // Applies the same id checks as DownloadReport before delegating the delete.
            if (data == null || data["id"] == null)
            {
                response.message = string.Format(Message.ArgNull, "id");
                return response;
            }
            var id = data["id"].ToObject<string>().Trim();
            if (id.Length == 0)
            {
                response.message = string.Format(Message.ArgNull, "id");
                return response;
            }

            var ys = (YunRptManagerAppService)_dataAS;
            return ys.DeleteReport(id);
        }
    }
}
