/*
 * Serves the web API for sheets stored as t_fm_recpay_master and t_fm_recpay_detail rows. It
 * overrides hooks of BaseSheetController to do three things: turn a JSON query into filter
 * expressions and a sort expression, fetch detail rows for a chosen supcust number, and add print
 * and save options to the sheet settings. The ZPAppService handed to the base constructor is
 * shared through BaseAS, and ZPAS casts it back so the controller can reach its own service
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Fim;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Fim
{
    public class ZPController : BaseSheetController<ZPMasterDTO, ZPDetailDTO, ZPOrderDTO, t_fm_recpay_master,
        t_fm_recpay_detail>
    {
        #region Field Properties

        /// <summary>
        /// 获取正确类型的AppService
        /// </summary>
        protected ZPAppService ZPAS
        {
            // The cast succeeds only while BaseAS still holds the ZPAppService created in the
            // constructor.
            get { return (ZPAppService) BaseAS; }
        }

        #endregion

        #region 构造函数

        public ZPController()
            : base(new ZPAppService())
        {
        }

        #endregion

        #region 公用方法
        /// <summary>
        /// 创建查询单据的条件lambda表达式
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_fm_recpay_master, bool>>>
            CreateWhereExpression(JObject data)
        {
            List<System.Linq.Expressions.Expression<Func<t_fm_recpay_master, bool>>> whereList =
                base.CreateWhereExpression(data);
            bool approved;
            // The filter applies only when the value parses as a bool. For example, "true" keeps
            // rows with approve_flag "1", while "yes" fails to parse and adds no filter. Any flag
            // other than "1", including null, counts as unapproved.
            if (data["approved"] != null && bool.TryParse(data["approved"].ToString(), out approved))
            {
                if (approved)
                {
                    whereList.Add(x => x.approve_flag == "1");
                }
                else
                {
                    whereList.Add(x => x.approve_flag != "1");
                }
            }
            // Operator "1001" skips every branch-visibility restriction below.
            if (CurrentOperId != "1001")
            {
                #region

                List<string> lstParent;//本地的上级门市
                List<string> lstChild;//本地的下级门市
                var evmetorRepository = new EvmetorRepository();
                lstParent = new List<string>();
                // Pairs each trade_type "1" branch with every branch whose first four characters
                // equal its number. For example, branch "0001" yields "0001" and "000102".
                var parentQuery = evmetorRepository.t_bd_branch_info
                    .Join(evmetorRepository.t_bd_branch_info, a => a.branch_no, b => b.branch_no.Substring(0, 4),
                        (a, b) => new {a = a, b = b}).Where(parent => parent.a.trade_type == "1")
                    .Select(parent => parent.b.branch_no);

                if (CurrentBranchTradeType == "1")
                {
                    // A branch of trade_type "1" keeps only its own number and the numbers that
                    // extend it.
                    parentQuery = parentQuery.Where(a => a.StartsWith(CurrentBranchNo));
                }
                if (parentQuery.Any())
                {
                    lstParent = parentQuery.ToList();
                }

                lstChild = new List<string>();
                // Takes branches that are not trade_type "5" and whose header is a parent. Each
                // one is then expanded to all branches sharing its four-character prefix. An empty
                // lstParent yields no children.
                var childQuery = from a in evmetorRepository.t_bd_branch_info
                    where a.trade_type != "5" && lstParent.Contains(a.branch_header)
                    select a.branch_no;
                childQuery = childQuery.Join(evmetorRepository.t_bd_branch_info, a => a,
                    b => b.branch_no.Substring(0, 4), (a, b) => b.branch_no);
                if (childQuery.Any())
                {
                    lstChild = childQuery.ToList();
                }

                #endregion


                var isBranchLeague = GlobalContext.Gvar.IsBranchLeague;

                // In league mode, the supcust_no must belong to a child or a parent branch.
                // Otherwise, sheets whose supcust_no is a child branch are excluded.
                if (isBranchLeague)
                {
                    whereList.Add(e => lstChild.Contains(e.supcust_no) || lstParent.Contains(e.supcust_no));
                }
                else
                {
                    //门市不分级的情况下，只能看到自己开的单据
                    whereList.Add(e => !lstChild.Contains(e.supcust_no));
                }
            }
            if (data["customerNo"] != null)
            {

                var customerNo = data["customerNo"].ToObject<string>();
                // An empty customerNo adds no filter.
                if (!string.IsNullOrEmpty(customerNo))
                {
                    whereList.Add(m => m.supcust_no == customerNo);
                }
            }
            if (data["sheetAmt"] != null)
            {

                var sheetAmt = data["sheetAmt"].ToObject<string>();
                decimal sheetAmtm = 0;
                // The comparison is strictly greater than. For example, "100" keeps 100.01 but not
                // 100. Null amounts are dropped, and a value that does not parse adds no filter.
                if (decimal.TryParse(sheetAmt, out sheetAmtm))
                {
                    whereList.Add(e => e.sheet_amt != null && e.sheet_amt > sheetAmtm);
                }
            }

            return whereList;
        }



        /// <summary>
        /// 创建查询单据的排序lambda表达式
        /// </summary>
        protected override Expression<Func<ZPOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<ZPOrderDTO, object>> orderEx = null;
            var sortBy = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            var order = data["order"] != null ? data["order"].ToObject<string>() : "";
            // Only the exact text "asc" sorts ascending. A missing or other value sorts
            // descending.
            asc = order == "asc";
            if (!string.IsNullOrEmpty(sortBy))
            {
                // An empty or unknown sort key leaves orderEx null, and null is what gets
                // returned.
                switch (sortBy)
                {
                    case "sheet_no":
                        orderEx = e => e.sheet_no;
                        break;
                    case "approved":
                        orderEx = e => new { e.approved };
                        break;
                    case "oper_name":
                        orderEx = e => e.oper_name;
                        break;
                    case "oper_date":
                        orderEx = e => new { e.oper_date };
                        break;
                    case "sheet_amt":
                        orderEx = e => new { e.sheet_amt };
                        break;
                    case "sup_name":
                        orderEx = e => new { e.sup_name };
                        break;
                    case "confirm_manName":
                        orderEx = e => new { e.confirm_manName };
                        break;
                    case "memo":
                        orderEx = e => new { e.memo };
                        break;
                }
            }

            return orderEx;
        }

        #endregion

        #region 其他方法

        [HttpPost]
        public GridResponseDTO<ZPDetailDTO> GetZPDTOBySelectedSupcustNo([FromBody] JObject obj)
        {
            GridResponseDTO<ZPDetailDTO> result = new GridResponseDTO<ZPDetailDTO>();
            string supcustNo = obj["supcustNo"] != null ? obj["supcustNo"].ToObject<string>() : "";
            string branchNo = CurrentBranchNo;
            string message = string.Empty;

            // The service reports problems through message. Its rows are still returned and
            // counted even when a message is present.
            List<ZPDetailDTO> grdDetailDto = ZPAS.GetZPDTOBySelectedSupcustNo(supcustNo, branchNo, out message);
            result.rows.AddRange(grdDetailDto);
            result.total = grdDetailDto.Count;

            // Success is true exactly when the service returned no message.
            if (!string.IsNullOrEmpty(message))
            {
                result.success = false;
            }
            else
            {
                result.success = true;
            }

            result.message = message;

            return result;
        }
        #endregion
        /// <summary>
        /// 添加单据的打印、保存等系统设置
        /// </summary>
        /// <param name="setting"></param>
        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            // The base settings are written first. JObject.Add throws if a property name is
            // already present, so none of these five names may be added by the base call.
            base.BuildSubOrderSystemSetting(setting);

            setting.Add(new JProperty("printAfterApprove", _sheetAS.PrintAfterApprove));
            setting.Add(new JProperty("promptApproveAfterSave", _sheetAS.PromptApproveAfterSave));
            setting.Add(new JProperty("invalidSaveWhenLargeNum", _sheetAS.InvalidSaveWhenLargeNum));
            setting.Add(new JProperty("printBranch", _sheetAS.PrintBranch));
            setting.Add(new JProperty("autoSave", _sheetAS.AutoSave));
        }
    }
}
