/*
 * Looks up a customer by number and checks whether the caller's branch or area may see it. It also
 * lists item brands and counters whose codes or names contain search text. The customer check
 * depends on the system variable adm_customer_type, the caller's login branch, the isArea flag and
 * b_branch. The brand queries limit results by the operator's brand data rights when price data
 * authorization is on. All lookups go through the injected services and Repository, and the
 * results are mapped to DTOs.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Common {
    public partial class CommonAppService : BaseAppService {
        /// <summary>
        /// Returns the number of matching customers. It returns 0 for a blank id, an unknown id, a
        /// hidden customer or a frozen customer, and returns 1 with custDTO filled when one visible
        /// customer matches. msg is set on every 0 result except a blank id.
        /// </summary>
        public int QueryCustomerById(string id, string operId, string loginBranch, bool isArea, string b_branch, string areaNo, out CustomerDTO custDTO, ref string msg) {
            custDTO = null;
            // A whitespace-only id returns 0 and leaves msg unchanged.
            if (string.IsNullOrEmpty(id.Trim())) {
                return 0;
            }
            List<t_bd_supcust_info> cusl = _cusSrv.GetCustomers(id);
            string type = GetSystemValByVarId("adm_customer_type", "3");// 0是门店, 1是管理区域 , 2是门店级联，3是管理区域和门店级联
            // Only the first four characters of b_branch are kept: "0102A" becomes "0102". A value
            // shorter than four characters becomes "", which the area checks below read as "no
            // branch given".
            b_branch = (!string.IsNullOrEmpty(b_branch) && b_branch.Length >= 4) ? b_branch.Substring(0, 4) : "";
            if (cusl == null || cusl.Count == 0) {//客户不存在
                msg = string.Format("客户【{0}】不存在！", id);
                return 0;
            }
            // Visibility and freeze checks run only when exactly one customer matches.
            if (cusl.Count == 1) {
                t_bd_supcust_info cusp = cusl.First();
                // Operator "1001" and type "1" skip the branch visibility check entirely.
                if (operId != "1001" && type != "1") {
                    bool hasCus=false;
                    if (type == "2") {//门店级联：收银员登录，只能查看本门店客户档案。店长登录，可以查看各个门店，但不能查看总部客户档案
                        if (isArea) {
                            // With no branch given, the customer is visible only if other1 names a
                            // branch whose branch_clsno starts with areaNo. Otherwise other1 must
                            // equal b_branch after trimming.
                            hasCus = b_branch == "" ? Repository.t_bd_branch_info.FirstOrDefault(e => e.branch_no == (cusp.other1 ?? "").Trim() && e.branch_clsno.StartsWith(areaNo.Trim())) != null : (cusp.other1 ?? "").Trim() == b_branch.Trim();
                        } else {
                            if (loginBranch == "0000") {
                                // Unlike the other tests, this comparison does not trim other1.
                                hasCus = cusp.other1 == b_branch || string.IsNullOrEmpty(cusp.other1);
                            } else {//如果是收银员登录,则只能查看自己门店的客户
                                hasCus = (cusp.other1 ?? "").Trim() == b_branch.Trim();
                            }
                        }
                    } else if (type == "3") {//管理区域和门店级联
                        if (isArea) {
                            if (string.IsNullOrEmpty(b_branch)) {
                                // The query is not run here; it runs only when Any is called on it
                                // below.
                                var branch = Repository.t_bd_branch_info.Where(e => (e.branch_clsno.StartsWith(areaNo.Trim()) || e.branch_no == "0000") && e.branch_no != "0000" && e.trade_type != "1" && e.branch_header == "0000");
                                bool has = false;
                                if (!string.IsNullOrEmpty(cusp.other1)) {
                                    has = branch.Any(e => e.branch_no == cusp.other1.Trim());
                                } else {
                                    has = true;
                                }
                                hasCus = has;
                            } else {
                                // A customer with empty other1, or other1 equal to "0000", is
                                // visible from any selected branch.
                                hasCus = string.IsNullOrEmpty(cusp.other1) || cusp.other1.Trim() == b_branch.Trim() || cusp.other1 == "0000";
                            }

                        } else {
                            // Every path below ends in the same test: other1 equals loginBranch,
                            // is empty, or is "0000".
                            var branchInfo = Repository.t_bd_branch_info.FirstOrDefault(e => e.branch_no == loginBranch);
                            if (branchInfo != null) {
                                if (branchInfo.trade_type == "1") {
                                    hasCus = cusp.other1 == loginBranch || string.IsNullOrEmpty(cusp.other1) || cusp.other1 == "0000";
                                } else {
                                    if (branchInfo.branch_header == "0000") {
                                        hasCus = cusp.other1 == loginBranch || string.IsNullOrEmpty(cusp.other1) || cusp.other1 == "0000";
                                    } else {
                                        hasCus = cusp.other1 == loginBranch || string.IsNullOrEmpty(cusp.other1) || cusp.other1 == "0000";
                                    }
                                }
                            } else {
                                hasCus = cusp.other1 == loginBranch || string.IsNullOrEmpty(cusp.other1) || cusp.other1 == "0000";
                            }
                        }
                    }
                    // A hidden customer gets the same message as a missing one, so callers cannot
                    // tell the two apart.
                    if (!hasCus) {
                        msg = string.Format("客户【{0}】不存在！", id); //登录门店无此客户
                        return 0;
                    }
                }
                // The freeze check runs after the visibility check, so a hidden frozen customer is
                // reported as not existing.
                if (_cusSrv.CheckIsFrozenBussiness(cusp)) {
                    msg = string.Format("客户【{0}】已被冻结业务，禁止发生任何业务！", cusp.supcust_no);
                    return 0;
                }

                // If no operator record is found, the clerk name falls back to the raw oper_id.
                string clerkName = cusp.oper_id;
                t_sys_operator clerk = _operSrv.GetOperator(cusp.oper_id);
                if (clerk != null) {
                    clerkName = clerk.oper_name;
                }

                custDTO = new CustomerDTO {
                    id = cusp.supcust_no,
                    name = cusp.sup_name,
                    tel = cusp.sup_tel,
                    pay_flag = cusp.pay_flag,
                    credit_amt = cusp.credit_amt,
                    check_out_flag = cusp.check_out_flag,
                    check_out_date = cusp.check_out_date,
                    check_out_day = cusp.check_out_day,
                    oper_id = cusp.oper_id,
                    oper_name = clerkName,
                    discount = cusp.discount
                };
                return 1;
            }
            // With several matches, custDTO stays null, msg is untouched, and the count is
            // returned.
            return cusl.Count();
        }

        /// <summary>
        /// Returns brands whose code contains the trimmed id, ordered by code. It returns null for
        /// a blank id, or when a restricted operator has no data rights.
        /// </summary>
        public List<ItemBrandDTO> QueryBrandById(string id, string currentOperId) {
            if (string.IsNullOrEmpty(id.Trim())) {
                return null;
            }
            List<Expression<Func<t_bd_item_brand, bool>>> spl = new List<Expression<Func<t_bd_item_brand, bool>>>();
            IQueryable<t_bd_item_brand> result = this.Repository.t_bd_item_brand.Where(e => e.item_brand.Contains(id.Trim()));

            // The restriction applies only to operators other than "1001", and only while
            // UsePriceDataAuthorization is on.
            if (currentOperId.Trim() != "1001" && _sysSet.UsePriceDataAuthorization()) {
                List<DataRight> dataRight = _operGrant.GetDataRights(currentOperId.Trim());
                if (dataRight != null && dataRight.Count > 0) {
                    // Only the first data right is read. If it is not a brand right, no filter is
                    // added. For brand rights {"01","02"}, brand "0105" is kept and "0301" is
                    // dropped.
                    if (dataRight[0].dataRightType == DataRightType.品牌) {
                        string[] rightStr = dataRight[0].typeList.ToArray();
                        result = result.Where(e => rightStr.Any(x => e.item_brand.StartsWith(x)));
                    }
                } else {
                    return null;
                }
            }

            IQueryable<ItemBrandDTO> listitem = result.OrderBy(c => c.item_brand).Select(c => new ItemBrandDTO() { id = c.item_brand, name = c.item_brandname });

            return listitem.ToList();
        }
        /// <summary>
        /// Collects filter expressions in spl and hands them to Repository.Query with item_brand as
        /// the sort key, the flag true, and the paging values. total is filled by that call.
        /// </summary>
        public List<ItemBrandDTO> QueryBrands(string queryText, string currentOperId, int? pageIndex, int? pageSize, out int total) {
            List<Expression<Func<t_bd_item_brand, bool>>> spl = new List<Expression<Func<t_bd_item_brand, bool>>>();

            // Empty text adds no filter. Otherwise a brand matches if its code or its name
            // contains the text.
            if (!string.IsNullOrEmpty(queryText.Trim())) {
                spl.Add(p => p.item_brand.Contains(queryText.Trim()) || p.item_brandname.Contains(queryText.Trim()));
            }

            if (currentOperId.Trim() != "1001" && _sysSet.UsePriceDataAuthorization()) {
                List<DataRight> dataRight = _operGrant.GetDataRights(currentOperId.Trim());
                // Missing rights add no filter here, instead of returning null. The test is exact
                // membership, not a prefix match: rights {"01"} keep brand "01" but not "0105".
                if (dataRight != null && dataRight.Count > 0 && dataRight[0].dataRightType == DataRightType.品牌) {
                    string[] rightStr = dataRight[0].typeList.ToArray();
                    spl.Add(e => rightStr.ToList().Contains(e.item_brand));
                }
            }
            IQueryable<t_bd_item_brand> result = Repository.Query<t_bd_item_brand, string>(spl, e => e.item_brand, true, pageIndex, pageSize, out total);

            IQueryable<ItemBrandDTO> listitem = result.Select(c => new ItemBrandDTO() { id = c.item_brand, name = c.item_brandname });

            return listitem.ToList();
        }
        /// <summary>
        /// Returns counters whose id contains the trimmed id, ordered by id, with no data-right
        /// filtering. It returns null for a blank id.
        /// </summary>
        public List<ItemCounterDTO> QueryCounterById(string id, string currentOperId) {
            if (string.IsNullOrEmpty(id.Trim())) {
                return null;
            }
            List<Expression<Func<t_rm_counter, bool>>> spl = new List<Expression<Func<t_rm_counter, bool>>>();
            IQueryable<t_rm_counter> result = this.Repository.t_rm_counter.Where(e => e.counter_id.Contains(id.Trim()));
            IQueryable<ItemCounterDTO> listitem = result.OrderBy(c => c.counter_id).Select(c => new ItemCounterDTO() { id = c.counter_id, name = c.counter_name });

            return listitem.ToList();
        }
    }
}
