/*
 * Calls the store server: JSON over HTTP, each answer an ApiResult. The server's base URL is the
 * ServerUrl setting of App.config. A network failure is thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using WindowsFormsApp1.entity;

namespace WindowsFormsApp1
{
    public class ApiDomain
    {
        private static readonly ApiDomain api = new ApiDomain();
        private readonly string baseUrl = ConfigurationManager.AppSettings["ServerUrl"];

        public static ApiDomain I()
        {
            return api;
        }

        public ApiResult<List<GameDetail>> GetGameDetails()
        {
            return Request<List<GameDetail>>("api/games");
        }

        public ApiResult<GameUrlData> GetGameUrl(string key)
        {
            return Request<GameUrlData>("api/games/url?key=" + Uri.EscapeDataString(key));
        }

        public ApiResult<List<InstallerData>> GetInstaller(string currency)
        {
            return Request<List<InstallerData>>("api/installer?currency=" + Uri.EscapeDataString(currency));
        }

        public ApiResult<PayV2Data> GetPayV2(PayInfo2Arg arg)
        {
            return Request<PayV2Data>("api/pay/v2", JsonConvert.SerializeObject(arg));
        }

        public ApiResult<PayInfoData> GetInfoV2(string hashKey)
        {
            return Request<PayInfoData>("api/pay/info/v2?hashKey=" + Uri.EscapeDataString(hashKey));
        }

        /// <summary>
        /// GETs the path, or POSTs the body as JSON when one is given.
        /// </summary>
        private ApiResult<T> Request<T>(string path, string body = null)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                var json = body == null ? client.DownloadString(baseUrl + path) : client.UploadString(baseUrl + path, body);
                return JsonConvert.DeserializeObject<ApiResult<T>>(json);
            }
        }
    }
}
