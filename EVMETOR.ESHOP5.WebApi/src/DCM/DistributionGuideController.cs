/*
 * Serves the distribution-guide screen: it lists branches that can receive goods, supplies grid
 * column layouts, queries item data with one column group per receiving branch, and saves
 * distribution sheets. Each action checks its JObject body and reports problems as a DTO with
 * success set to false and a message, rather than as an HTTP error. Actions cast BaseAS back to
 * DistributionGuideAppService and delegate the data work to it. Query names the per-branch columns
 * branch_no plus _f1 to _f5, and SaveSheet reads the _f5 values back by the same names, so the two
 * must stay in step.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    /// <summary>
    /// 配送指导
    /// </summary>
    public class DistributionGuideController : BaseController
    {
        /// <summary>
        /// Hands a DistributionGuideAppService to the base controller; each action recovers it with
        /// an "as" cast on BaseAS, so a different service type here would make those casts yield
        /// null.
        /// </summary>
        public DistributionGuideController()
            : base(new DistributionGuideAppService())
        { }


        /// <summary>
        /// The base settings are built first, then two values are appended under the client-facing
        /// keys zeroStock and onlyHQ. JObject.Add throws on a duplicate property name, so the base
        /// method must not already use these keys.
        /// </summary>
        protected override void BuildSystemSetting(JObject setting)
        {
            base.BuildSystemSetting(setting);

            //是否关闭0库存错误校验
            ISysSettingService svc = new SysSettingService();
            setting.Add(new JProperty("zeroStock", svc.GetSystemValByVarId("prompt_zero", null)));
            setting.Add(new JProperty("onlyHQ", svc.GetSystemValByVarId("prompt_zero_OnlyHQ", null)));
        }

        /// <summary>
        /// 查询分店
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<BranchDTO> QueryBranch([FromBody]JObject data)
        {
            // Every exit from this action returns this object; on a validation failure it carries
            // no rows.
            GridResponseDTO<BranchDTO> retObj = new GridResponseDTO<BranchDTO>();

            if (data == null)
            {
                retObj.success = false;
                retObj.message = string.Format(Message.ArgNull, "data");

                return retObj;
            }

            // filterTradeType is the only required filter; clsNo and query stay empty strings when
            // the client omits them.
            if (data["filterTradeType"] == null)
            {
                retObj.success = false;
                retObj.message = string.Format(Message.ArgNull, "filterTradeType");

                return retObj;
            }

            string clsNo = string.Empty;
            string query = string.Empty;
            string tradeType = data["filterTradeType"].ToString().Trim();



            if (data["clsNo"] != null)
            {
                clsNo = data["clsNo"].ToString().Trim();
            }


            if (data["query"] != null)
            {
                query = data["query"].ToString().Trim();
            }

            // The cast relies on the constructor having passed a DistributionGuideAppService.
            var appService = this.BaseAS as DistributionGuideAppService;

            try
            {
                // The caller's current branch number is passed along with the trade type, class
                // number and free-text query.
                var list = appService.QueryBranch(CurrentBranchNo, tradeType, clsNo, query);


                int totalRecord = 0;

                // A null or empty list leaves rows empty and total at 0; total is simply the count
                // returned, with no paging.
                if (list != null && list.Count > 0)
                {
                    retObj.rows.AddRange(list);

                    totalRecord = list.Count;
                }

                retObj.total = totalRecord;
            }
            catch (Exception ex)
            {
                // Any service exception is turned into a failure response carrying the exception
                // message.
                retObj.success = false;
                retObj.message = ex.Message;
            }

            return retObj;
        }
        /// <summary>
        /// Builds a new list of the eight base item columns on each call: checkbox, item number,
        /// name, barcode, colour, size, head-office stock and out-stock. The type parameter lets
        /// LoadGridColumns use plain GridColumnDTO while Query gets GridColumnExDTO with rowspan
        /// and colspan. Because the instances are new every time, Query can set rowspan on them
        /// without affecting other callers.
        /// </summary>
        private List<T> GetDefaultCols<T>() where T : GridColumnDTO, new()
        {
            var ret = new List<T>() {
            new T
                        {
                            // Selection checkbox column with an empty title; unlike the other
                            // columns it has checkbox set to true.
                            field="ck",
                            title="",
                            width=60,
                            align="center",
                            halign="center",
                            formatter=string.Empty,
                            editor=string.Empty,
                            sortable=false,
                            hidden=false,
                            checkbox=true,
                            isPrint="1",
                            editable=false
                        },
                         new T
                        {
                            field="item_no",
                            title="款号",
                            width=100,
                            align="left",
                            halign="center",
                            formatter=string.Empty,
                            editor=string.Empty,
                            sortable=false,
                            hidden=false,
                            checkbox=false,
                            isPrint="1",
                            editable=false
                        },
                        new T
                        {
                            field="item_name",
                            title="商品名称",
                            width=120,
                            align="left",
                            halign="center",
                            formatter=string.Empty,
                            editor=string.Empty,
                            sortable=false,
                            hidden=false,
                            checkbox=false,
                            isPrint="1",
                            editable=false
                        },
                             new T
                        {
                            field="item_barcode",
                            title="子码",
                            width=100,
                            align="left",
                            halign="center",
                            formatter=string.Empty,
                            editor=string.Empty,
                            sortable=false,
                            hidden=false,
                            checkbox=false,
                            isPrint="1",
                            editable=false
                        },
                        new T
                        {
                            field="color_name",
                            title="花色",
                            width=80,
                            align="left",
                            halign="center",
                            formatter=string.Empty,
                            editor=string.Empty,
                            sortable=false,
                            hidden=false,
                            checkbox=false,
                            isPrint="1",
                            editable=false
                        },
                        new T
                        {
                            field="size_name",
                            title="尺码",
                            width=80,
                            align="left",
                            halign="center",
                            formatter=string.Empty,
                            editor=string.Empty,
                            sortable=false,
                            hidden=false,
                            checkbox=false,
                            isPrint="1",
                            editable=false
                        },
                        new T
                        {
                            field="head_stock",
                            title="总仓库存",
                            width=80,
                            align="right",
                            halign="center",
                            formatter="qty",
                            editor=string.Empty,
                            sortable=false,
                            hidden=false,
                            checkbox=false,
                            isPrint="1",
                            editable=false
                        },
                        new T
                        {
                            field="out_stock",
                            title="发货仓库库存",
                            width=100,
                            align="right",
                            halign="center",
                            formatter="qty",
                            editor=string.Empty,
                            sortable=false,
                            hidden=false,
                            checkbox=false,
                            isPrint="1",
                            editable=false
                        }
            };

            return ret;

        }
        /// <summary>
        /// 加载列头栏位
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public LoadGridColumnsResponseDTO LoadGridColumns([FromBody]JObject data)
        {
            LoadGridColumnsResponseDTO response = new LoadGridColumnsResponseDTO();

            // The data argument is ignored, and only the eight fixed columns are returned; the
            // per-branch columns come from Query, which needs the selected branches.
            response.columns = GetDefaultCols<GridColumnDTO>();


            return response;
        }

        /// <summary>
        /// 查询商品信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public object Query([FromBody]JObject data)
        {
            // On success Query returns an anonymous object with rows, columns and success, and on
            // failure this BaseResponseDTO, so clients must handle both shapes.
            BaseResponseDTO retObj = new BaseResponseDTO();

            if (data == null)
            {
                retObj.success = false;
                retObj.message = string.Format(Message.ArgNull, "data");

                return retObj;
            }

            // outBranch is only checked for presence here; its value travels to the service inside
            // the full data object.
            if (data["outBranch"] == null)
            {
                retObj.success = false;
                retObj.message = string.Format(Message.ArgNull, "outBranch");

                return retObj;
            }

            if (data["inBranches"] == null)
            {
                retObj.success = false;
                retObj.message = string.Format(Message.ArgNull, "inBranches");

                return retObj;
            }

            var appService = this.BaseAS as DistributionGuideAppService;

            var inBranches = data["inBranches"].ToObject<string[]>();

            try
            {
                // Branch records are looked up from the requested numbers, and the branch_no
                // values from those records, not the raw input, are sent to the query. The order
                // of bList also sets the order of the branch column groups.
                var bList = appService.GetBranchInfo(inBranches);

                // The whole request body is forwarded, so any further filters in it reach the
                // service unchanged.
                var dt = appService.Query(data, CurrentBranchNo, bList.Select(b => b.branch_no).ToArray());


                //动态增加列头栏位

                List<object> cols = new List<object>();

                //基本信息
                var dset1 = GetDefaultCols<GridColumnExDTO>();
                // The base columns span both header rows, because the branch groups take two rows:
                // a name row and a row of detail columns.
                foreach (var c in dset1)
                {
                    c.rowspan = 2;
                }

                // cols is a list of header rows. Its first entry is the top header row, which
                // holds the base columns, the branch groups and the summary columns.
                cols.Add(dset1);

                //分店列
                var dset2 = new List<GridColumnExDTO>();
                // The second header row is added while still empty; it is the same list object, so
                // the branch columns added to it later appear in cols.
                cols.Add(dset2);

                // With two branches the top row ends up with 8 base entries, 2 group headers and 6
                // summary columns (16 entries), and the second row has 10 leaf columns.
                foreach (var b in bList)
                {
                    // The group header has an empty field and colspan 5, so it sits above exactly
                    // the five leaf columns added below for the same branch.
                    dset1.Add(new GridColumnExDTO
                    {
                        field = string.Empty,
                        title = b.branch_name,
                        width = 400,
                        align = "left",
                        halign = "center",
                        formatter = string.Empty,
                        editor = string.Empty,
                        sortable = false,
                        hidden = false,
                        checkbox = false,
                        isPrint = "1",
                        editable = false,
                        colspan = 5
                    });

                    // Leaf field names join branch_no to a suffix; branch B01, for example, yields
                    // B01_f1 through B01_f5, which must match the column names in the returned
                    // table.
                    dset2.Add(new GridColumnExDTO
                    {
                        field = b.branch_no + "_f1",
                        title = "销售数量",
                        width = 80,
                        align = "right",
                        halign = "center",
                        formatter = "qty",
                        editor = string.Empty,
                        sortable = false,
                        hidden = false,
                        checkbox = false,
                        isPrint = "1",
                        editable = false
                    });
                    dset2.Add(new GridColumnExDTO
                    {
                        field = b.branch_no + "_f2",
                        title = "销售金额",
                        width = 80,
                        align = "right",
                        halign = "center",
                        formatter = "amount",
                        editor = string.Empty,
                        sortable = false,
                        hidden = false,
                        checkbox = false,
                        isPrint = "1",
                        editable = false
                    });
                    dset2.Add(new GridColumnExDTO
                    {
                        field = b.branch_no + "_f3",
                        title = "库存数量",
                        width = 80,
                        align = "right",
                        halign = "center",
                        formatter = "qty",
                        editor = string.Empty,
                        sortable = false,
                        hidden = false,
                        checkbox = false,
                        isPrint = "1",
                        editable = false
                    });
                    dset2.Add(new GridColumnExDTO
                    {
                        field = b.branch_no + "_f4",
                        title = "在途数量",
                        width = 80,
                        align = "right",
                        halign = "center",
                        formatter = "qty",
                        editor = string.Empty,
                        sortable = false,
                        hidden = false,
                        checkbox = false,
                        isPrint = "1",
                        editable = false
                    });
                    // _f5 is the only editable column, using the edBtQtyNumber editor. SaveSheet
                    // reads these same branch_no + "_f5" keys from each detail row as the
                    // quantities to distribute.
                    dset2.Add(new GridColumnExDTO
                    {
                        field = b.branch_no + "_f5",
                        title = "配送数量",
                        width = 80,
                        align = "right",
                        halign = "center",
                        formatter = "custqty",
                        editor = "edBtQtyNumber",
                        sortable = false,
                        hidden = false,
                        checkbox = false,
                        isPrint = "1",
                        editable = true
                    });
                }

                // The summary columns go at the end of the top row, after every branch group; with
                // rowspan 2 they need no cells in the second row.
                dset1.Add(new GridColumnExDTO
                {
                    field = "sum_stock_qty",
                    title = "总库存数",
                    width = 80,
                    align = "right",
                    halign = "center",
                    formatter = "qty",
                    editor = string.Empty,
                    sortable = false,
                    hidden = false,
                    checkbox = false,
                    isPrint = "1",
                    editable = false,
                    rowspan = 2
                });
                dset1.Add(new GridColumnExDTO
                {
                    field = "sum_pos_qty",
                    title = "总销售数",
                    width = 80,
                    align = "right",
                    halign = "center",
                    formatter = "qty",
                    editor = string.Empty,
                    sortable = false,
                    hidden = false,
                    checkbox = false,
                    isPrint = "1",
                    editable = false,
                    rowspan = 2
                });

                dset1.Add(new GridColumnExDTO
                {
                    field = "sum_pos_amt",
                    title = "总销售金额",
                    width = 80,
                    align = "right",
                    halign = "center",
                    formatter = "amount",
                    editor = string.Empty,
                    sortable = false,
                    hidden = false,
                    checkbox = false,
                    isPrint = "1",
                    editable = false,
                    rowspan = 2
                });

                // The field name must match the column name in the returned table exactly as
                // spelled here. Its dateNotBySetting formatter differs from the other date-free
                // columns.
                dset1.Add(new GridColumnExDTO
                {
                    field = "newprod_tiem",
                    title = "上市时间",
                    width = 100,
                    align = "left",
                    halign = "center",
                    formatter = "dateNotBySetting",
                    editor = string.Empty,
                    sortable = false,
                    hidden = false,
                    checkbox = false,
                    isPrint = "1",
                    editable = false,
                    rowspan = 2
                });

                dset1.Add(new GridColumnExDTO
                {
                    field = "season_name",
                    title = "季节",
                    width = 80,
                    align = "left",
                    halign = "center",
                    formatter = string.Empty,
                    editor = string.Empty,
                    sortable = false,
                    hidden = false,
                    checkbox = false,
                    isPrint = "1",
                    editable = false,
                    rowspan = 2
                });
                dset1.Add(new GridColumnExDTO
                {
                    field = "price",
                    title = "进价",
                    width = 80,
                    align = "right",
                    halign = "center",
                    formatter = "price",
                    editor = string.Empty,
                    sortable = false,
                    hidden = false,
                    checkbox = false,
                    isPrint = "1",
                    editable = false,
                    rowspan = 2
                });

                // The table is returned as rows next to the two-row column layout, so the client
                // can build the header and bind the data from one response.
                var response = new { rows = dt, columns = cols, success = true };

                return response;
            }
            catch (Exception ex)
            {
                // Failures from the branch lookup, the query or column building all end here with
                // the exception message.
                retObj.success = false;
                retObj.message = ex.Message;
            }

            return retObj;
        }



        /// <summary>
        /// 保存配送单
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponseDTO SaveSheet([FromBody]JObject data)
        {
            // The checks run in a fixed order, and the first missing or empty argument decides the
            // message. The quantity checks run only once all arguments are present.
            BaseResponseDTO retObj = new BaseResponseDTO();

            if (data == null)
            {
                retObj.success = false;
                retObj.message = string.Format(Message.ArgNull, "data");

                return retObj;
            }

            if (data["outBranch"] == null)
            {
                retObj.success = false;
                retObj.message = string.Format(Message.ArgNull, "outBranch");

                return retObj;
            }

            if (data["details"] == null)
            {
                retObj.success = false;
                retObj.message = string.Format(Message.ArgNull, "details");

                return retObj;
            }


            if (data["doSheet"] == null)
            {
                retObj.success = false;
                retObj.message = string.Format(Message.ArgNull, "doSheet");

                return retObj;
            }

            if (data["dySheet"] == null)
            {
                retObj.success = false;
                retObj.message = string.Format(Message.ArgNull, "dySheet");

                return retObj;
            }

            var outBranch = data["outBranch"].ToString().Trim();
            var inBranches = data["inBranches"].ToObject<string[]>();
            // Each detail is one grid row as sent by the client, holding item fields plus the
            // branch_no + "_f5" quantities.
            var details = data["details"].ToList();
            var doSheet = data["doSheet"].ToString().Trim();
            var dySheet = data["dySheet"].ToString().Trim();

            int sheetFlag = 0;

            // The checks below reject values that are present but empty after trimming.
            if (outBranch.Length == 0)
            {
                retObj.success = false;
                retObj.message = "出库仓库不能为空！";

                return retObj;
            }

            if (inBranches.Length == 0)
            {
                retObj.success = false;
                retObj.message = "配送分店不能为空！";

                return retObj;
            }
            if (details.Count == 0)
            {
                retObj.success = false;
                retObj.message = "商品明细不能为空！";

                return retObj;
            }


            // Only the exact string "1" switches a sheet type on. The flag works like two bits:
            // dySheet alone gives 1, doSheet alone gives 2, and both give 3.
            if (doSheet == "1" && dySheet == "1")
            {
                sheetFlag = 3;
            }
            else if (dySheet == "1")
            {
                sheetFlag = 1;
            }
            else if (doSheet == "1")
            {
                sheetFlag = 2;
            }

            // If neither sheet type is requested the flag stays 0, and the request is rejected
            // before any quantity checks.
            if (sheetFlag == 0)
            {
                retObj.success = false;
                retObj.message = "未指定生成单据类型！";

                return retObj;
            }


            //数据校验
            StringBuilder errMsg = new StringBuilder();

            // For each row, the _f5 quantities of every receiving branch are summed. A missing key
            // counts as 0, and a negative value is reported and left out of the sum. Example:
            // branches A and B with A_f5 = 3 and no B_f5 give a total of 3 and pass; A_f5 = -1
            // with B_f5 = 0 gives an invalid-quantity error for A and a zero-total error for the
            // row.
            foreach (JToken t in details)
            {
                // item_no and item_barcode are read from each row to identify it in the error
                // messages.
                string item_no = t["item_no"].ToString().Trim();
                string barCode = t["item_barcode"].ToString().Trim();
                decimal qtySum = 0;

                foreach (var b in inBranches)
                {
                    string postFixCode = b + "_f5";

                    decimal qty = 0;

                    if (t[postFixCode] != null)
                    {
                        qty = t[postFixCode].ToObject<decimal>();
                    }

                    if (qty < 0)
                    {

                        // Each message ends with an HTML line break for the client and a newline,
                        // and the quantity is shown with two decimals.
                        errMsg.AppendFormat("分店[{0}]，款号[{1}]，子码[{2}]配送数量无效({3:F2})<br />{4}", b, item_no, barCode, qty, Environment.NewLine);
                    }
                    else
                    {
                        qtySum += qty;
                    }
                }

                // A row whose valid quantities add up to zero across all branches is rejected, so
                // every saved row distributes something.
                if (qtySum == 0)
                {
                    errMsg.AppendFormat("款号[{0}]，子码[{1}]总配送数量为0<br />{2}", item_no, barCode, Environment.NewLine);
                }
            }

            // All rows are checked before this point, so the client gets every problem in one
            // message and nothing is saved if any row fails.
            if (errMsg.Length > 0)
            {
                retObj.success = false;
                retObj.message = errMsg.ToString();

                return retObj;
            }


            //保存数据
            var appService = this.BaseAS as DistributionGuideAppService;

            try
            {
                // The raw detail tokens go to the service together with the operator, the current
                // branch and the sheet flag. Success comes from the result's StateCode, and the
                // service message is passed through either way.
                Result result = appService.SaveSheet(outBranch, inBranches, details, CurrentOperId, CurrentBranchNo, sheetFlag);

                retObj.success = result.StateCode == StateCode.Success;
                retObj.message = result.Message;

            }
            catch (Exception ex)
            {
                // Exceptions thrown while saving are reported as a failure with their message.
                retObj.success = false;
                retObj.message = ex.Message;
            }

            return retObj;

        }
    }
}
