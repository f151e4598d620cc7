/*
 * Holds process-wide TronGrid access settings (the API key and the selected network) and sends
 * HTTP requests built from them. Post and Get both refuse to run without a key. Both build the URL
 * as DomainUrl plus the caller's relative path and turn the response body into a
 * TResultObject<String>. ApiKey and Network are static, so changing them affects every later
 * request from any caller, and NetworkId always follows Network.
 */
using System;
using System.Text;
using System.Net.Http;
using Newtonsoft.Json;
using System.Text.Json.Serialization;
using TronDotNet.Objects;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Linq.Expressions;



namespace TronDotNet
{
    public static class ApiConnection
    {
        /// <summary>
        /// The declaration order fixes the numeric values 0, 1 and 2, which NetworkId exposes.
        /// </summary>
        public enum Networks {Mainnet,Shasta_Testnet,Nile_Testnet};
        public static String? ApiKey { get; set; }
        public static Networks Network { get; set; }
        /// <summary>
        /// Always ends in a slash, so callers pass paths without a leading slash, for example
        /// "v1/accounts/...". Yields null for an undefined enum value, and the request URL is then
        /// the bare path.
        /// The environment variable TRONGRID_URL, when set, points every network at that host
        /// instead, such as the local stand-in; unset, the real TronGrid hosts are used.
        /// </summary>
        public static String? DomainUrl
        {
            get
            {
                String? url = Environment.GetEnvironmentVariable("TRONGRID_URL");
                if (!String.IsNullOrEmpty(url))
                    return url.TrimEnd('/') + "/";
                switch (Network)
                {
                    case Networks.Mainnet:
                        return "https://api.trongrid.io/";
                    case Networks.Shasta_Testnet:
                        return "https://api.shasta.trongrid.io/";
                    case Networks.Nile_Testnet:
                        return "https://nile.trongrid.io/";
                    default:
                        return null;
                }
            }
        }
        /// <summary>
        /// Casts the enum to its ordinal, so Mainnet gives 0, Shasta_Testnet 1 and Nile_Testnet 2;
        /// Transactions uses it as an index into ContractAddressBook.Tokens.
        /// </summary>
        internal static byte NetworkId => (byte)Network;

        /// <summary>
        /// Control is the relative path appended to DomainUrl. A String body is sent as it is, and
        /// any other object is serialized with Newtonsoft; both go out as UTF-8 JSON content.
        /// </summary>
        internal static async Task<TResultObject<String>> Post(String Control, Object Body)
        {
            // A missing or empty key fails with error 1 before any network traffic.
            if (String.IsNullOrEmpty(ApiKey))
                return TResultObject<String>.GetFail(ErrorObject.GetError(1));

            try
            {

                using HttpClient request = new HttpClient();
                // A new client is created per call and disposed when the method returns; the key
                // travels in the TRON-PRO-API-KEY header.
                request.DefaultRequestHeaders.Add("TRON-PRO-API-KEY", ApiKey);
                HttpResponseMessage response = await request.PostAsync(DomainUrl + Control,
                new StringContent((Body.GetType() == typeof(String)) ? Body.ToString() : JsonConvert.SerializeObject(Body), Encoding.UTF8, "application/json"));
                String result = await response.Content.ReadAsStringAsync();
                // The HTTP status code is not inspected; success is judged only from the body.
                if (String.IsNullOrEmpty(result) == true)
                    return TResultObject<String>.GetFail(new ErrorObject(101, $"no response was found from the url post: {DomainUrl + Control}"));


                // The body must parse as a JSON object; an array or non-JSON text throws and lands
                // in the catch as error 100. A non-empty top-level Error field becomes error 101
                // carrying that text.
                String? Error = JObject.Parse(result)?.Value<String?>("Error");
                if (!String.IsNullOrEmpty(Error))
                    return TResultObject<String>.GetFail(new ErrorObject(101, Error));

                return TResultObject<String>.GetSucsses(result);
            }
            catch (Exception ex)
            {
                // Any exception, including network failures, is reported as code 100 with the
                // outer and inner messages on separate lines.
                return TResultObject<String>.GetFail(new ErrorObject(100, $"{ex.Message}\n{ex.InnerException?.Message}"));
            }
        }

        /// <summary>
        /// Same flow as Post without a body: key check, request to DomainUrl plus Control,
        /// empty-body check, then Error-field check.
        /// </summary>
        internal static async Task<TResultObject<String>> Get(String Control)
        {
            if (String.IsNullOrEmpty(ApiKey))
                return TResultObject<String>.GetFail(ErrorObject.GetError(1));
            try
            {

                using HttpClient request = new HttpClient();
                request.DefaultRequestHeaders.Add("ContentType", "application/json");
                request.DefaultRequestHeaders.Add("TRON-PRO-API-KEY", ApiKey);
                HttpResponseMessage response = await request.GetAsync(DomainUrl + Control);
                String result = await response.Content.ReadAsStringAsync();
                if (String.IsNullOrEmpty(result) == true)
                    return TResultObject<String>.GetFail(new ErrorObject(101, $"no response was found from the url get: {DomainUrl + Control}"));
                String? Error = JObject.Parse(result)?.Value<String?>("Error")?.ToString();
                if (!String.IsNullOrEmpty(Error))
                    return TResultObject<String>.GetFail(new ErrorObject(101, Error));
                return TResultObject<String>.GetSucsses(result);
            }
            catch (Exception ex)
            {
                return TResultObject<String>.GetFail(new ErrorObject(100, $"{ex.Message}\n{ex.InnerException?.Message}"));
            }
        }
    }
}
