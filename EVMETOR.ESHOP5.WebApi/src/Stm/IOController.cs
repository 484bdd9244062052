/*
 * Serves Web API requests for sheets whose master rows carry trans_no "IO" by handing an
 * IOAppService to a generic master/detail business controller base. The base class drives the
 * request flow and calls the overrides here. They build filter expressions from a JSON query, pick
 * a sort key from a fixed set of field names, add extra system settings, fill prices for item
 * numbers and recompute detail totals. One extra POST action pages through sheet numbers, and the
 * detail export fills in a default grid flag before handing off to the base.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Application.Sys;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Web.Http;


using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Evmetor.Payments;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class IOController : BaseFSBusinessController<IOMasterDTO, IODetailDTO, IOOrderDTO, IOItemDTO, BaseBarcodeQtyDTO,t_im_sheet_master, t_im_sheet_detail>
    {
        public IOController()
            : base(new IOAppService())
        {
        }

        /// <summary>
        /// Casts the base service back to the IOAppService passed in by the constructor, so members
        /// only that service has can be reached.
        /// </summary>
        protected IOAppService IOAS
        {
            get { return (IOAppService)BaseAS; }
        }

        /// <summary>
        /// 變更供應商時，補完品號的有效價格訊息
        /// </summary>
        protected override List<IODetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId, string curBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // Each item number becomes a detail holding only item_no. Duplicate numbers give
            // duplicate rows, and an empty list returns an empty result.
            List<IODetailDTO> retDTO = new List<IODetailDTO>();
            itemNos.ForEach(p => retDTO.Add(new IODetailDTO
            {
                item_no = p
            }));

            // CompletePriceInfo fills the price fields on these same DTO instances, so the list
            // returned is the one that was filled.
            IOAS.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);

            return retDTO;
        }

        protected override List<Expression<Func<t_im_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            // Each condition is added as its own expression. A key that is absent, or whose value
            // is empty, adds nothing.
            var whereList = new List<Expression<Func<t_im_sheet_master, bool>>>();

            if (data["beginDate"] != null)
            {
                DateTime? bDate = data["beginDate"].ToObject<DateTime?>();
                if (bDate != null)
                {
                    whereList.Add(m => m.oper_date >= bDate);
                }
            }
            if (data["endDate"] != null)
            {
                DateTime? eDate = data["endDate"].ToObject<DateTime?>();
                if (eDate != null)
                {
                    // Pushes the end date to 23:59:59 of that day so the whole day is included.
                    // For example, a date at 00:00 becomes 23:59:59 the same day.
                    eDate = eDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    whereList.Add(m => m.oper_date <= eDate);
                }
            }
            if (data["memo"] != null)
            {
                var memo = data["memo"].ToObject<string>();
                if (!string.IsNullOrEmpty(memo))
                {
                    whereList.Add(m => m.memo.Contains(memo));
                }
            }
            if (data["sheetNo"] != null)
            {
                var sheetNo = data["sheetNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(sheetNo))
                {
                    whereList.Add(m => m.sheet_no.Contains(sheetNo));
                }
            }
            if (data["operId"] != null)
            {
                var operId = data["operId"].ToObject<string>();
                if (!string.IsNullOrEmpty(operId))
                {
                    whereList.Add(m => m.oper_id == operId);
                }
            }

            if(data["approved"] != null)
            {
                // The comparison ignores case. "true" in any casing keeps only approve_flag "1",
                // "all" adds no filter, and any other value keeps rows whose flag is not "1".
                string approved = data["approved"].ToObject<string>().ToUpper();
                if(approved != "ALL")
                {
                    if (approved == "TRUE")
                        whereList.Add(e => (e.approve_flag == "1"));
                    else
                        whereList.Add(e => (e.approve_flag != "1"));
                }
            }
            // This condition is added on every call, whatever the input, so only IO sheets are
            // returned.
            whereList.Add(m => m.trans_no == "IO");
            if (data["branchNo"] != null)
            {
                var branchNo = data["branchNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(branchNo))
                {
                    whereList.Add(m => m.branch_no == branchNo);
                }
            }

            // Operators other than "1001" only see sheets from the branches they are granted.
            if (CurrentOperId != "1001")
            {

                GrantBranchDTO grantbranchdto = new GrantBranchDTO();
                IOperGrantService grant_ser = new OperGrantService();
                GrantBranch grant_branch_list= grant_ser.GetGrantBranchForSheet1(CurrentOperId, CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo);
                grantbranchdto.grantBraList = grant_branch_list.GrantBranchNoList();
                // Only the first four characters of branch_no are compared with the granted list,
                // so a branch "0001A" matches a grant of "0001".
                whereList.Add(m =>grantbranchdto.grantBraList.Contains(m.branch_no.Substring(0,4))); 
            }

            return whereList;
        }

        protected override Expression<Func<IOOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<IOOrderDTO, object>> func = null;
            // Missing sort or order values count as empty. The order is ascending only when it is
            // exactly "asc", and any other value gives descending.
            string sortField = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            string order = data["order"] != null ? data["order"].ToObject<string>() : "";
            asc = order == "asc";

            // An empty or unknown sort field leaves func null, so this method supplies no
            // ordering.
            if (!string.IsNullOrEmpty(sortField))
            {
                switch (sortField)
                {
                    case "sheet_no":
                        func = e => e.sheet_no;
                        break;
                    case "approved":
                        func = e => new
                        {
                            e.approved
                        };
                        break;
                    case "branch_name":
                        func = e => e.branch_name;
                        break;
                    case "oper_date":
                        func = e => new
                        {
                            e.oper_date
                        };
                        break;
                    case "sheet_amt":
                        func = e => new
                        {
                            e.sheet_amt
                        };
                        break;
                }
            }
            return func;
        }

        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            base.BuildSubOrderSystemSetting(setting);
            // Runs after the base settings are built. JObject.Add throws if a property named
            // queryDayRange is already there.
            setting.Add(new JProperty("queryDayRange", IOAS.QueryDayRange));
        }

        /// <summary>
        /// 匯出明細檔
        /// </summary>
        /// <param name="data">匯出參數</param>
        /// <returns>匯出資料</returns>
        [HttpPost]
        public override ExportResponseDTO ExportDetail(JObject data)
        {
            // "IOGrid" is used only when the caller did not send its own gridFlag.
            if (data["gridFlag"]==null)
            {
                data.Add("gridFlag", "IOGrid");
            }
            return base.ExportDetail(data);
        }

        /// <summary>
        /// 查詢申請單號明細
        /// </summary>
        /// <param name="data">查詢參數</param>
        /// <returns>明細分頁資料</returns>
        [HttpPost]
        public GridResponseDTO<object> QuerySheetNoList([FromBody]JObject data)
        {
            GridResponseDTO<object> retDTO = new GridResponseDTO<object>();

            try
            {
                //空的參數
                if (data == null)
                {
                    // Each missing argument ends the call with success false and a message naming
                    // that argument.
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "data");
                    return retDTO;
                }
                if (data["rows"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "rows");
                    return retDTO;
                }

                if (data["page"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "page");
                    return retDTO;
                }

                int? pageRows = data["rows"].ToObject<int?>();
                int? pageNo = data["page"].ToObject<int?>();
                // Hyphens are removed from the search text, so "A-12-3" becomes "A123". A missing
                // query becomes an empty string.
                string sheet_no = (data["query"] == null ? "" : data["query"].ToObject<string>()).Replace("-", "");
               
                int total;
                // The fixed "DO" argument and the current branch trade type go to the service
                // along with the paging values, and the total comes back through the out
                // parameter.
                var list = IOAS.QuerySheetNoList("DO", CurrentBranchTradeType,sheet_no, pageNo, pageRows, out total);

                // With no matches, rows stays empty, but total is still set.
                if (list != null && list.Count > 0)
                    retDTO.rows.AddRange(list);

                retDTO.total = total;
                return retDTO;
            }
            catch (Exception ex)
            {
                // Any exception becomes a failed response carrying the exception message instead
                // of an error sent back to the client.
                retDTO.success = false;
                retDTO.message = ex.Message;
                return retDTO;
            }
        }

        protected override void ResumDetailDTO(ref IODetailDTO item)
        {
            base.ResumDetailDTO(ref item);
            // Null price or quantity count as 0. For example, price 10 and quantity 5 give 50.
            item.sale_total = (item.sale_price ?? 0) * (item.real_qty ?? 0);
            // Rate is (sale_total − sub_amt) / sale_total, so a total of 50 and a sub_amt of 40
            // give 0.2. A zero or null total gives 0 and avoids dividing by zero.
            item.avg_rate = item.sale_total == 0 || item.sale_total == null ? 0 : ((item.sale_total - (item.sub_amt ?? 0)) / item.sale_total);
        }

        
    }
}
