/*
 * Application service for managing cloud reports. Each public method creates a new YunReportUtils
 * over the shared Repository and mostly passes its result straight back. GetAllReports also checks
 * each report against the local report table and the local menus, marking which reports are in use
 * and whether a newer version is available. The entity and query hooks required by the base class
 * return null, and the public methods shown do not call them.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Yun
{
    /// <summary>
    /// 云报表管理
    /// </summary>
    public class YunRptManagerAppService : BaseInfoAppService<YunReportDTO, YunReportDTO, BaseEntity>
    {
        /// <summary>
        /// This hook and the four that follow return null; the public methods below work through
        /// YunReportUtils instead.
        /// </summary>
        protected override BaseEntity CreateEntity(YunReportDTO dto, string operId)
        {
            return null;
        }

        protected override BaseEntity CreateEntityForDelete(YunReportDTO dto)
        {
            return null;
        }

        protected override IQueryable<YunReportDTO> CreateBaseEntityDTO(IQueryable<BaseEntity> entities)
        {
            return null;
        }

        protected override IQueryable<YunReportDTO> CreateBaseDetailEntityDTO(IQueryable<BaseEntity> entities)
        {
            return null;
        }

        protected override System.Linq.Expressions.Expression<Func<YunReportDTO, object>> CreateDefaultOrderByExpression()
        {
            return null;
        }

        public List<YunReportDTO> GetAllReports(string classNo)
        {
            // Only menus whose code starts with the folder prefix used by GetYunReportMenuUrl are
            // loaded.
            var localMenus = Repository.t_sys_menu.Where(m => m.menu_code.StartsWith("~/WebPages/Yun/")).ToList();
            
            // All local report rows are loaded once, so the loop below matches them in memory.
            var localReports = Repository.t_yun_report.ToList();
            YunReportUtils utils = new YunReportUtils(Repository);
            var reports = utils.GetAllYunReports(classNo, false);
            reports.ForEach(r =>
            {
                // Ids are compared case-insensitively, and when there are duplicates the first
                // local row is used.
                var lr = localReports.FirstOrDefault(x => string.Equals(x.Id, r.Id, StringComparison.CurrentCultureIgnoreCase));
                // A report counts as used only if a local row exists and its MenuId matches one of
                // the loaded menus, so a local row whose menu has gone counts as unused.
                r.Used = lr != null && localMenus.Exists(m => m.menu_id == lr.MenuId);
                if (r.Used)
                {
                    r.LocalVersion = lr.Version;//本地的版本
                    // For reports that are not used, LocalVersion stays null and HasNewVersion
                    // stays false.
                    r.HasNewVersion = YunReportUtils.CompareVersion(r.Version, lr.Version) > 0;
                }
            });

            return reports;
        }

        public YunResponseDTO<object> GetReportTypes()
        {
            YunResponseDTO<object> resp = new YunResponseDTO<object>();
            YunReportUtils utils = new YunReportUtils(Repository);
            var types = utils.GetYunReportType();
            // Wraps the types as children of one open root node with id "-1", so the data holds a
            // one-element list.
            var cat = new
            {
                id = "-1",
                text = "报表类型",
                state = "open",
                children = types
            };

            // Success is always true; the method sets no message.
            resp.success = true;
            resp.data = new List<object> { cat };
            return resp;
        }

        /// <summary>
        /// 下载报表ws
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public YunResponseDTO DownloadReport(string id)
        {
            YunReportUtils utils = new YunReportUtils(Repository);
            //处理下载报表文件信息，并下载到本地
            var dwlResp = utils.DownloadYunReport(id, true);

            return dwlResp;
        }

        /// <summary>
        /// 更新本地报表
        /// </summary>
        /// <returns></returns>
        public YunResponseDTO<YunReportDTO> UpdateReport(string id)
        {
            YunReportUtils utils = new YunReportUtils(Repository);
            // Returns the response from YunReportUtils unchanged.
            return utils.UpdateYunReport(id);
        }

        /// <summary>
        /// 删除网格报表
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public YunResponseDTO DeleteReport(string id) {
            YunReportUtils utils = new YunReportUtils (Repository);
            // Returns the response from YunReportUtils unchanged.
            return utils.DeleteYunReport (id);
        }
    }
}
