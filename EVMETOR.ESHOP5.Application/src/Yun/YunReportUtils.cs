/*
 * Connects this application to a remote report catalogue over HTTP and installs downloaded reports
 * locally. The constructor builds one Basic Authorization header from encrypted app and lock keys,
 * and every request sends it. The catalogue calls fetch report types, report lists or a single
 * report's configuration, and filter out the system type and, unless ShowAlphaVersionReport is
 * set, the alpha type. The install calls download a report's zip attachment into the temp
 * directory and extract it. They move the grid and print JSON files into mapped web folders, then
 * drop and recreate the report's stored procedure from the bundled SQL. Metadata writers store
 * report rows, parameter rows and menu rows in one transaction, and static helpers derive file
 * names from a report code and compare dotted version strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.Yun
{
    /// <summary>
    /// Instances share the repository and the auth header built once in the constructor; the static
    /// helpers use only the shared WebHelper.
    /// </summary>
    public class YunReportUtils
    {
        /// <summary>
        /// Report type number that GetYunReportType always drops and GetAllYunReports drops unless
        /// containsSystemRpts is true.
        /// </summary>
        public const string SYSTEM_REPORT_TYPE_NO = "100A";
        /// <summary>
        /// Report type number kept in type and report lists only while ShowAlphaVersionReport is
        /// true.
        /// </summary>
        public const string ALPHA_REPORT_TYPE_NO = "100B";

        private const string DROP_PROC_SQL = "IF EXISTS (SELECT 1 FROM sysobjects WHERE xtype = 'P' AND name = @ProcName) BEGIN DECLARE @dropSql NVARCHAR(300) = N'DROP PROCEDURE ' + QUOTENAME(@ProcName); EXEC(@dropSql) END";

        private readonly string _apiUrl = string.Empty;
        /// <summary>
        /// Full Authorization header value, "Basic " plus the encoded credentials; it is set only
        /// in the constructor.
        /// </summary>
        private readonly string _authCode = string.Empty;
        private EvmetorRepository _rep;
        /// <summary>
        /// Static so the static CreateGridFile can map virtual base paths to physical folders as
        /// well as the instance methods.
        /// </summary>
        private static WebHelper _webHelper = new WebHelper();

        /// <summary>
        /// 是否显示Alpha版报表
        /// </summary>
        public bool ShowAlphaVersionReport { get; set; }

        public YunReportUtils(EvmetorRepository rep)
        {
            _rep = rep;
            _apiUrl = "https://saas.reportcloud.example";

            // The same secret key encrypts both the lock key and the app code, so both halves of
            // the credential depend on it.
            var secretKey = BaseApiModel.GetSecretKey();
            var lockKey = EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.LockKey;
            lockKey = RsaHelper.YunPlatformEncrypt(lockKey, secretKey);

            var appCode = RsaHelper.YunPlatformEncrypt(EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.AppCode, secretKey);
            // Joins the two encrypted values as "appCode:lockKey", the user:password shape of HTTP
            // Basic authentication, then Base64-encodes the UTF-8 bytes.
            appCode = string.Format("{0}:{1}", appCode, lockKey);
            appCode = Convert.ToBase64String(Encoding.UTF8.GetBytes(appCode));
            _authCode = "Basic " + appCode;
        }

        /// <summary>
        /// 获取云端报表分类
        /// </summary>
        /// <returns></returns>
        public List<YunRptTypeDTO> GetYunReportType()
        {
            // Any rejected status, empty body or non-array JSON yields this empty list rather than
            // an exception.
            var rpts = new List<YunRptTypeDTO>();

            var jsonStr = string.Empty;
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("Authorization", _authCode);
                // Blocks on .Result, so transport failures surface as an AggregateException. The
                // body is empty; the plain app code goes in the query string while the header
                // carries the encrypted form.
                var resp = client.PostAsync(string.Format("{0}/api/v2report/FetchReportType?code={1}", _apiUrl, GlobalContext.Gvar.AppCode), new StringContent("")).Result;
                if (resp.StatusCode != HttpStatusCode.OK)
                {
                    return rpts;
                }

                jsonStr = resp.Content.ReadAsStringAsync().Result;
            }

            if(string.IsNullOrEmpty(jsonStr))
            {
                return rpts;
            }
            // JToken.Parse throws on malformed JSON; this method has no catch, so that reaches the
            // caller.
            var jToken = JToken.Parse(jsonStr);
            if (jToken.Type != JTokenType.Array)
            {
                return rpts;
            }

            var arry = (JArray)jToken;
            foreach (var tk in arry.Children())
            {
                // Both values are trimmed before the checks below, so padded type numbers still
                // match the constants and duplicate ids.
                var typeNo = tk["ReportTypeNo"].ToObject<string>().Trim();
                var typeName = tk["ReportTypeName"].ToObject<string>().Trim();
                // Skips blank numbers or names, repeats of an id already added (the first entry
                // wins), and the system type. For example, two entries with id "A1" named "X" then
                // "Y" give a single {A1, X}.
                if (string.IsNullOrWhiteSpace(typeNo) ||
                    string.IsNullOrWhiteSpace(typeName) ||
                    rpts.Exists(t => t.id == typeNo) ||
                    string.Equals(typeNo, YunReportUtils.SYSTEM_REPORT_TYPE_NO))
                {
                    continue;
                }

                if (string.Equals(typeNo, YunReportUtils.ALPHA_REPORT_TYPE_NO) && !this.ShowAlphaVersionReport)
                {
                    continue;
                }

                rpts.Add(new YunRptTypeDTO { id = typeNo, text = typeName });
            }
            return rpts;
        }

        /// <summary>
        /// 获取所有云报表列表，公共、专属
        /// </summary>
        /// <param name="classNo"></param>
        /// <returns></returns>
        public List<YunReportDTO> GetAllYunReports(string classNo = "", bool containsSystemRpts = false)
        {
            // Filters apply in a fixed order: system type, alpha type, version defaults, then
            // classNo. So asking for classNo equal to SYSTEM_REPORT_TYPE_NO with
            // containsSystemRpts false returns an empty list, because those rows were already
            // removed.
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("Authorization", _authCode);
                var resp = client.PostAsync(string.Format("{0}/api/v2report/FetchReportList?code={1}", _apiUrl, GlobalContext.Gvar.AppCode), new StringContent("")).Result;
                if (resp.StatusCode != HttpStatusCode.OK)
                {
                    // A non-200 status returns an empty list; transport and JSON errors are not
                    // caught here.
                    return new List<YunReportDTO>();
                }
                var str = resp.Content.ReadAsStringAsync().Result;
                var rpts = Newtonsoft.Json.JsonConvert.DeserializeObject<List<YunReportDTO>>(str);

                if(!containsSystemRpts)
                {
                    rpts = rpts.Where(x => !string.Equals(x.TypeNo, SYSTEM_REPORT_TYPE_NO)).ToList();
                }

                if (!this.ShowAlphaVersionReport)
                {
                    rpts = rpts.Where(x => !string.Equals(x.TypeNo, ALPHA_REPORT_TYPE_NO)).ToList();
                }

                // Gives every report a Version and RequiredVer before it reaches callers.
                rpts.ForEach(r => this.AmendYunReportVersoin(r));

                if (!string.IsNullOrEmpty(classNo))
                {
                    rpts = rpts.Where(x => string.Equals(x.TypeNo, classNo)).ToList();
                }

                return rpts;
            }
        }

        private void AmendYunReportVersoin(YunReportDTO rpt)
        {
            if(rpt == null)
            {
                return;
            }

            if(string.IsNullOrEmpty(rpt.Version))
            {
                rpt.Version = "1.1.1.1";
            }

            if (string.IsNullOrEmpty(rpt.RequiredVer))
            {
                rpt.RequiredVer = "1.1.1.1";
            }
        }

        /// <summary>
        /// 获取报表信息
        /// </summary>
        /// <param name="reportId"></param>
        /// <returns></returns>
        public YunReportDTO GetYunReportData(string reportId)
        {
            // Unlike the list methods, this one catches every exception, logs it and returns null.
            // A null result therefore means a rejected status, a transport error or a parse error
            // alike.
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("Authorization", _authCode);
                    var resp = client.PostAsync(string.Format("{0}/api/v2report/FetchReportConf?id={1}", _apiUrl, reportId), new StringContent("")).Result;
                    if (resp.StatusCode != HttpStatusCode.OK)
                    {
                        return null;
                    }
                    var str = resp.Content.ReadAsStringAsync().Result;
                    var d = Newtonsoft.Json.JsonConvert.DeserializeObject<YunReportDTO>(str);
                    this.AmendYunReportVersoin(d);
                    return d;
                }
            }
            catch(Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// 下载远程资源包并解析，然后将解压后的资源文件替换到服务器相应的位置上
        /// </summary>
        /// <param name="report"></param>
        /// <param name="update"></param>
        /// <returns></returns>
        public YunResponseDTO GetYunReportFile(YunReportDTO report, bool update = false)
        {
            // Starts with success false; each early exit below sets only message, and success
            // becomes true only after both files are placed and the procedure is recreated.
            var responseDto = new YunResponseDTO();
            HttpResponseMessage resp;
            // Only the request is made inside the client block; the response body is read after
            // it.
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("Authorization", _authCode);
                resp = client.PostAsync(string.Format("{0}/api/v2report/FetchAttachment?id={1}", _apiUrl, report.Id), new StringContent("")).Result;
                if (resp.StatusCode != HttpStatusCode.OK)
                {
                    responseDto.message = string.Format("文件下载失败：{0}", resp.StatusCode.ToString());
                    return responseDto;
                }
            }

            byte[] datas = resp.Content.ReadAsByteArrayAsync().Result;
            // The zip's name comes from the response's Content-Disposition header, and any temp
            // file of the same name is deleted first so WriteAllBytes starts from an empty file.
            string fileName = resp.Content.Headers.ContentDisposition.FileName;
            string tempDir = Path.GetTempPath();
            string zipFilePath = Path.Combine(tempDir, fileName);
            if (File.Exists(zipFilePath))
            {
                File.Delete(zipFilePath);
            }

            File.WriteAllBytes(zipFilePath, datas);

            // Extracts into a folder named after the zip without its extension, e.g. "RptA01.zip"
            // extracts into "RptA01" under the temp path.
            string extractDir = Path.Combine(tempDir, Path.GetFileNameWithoutExtension(zipFilePath));
            var extractFlag = UnZipClass.DecompressFile(zipFilePath, extractDir, string.Empty);
            if (!extractFlag)
            {
                responseDto.message = "资源包解压失败";
                return responseDto;
            }

            //解析资源包中资源文件，并将解析出来的资源文件拷贝到相应的路径
            YunReportFile gridFileInfo = GetReportFileInfo(report.Code, YunReportFileType.GridJson);
            string serverGridFullPath = Path.Combine(extractDir, gridFileInfo.ServerName);
            if (!File.Exists(serverGridFullPath))
            {
                responseDto.message = "资源包缺少Grid文件";
                return responseDto;
            }

            YunReportFile printFileInfo = GetReportFileInfo(report.Code, YunReportFileType.PrintJson);
            string serverPrintFullPath = Path.Combine(extractDir, printFileInfo.ServerName);
            if (!File.Exists(serverPrintFullPath))
            {
                responseDto.message = "资源包缺少Print文件";
                return responseDto;
            }

            string sqlFullPath = Path.Combine(extractDir, string.Format("{0}.sql", report.QueryName));

            if (!File.Exists(sqlFullPath))
            {
                responseDto.message = "资源包缺少SQL文件";
                return responseDto;
            }

            //备份旧资源文件，将资源文件拷贝到相应的位置
            string localGridFullPath = Path.Combine(_webHelper.MapPath(gridFileInfo.LocalBasePath), gridFileInfo.LocalName);
            string localGridBakPath = string.Format("{0}.bak", localGridFullPath);

            // An existing local file is a conflict unless update is true; then it is renamed to
            // ".bak", replacing any older backup. With update false the grid check aborts before
            // anything is moved, and with update true neither check aborts, so no early return
            // leaves a half-made backup.
            if (File.Exists(localGridFullPath))
            {
                if (update)
                {
                    if (File.Exists(localGridBakPath))
                    {
                        File.Delete(localGridBakPath);
                    }

                    File.Move(localGridFullPath, localGridBakPath);
                }
                else
                {
                    responseDto.message = "Grid文件与本地冲突！";
                    return responseDto;
                }
            }

            string localPrintFullPath = Path.Combine(_webHelper.MapPath(printFileInfo.LocalBasePath), printFileInfo.LocalName);
            string localPrintBakPath = string.Format("{0}.bak", localPrintFullPath);

            if (File.Exists(localPrintFullPath))
            {
                if (update)
                {
                    if (File.Exists(localPrintBakPath))
                    {
                        File.Delete(localPrintBakPath);
                    }

                    File.Move(localPrintFullPath, localPrintBakPath);
                }
                else
                {
                    responseDto.message = "Print文件与本地冲突！";
                    return responseDto;
                }
            }

            string dropProcSql = DROP_PROC_SQL;
            // Read with Encoding.Default, the system's default code page on .NET Framework rather
            // than UTF-8.
            string createProcSql = File.ReadAllText(sqlFullPath, Encoding.Default);
            try
            {
                // File.Move fails if the target exists. Both targets are absent here: they were
                // either checked above or moved to their backups.
                File.Move(serverGridFullPath, localGridFullPath);
                File.Move(serverPrintFullPath, localPrintFullPath);

                // Drops any procedure of that name before recreating it. The create script runs as
                // one batch, so it must hold a single CREATE PROCEDURE with no GO separators.
                _rep.Database.ExecuteSqlCommand(dropProcSql, new SqlParameter("@ProcName", report.QueryName ?? string.Empty));
                _rep.Database.ExecuteSqlCommand(createProcSql);
                responseDto.success = true;
            }
            catch (Exception ex)
            {
                responseDto.message = ex.Message;
                Logger.Error(ex);
                // On update, any backup is moved back over the new file. On a first install, the
                // moved files are deleted and the procedure is dropped again so nothing from this
                // attempt remains.
                if (update)
                {
                    //还原备份的文件
                    if (File.Exists(localGridBakPath))
                    {
                        if (File.Exists(localGridFullPath))
                        {
                            File.Delete(localGridFullPath);
                        }

                        File.Move(localGridBakPath, localGridFullPath);
                    }

                    if (File.Exists(localPrintBakPath))
                    {
                        if (File.Exists(localPrintFullPath))
                        {
                            File.Delete(localPrintFullPath);
                        }

                        File.Move(localPrintBakPath, localPrintFullPath);
                    }
                }
                else
                {
                    //删除粘贴的新文件
                    if (File.Exists(localGridFullPath))
                    {
                        File.Delete(localGridFullPath);
                    }

                    if (File.Exists(localPrintFullPath))
                    {
                        File.Delete(localPrintFullPath);
                    }

                    _rep.Database.ExecuteSqlCommand(dropProcSql, new SqlParameter("@ProcName", report.QueryName ?? string.Empty));
                }
            }

            // Cleanup of the extracted folder and the zip happens only after the try/catch, once
            // the files and SQL steps have been attempted.
            Directory.Delete(extractDir, true);
            File.Delete(zipFilePath);

            return responseDto;
        }

        /// <summary>
        /// Pairs command text with its parameters so a whole list of statements can be built first
        /// and then run in order inside one transaction.
        /// </summary>
        private class SqlCmd
        {
            public string CommandText { get; set; }

            public SqlParameter[] Parameters { get; set; }
        }

        /// <summary>
        /// Builds an insert-if-absent for the report row, a full replacement of its parameter rows
        /// and, when writeMenu is true, a menu row. All run in one transaction; any failure rolls
        /// back every statement and rethrows.
        /// </summary>
        private void CreateMenu(YunReportDTO serverReport, bool writeMenu, string menuId, string branchFlag)
        {
            var sqlCmds = new List<SqlCmd>();

            var sqlCmd = new SqlCmd();
            // The IF NOT EXISTS keeps a repeated call from duplicating the report row. The
            // parameter rows are still deleted and re-inserted each time.
            sqlCmd.CommandText = @"IF NOT EXISTS (SELECT 1 FROM t_yun_report WHERE Id = @Id)
INSERT INTO t_yun_report (Id, Title, TypeNo, Code, QueryName, QueryType, [Desc], Author, DefaultSort, SortOrder, [Version], RequiredVer, MenuId)
VALUES (@Id, @Title, @TypeNo, @Code, @QueryName, @QueryType, @Desc, @Author, @DefaultSort, @SortOrder, @Version, @RequiredVer, @MenuId)";

            // Only Desc is turned from null into an empty string; the other values are passed as
            // read from serverReport.
            sqlCmd.Parameters = new[]
            {
                new SqlParameter("@Id", SqlDbType.VarChar){ Value = serverReport.Id},
                new SqlParameter("@Title", SqlDbType.NVarChar){ Value = serverReport.Title},
                new SqlParameter("@TypeNo", SqlDbType.VarChar){ Value = serverReport.TypeNo},
                new SqlParameter("@Code", SqlDbType.VarChar){ Value = serverReport.Code},
                new SqlParameter("@QueryName", SqlDbType.VarChar){ Value = serverReport.QueryName},
                new SqlParameter("@QueryType", SqlDbType.Int){ Value = serverReport.QueryType},
                new SqlParameter("@Desc", SqlDbType.NVarChar){ Value= serverReport.Desc ?? string.Empty },
                new SqlParameter("@Author", SqlDbType.NVarChar){ Value = serverReport.Author},
                new SqlParameter("@DefaultSort", SqlDbType.VarChar){ Value = serverReport.DefaultSort},
                new SqlParameter("@SortOrder", SqlDbType.VarChar){ Value = serverReport.SortOrder},
                new SqlParameter("@Version", SqlDbType.VarChar){ Value = serverReport.Version},
                new SqlParameter("@RequiredVer", SqlDbType.VarChar){ Value = serverReport.RequiredVer},
                new SqlParameter("@MenuId", SqlDbType.VarChar){ Value = menuId}
            };

            sqlCmds.Add(sqlCmd);

            var sqlCmd2 = new SqlCmd();
            sqlCmd2.CommandText = @"DELETE FROM t_yun_report_param WHERE ReportId = @ReportId";
            // This parameter sets no SqlDbType, so its type is inferred from the value, unlike the
            // typed @ReportId used in the inserts.
            sqlCmd2.Parameters = new[] { 
                new SqlParameter("@ReportId", serverReport.Id)
            };
            // Deleting before inserting is what makes the parameter rows an exact copy of
            // serverReport.Parameters; a null or empty list leaves the report with none.
            sqlCmds.Add(sqlCmd2);

            if (serverReport.Parameters != null && serverReport.Parameters.Count > 0)
            {
                foreach (var param in serverReport.Parameters)
                {
                    var paramSqlCmd = new SqlCmd();
                    paramSqlCmd.CommandText = @"INSERT INTO t_yun_report_param (ReportId, Name, [Desc], DataType, IsUserInput)
VALUES (@ReportId, @Name, @Desc, @DataType, @IsUserInput)";
                    paramSqlCmd.Parameters = new[] { 
                        new SqlParameter("@ReportId", SqlDbType.VarChar){ Value = serverReport.Id },
                        new SqlParameter("@Name", SqlDbType.VarChar){ Value = param.Name },
                        new SqlParameter("@Desc", SqlDbType.NVarChar){ Value = param.Desc },
                        new SqlParameter("@DataType", SqlDbType.VarChar){ Value = param.DataType},
                        new SqlParameter("@IsUserInput", SqlDbType.Bit){ Value = param.IsUserInput }
                    };

                    sqlCmds.Add(paramSqlCmd);
                }
            }

            if (writeMenu)
            {
                var menuUrl = serverReport.GetYunReportMenuUrl();
                var sqlCmd3 = new SqlCmd();
                // The menu row always points at the fixed YunReport page with constant type and
                // flag values. menu_id is the same menuId stored in t_yun_report.MenuId, which
                // links the two rows.
                sqlCmd3.CommandText = @"INSERT INTO t_sys_menu (menu_id, menu_name, menu_code, menu_type, open_type, open_parameter, branch_flag, normal_flag, flag1, flag2, flag3, memo, menu_order)
VALUES (@menu_id, @menu_name, '~/WebPages/Yun/YunReport.aspx', 'REPT', 'S', '', @branch_flag, 'D8', '0', '0', '0', '', 0)";
                sqlCmd3.Parameters = new[]{
                    new SqlParameter("@menu_id", SqlDbType.VarChar){ Value = menuId },
                    new SqlParameter("@menu_name", SqlDbType.VarChar){ Value = string.Format("&nbsp;{0}&nbsp;", serverReport.Title) },
                    new SqlParameter("@branch_flag", SqlDbType.VarChar){ Value = branchFlag }
                };
                sqlCmds.Add(sqlCmd3);
            }

            using (var trans = _rep.Database.BeginTransaction())
            {
                try
                {
                    foreach (var sql in sqlCmds)
                    {
                        _rep.Database.ExecuteSqlCommand(sql.CommandText, sql.Parameters);
                    }

                    trans.Commit();
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Rewrites only the descriptive, sort and version columns. TypeNo, Code, QueryName,
        /// QueryType and MenuId stay as created, and no menu row is touched. Parameters are
        /// replaced the same way as in CreateMenu, inside one transaction.
        /// </summary>
        private void UpdateMenu(YunReportDTO serverReport)
        {
            var sqlCmds = new List<SqlCmd>();

            #region Update t_yun_report

            var sqlCmd = new SqlCmd();
            sqlCmd.CommandText = @"UPDATE t_yun_report SET Title = @Title, [Desc] = @Desc, Author = @Author,
DefaultSort = @DefaultSort, SortOrder = @SortOrder,
[Version] = @Version, RequiredVer = @RequiredVer
WHERE Id = @Id";

            sqlCmd.Parameters = new[]
            {
                new SqlParameter("@Id", SqlDbType.VarChar){ Value = serverReport.Id},
                new SqlParameter("@Title", SqlDbType.NVarChar){ Value = serverReport.Title},
                new SqlParameter("@Desc", SqlDbType.NVarChar){ Value= serverReport.Desc ?? string.Empty },
                new SqlParameter("@Author", SqlDbType.NVarChar){ Value = serverReport.Author},
                new SqlParameter("@DefaultSort", SqlDbType.VarChar){ Value = serverReport.DefaultSort},
                new SqlParameter("@SortOrder", SqlDbType.VarChar){ Value = serverReport.SortOrder},
                new SqlParameter("@Version", SqlDbType.VarChar){ Value = serverReport.Version},
                new SqlParameter("@RequiredVer", SqlDbType.VarChar){ Value = serverReport.RequiredVer}
            };

            sqlCmds.Add(sqlCmd);
            #endregion

            #region Update Parameters
            var sqlCmd2 = new SqlCmd();
            sqlCmd2.CommandText = @"DELETE FROM t_yun_report_param WHERE ReportId = @ReportId";
            sqlCmd2.Parameters = new[] { 
                new SqlParameter("@ReportId", serverReport.Id)
            };
            sqlCmds.Add(sqlCmd2);

            if (serverReport.Parameters != null && serverReport.Parameters.Count > 0)
            {
                foreach (var param in serverReport.Parameters)
                {
                    var paramSqlCmd = new SqlCmd();
                    paramSqlCmd.CommandText = @"INSERT INTO dbo.t_yun_report_param (ReportId, Name, [Desc], DataType, IsUserInput)
VALUES (@ReportId, @Name, @Desc, @DataType, @IsUserInput)";
                    paramSqlCmd.Parameters = new[] { 
                        new SqlParameter("@ReportId", SqlDbType.VarChar){ Value = serverReport.Id },
                        new SqlParameter("@Name", SqlDbType.VarChar){ Value = param.Name },
                        new SqlParameter("@Desc", SqlDbType.NVarChar){ Value = param.Desc },
                        new SqlParameter("@DataType", SqlDbType.VarChar){ Value = param.DataType},
                        new SqlParameter("@IsUserInput", SqlDbType.Bit){ Value = param.IsUserInput }
                    };

                    sqlCmds.Add(paramSqlCmd);
                }
            }
            #endregion

            using (var trans = _rep.Database.BeginTransaction())
            {
                try
                {
                    foreach (var sql in sqlCmds)
                    {
                        _rep.Database.ExecuteSqlCommand(sql.CommandText, sql.Parameters);
                    }

                    trans.Commit();
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    throw ex;
                }
            }
        }


        /// <summary>
        /// Derives file names from the report code, e.g. for "A01": grid server "RptA01Grid.json",
        /// grid local "RptA01.json", dynamic "yun.A01.json"; print server and local both
        /// "RptA01.json". Grid and print share a local name, so only their LocalBasePath can keep
        /// them apart. Types not handled by the switch get only FileType set.
        /// </summary>
        public static YunReportFile GetReportFileInfo(string code, YunReportFileType type)
        {
            var f = new YunReportFile
            {
                FileType = type
            };
            switch (type)
            {
                case YunReportFileType.GridJson:
                    f.ServerName = string.Format("Rpt{0}Grid.json", code);
                    f.LocalName = string.Format("Rpt{0}.json", code);
                    f.LocalFileBaseName = string.Format("Rpt{0}", code);
                    f.LocalDynamicName = string.Format("yun.{0}.json", code);
                    break;
                case YunReportFileType.PrintJson:
                    f.ServerName = string.Format("Rpt{0}.json", code);
                    f.LocalName = f.ServerName;
                    f.LocalFileBaseName = string.Format("Rpt{0}", code);
                    break;
                case YunReportFileType.RawSql:
                    f.ServerName = string.Format("Rpt{0}.sql", code);
                    f.LocalName = f.ServerName;
                    f.LocalFileBaseName = string.Format("Rpt{0}", code);
                    break;
                case YunReportFileType.Stimulsoft:
                    f.ServerName = string.Format("Rpt{0}.mrt", code);
                    f.LocalName = f.ServerName;
                    f.LocalFileBaseName = string.Format("Rpt{0}", code);
                    break;
            }
            return f;
        }

        /// <summary>
        /// Returns -1, 0 or 1. An empty version sorts before a non-empty one. Parts are compared as
        /// integers, so "1.10" is greater than "1.9", and a non-numeric part counts as 0, so "1.a"
        /// equals "1.0".
        /// </summary>
        public static int CompareVersion(string ver1, string ver2)
        {
            var ver1IsEmpty = string.IsNullOrEmpty(ver1);
            var ver2IsEmpty = string.IsNullOrEmpty(ver2);

            if (ver1IsEmpty && ver2IsEmpty)
            {
                return 0;
            }

            if (ver1IsEmpty && !ver2IsEmpty)
            {
                return -1;
            }

            if (!ver1IsEmpty && ver2IsEmpty)
            {
                return 1;
            }

            var ver1Arry = ver1.Split('.');
            var ver2Arry = ver2.Split('.');

            // Only the shared leading parts are compared, so "1.2" and "1.2.5" compare as equal
            // (0).
            int minLen = ver1Arry.Length <= ver2Arry.Length ? ver1Arry.Length : ver2Arry.Length;

            int result = 0;
            for (int i = 0; i < minLen; i++)
            {
                int intV1 = 0;
                int.TryParse(ver1Arry[i], out intV1);
                int intV2 = 0;
                int.TryParse(ver2Arry[i], out intV2);

                if (intV1 < intV2)
                {
                    result = -1;
                    break;
                }

                if (intV1 > intV2)
                {
                    result = 1;
                    break;
                }
            }

            return result;
        }

        #region 处理T0报表
        /// <summary>
        /// 下载远程资源包并解析，然后将解压后的资源文件替换到服务器相应的位置上。
        /// </summary>
        /// <param name="report"></param>
        /// <param name="update"></param>
        /// <returns></returns>
        public YunResponseDTO GetYunDynamicReportFile(YunReportDTO report, bool update = false)
        {
            // Only the SQL file is required here; the grid file is optional and the print file is
            // never installed, only removed.
            var responseDto = new YunResponseDTO();
            HttpResponseMessage resp;
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("Authorization", _authCode);
                resp = client.PostAsync(string.Format("{0}/api/v2report/FetchAttachment?id={1}", _apiUrl, report.Id), new StringContent("")).Result;
                if (resp.StatusCode != HttpStatusCode.OK)
                {
                    responseDto.message = string.Format("文件下载失败：{0}", resp.StatusCode.ToString());
                    return responseDto;
                }
            }

            byte[] datas = resp.Content.ReadAsByteArrayAsync().Result;
            string fileName = resp.Content.Headers.ContentDisposition.FileName;
            string tempDir = Path.GetTempPath();
            string zipFilePath = Path.Combine(tempDir, fileName);
            if (File.Exists(zipFilePath))
            {
                File.Delete(zipFilePath);
            }

            File.WriteAllBytes(zipFilePath, datas);
            string extractDir = Path.Combine(tempDir, Path.GetFileNameWithoutExtension(zipFilePath));

            var extractFlag = UnZipClass.DecompressFile(zipFilePath, extractDir, string.Empty);
            if (!extractFlag)
            {
                responseDto.message = "资源包解压失败";
                return responseDto;
            }

            //解析资源包中资源文件，并将解析出来的资源文件拷贝到相应的路径
            string sqlFullPath = Path.Combine(extractDir, string.Format("{0}.sql", report.QueryName));

            if (!File.Exists(sqlFullPath))
            {
                responseDto.message = "资源包缺少SQL文件";
                return responseDto;
            }

            var gridFileInfo = GetReportFileInfo(report.Code, YunReportFileType.GridJson);
            var printFileInfo = GetReportFileInfo(report.Code, YunReportFileType.PrintJson);

            var serverGridFullPath = Path.Combine(extractDir, gridFileInfo.ServerName);
            // An empty string means the package had no grid file; the later Length check uses this
            // to skip all file work.
            var local_localFullPath = string.Empty;
            var localPrintFullPath = string.Empty;
            var localTempGridFullPath = string.Empty;
            if (File.Exists(serverGridFullPath))
            {
                // The packaged grid is installed under the dynamic name "yun.<code>.json". Without
                // update, an existing dynamic file or an existing regular "Rpt<code>.json" counts
                // as a conflict.
                localTempGridFullPath = Path.Combine(_webHelper.MapPath(gridFileInfo.LocalBasePath), gridFileInfo.LocalDynamicName);
                if (!update && File.Exists(localTempGridFullPath))
                {
                    responseDto.message = "Grid文件与本地冲突！";
                    return responseDto;
                }

                local_localFullPath = Path.Combine(_webHelper.MapPath(gridFileInfo.LocalBasePath), gridFileInfo.LocalName);

                if (!update && File.Exists(local_localFullPath))
                {
                    responseDto.message = "Grid文件与本地冲突！";
                    return responseDto;
                }

                // The print path is resolved only so an old print template can be deleted below.
                localPrintFullPath = Path.Combine(_webHelper.MapPath(printFileInfo.LocalBasePath), printFileInfo.LocalName);
            }

            var dropProcSql = DROP_PROC_SQL;
            var createProcSql = File.ReadAllText(sqlFullPath, Encoding.Default);

            try
            {
                // Existing files are deleted rather than backed up, and the catch below restores
                // nothing; a failure only sets the message.
                if (local_localFullPath.Length > 0)
                {
                    if (File.Exists(localTempGridFullPath))
                    {
                        File.Delete(localTempGridFullPath);
                    }

                    File.Move(serverGridFullPath, localTempGridFullPath);

                    if (File.Exists(local_localFullPath))
                    {
                        File.Delete(local_localFullPath);
                    }

                    if (File.Exists(localPrintFullPath))
                    {
                        File.Delete(localPrintFullPath);
                    }
                }

                //Clear SysColumnDictionary
                SysColumnDictionary.RemoveReport(report.Code);
                ColsDefaultSetting.Remove(gridFileInfo.LocalFileBaseName);

                _rep.Database.ExecuteSqlCommand(dropProcSql, new SqlParameter("@ProcName", report.QueryName ?? string.Empty));
                _rep.Database.ExecuteSqlCommand(createProcSql);
                responseDto.success = true;
            }
            catch (Exception ex)
            {
                responseDto.message = ex.Message;
                Logger.Error(ex);
            }

            Directory.Delete(extractDir, true);
            File.Delete(zipFilePath);

            return responseDto;
        }


        /// <summary>
        /// Writes a grid file of the serialized column settings and a print template built from the
        /// same columns. Either file is written only if absent, so an existing file is never
        /// overwritten.
        /// </summary>
        public static void CreateGridFile(string code, List<t_sys_grid_column_setting> cols)
        {
            var localGridFileInfo = GetReportFileInfo(code, YunReportFileType.GridJson);
            var localPrintFileInfo = GetReportFileInfo(code, YunReportFileType.PrintJson);

            var localGridFullPath = Path.Combine(_webHelper.MapPath(localGridFileInfo.LocalBasePath), localGridFileInfo.LocalName);

            if (!File.Exists(localGridFullPath))
            {
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(cols);
                File.WriteAllText(localGridFullPath, json, Encoding.UTF8);
            }

            var localPrintFullPath = Path.Combine(_webHelper.MapPath(localPrintFileInfo.LocalBasePath), localPrintFileInfo.LocalName);

            if (!File.Exists(localPrintFullPath))
            {
                // Maps each column to a print cell: hidden is true only for "1", missing align
                // becomes "left", missing halign "center" and missing formatter an empty string,
                // and leftB is always -1.
                var templateCells = cols.Select(c => new
                {
                    // 原打印模板json的数据结构为数组，为了转JSON方便，在用Select转换时，
                    // 要使用匿名对象，否则Json无法正常转换为数组。
                    leftB = -1d,
                    hidden = c.hidden == "1",
                    idx = c.orderIndex.Value,
                    width = c.width.Value,
                    fld = c.field,
                    title = c.title,
                    fmt = c.formatter ?? string.Empty,
                    valign = c.align ?? "left",
                    halign = c.halign ?? "center"
                }).ToList<object>();

                var json = Newtonsoft.Json.JsonConvert.SerializeObject(templateCells);
                File.WriteAllText(localPrintFullPath, json, Encoding.UTF8);
            }
        }
        #endregion
    }
}
