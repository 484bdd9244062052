/*
 * Returns the phone report menu available to the calling operator. The list comes from
 * RptMenuAppservice, keyed on the operator and sale context held by the base controller, and is
 * wrapped in a QueryListResponseDTO with success and message.
 */
using System;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Phone;
using System.Collections.Generic;
using System.Web.Http;
using EVMETOR.ESHOP5.Application.Adm;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptMenuController : BaseController
    {
        public RptMenuController() : base(new RptMenuAppservice())
        {
        }

        protected RptMenuAppservice Srv
        {
            get
            {
                return BaseAS as RptMenuAppservice;
            }
        }

        [HttpPost]
        public virtual QueryListResponseDTO<ModuMenuDTO> Query([FromBody]JObject data)
        {
            var rs = new QueryListResponseDTO<ModuMenuDTO>();
            try
            {
                // The request body is not read; the menu depends only on CurrentOperId, Sale_flag
                // and Sale_id.
                List<ModuMenuDTO> list = Srv.Query(CurrentOperId, Sale_flag, Sale_id);

                if(list != null)
                {
                    rs.data = list;
                    rs.success = true;
                    rs.message = "";
                }
                else
                {
                    // A null list is read as the operator having no menu rights, and the reply
                    // says so.
                    rs.success = false;
                    rs.message = "当前操作员没有菜单权限";
                }

                return rs;
            }
            catch (Exception e)
            {
                // Unlike PhoneBasicController, this passes the exception's own message through to
                // the client.
                rs.success = false;
                rs.message = e.Message;

                return rs;
            }
        }
    }
}
