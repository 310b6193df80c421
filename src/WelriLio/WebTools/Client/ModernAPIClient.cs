/*
 * Sends GET and POST requests to one API host through a single WebClientWithTimeout and reads each
 * reply as an ActionResponse envelope. Each request builds its URL as the host plus a route, and
 * the Action variants build that route as "/api/" + controller + "/" + action before handing off
 * to the Static ones. The Response methods return the whole envelope, while the shorter ones
 * return Data only when Results is "OK" and otherwise log the error. With Secure set,
 * Security.SecureRequest adds its entries to the form data or query string. Errors are logged and
 * turned into null or default, and Dispose releases the web client.
 */
using Welrilio.Helpers;
using System;
using System.Collections.Generic;
using System.Text;
using WelriLio.WebTools.API;
using WelriLio.WebTools.Contracts;
using SeldeTix.Platforms.MultiServer;

namespace WelriLio.WebTools.Client
{
    public class ModernAPIClient : IDisposable
    {
        private string _endpointHost;

        /// <summary>
        /// Written only through URLHelpers.VerifyUrlNotEndingWithSlash, and each request runs its
        /// route through VerifyStartingRouteWithSlash, so the two are joined by plain
        /// concatenation.
        /// </summary>
        private string EndPointHost
        {
            get => _endpointHost;
            set => _endpointHost =URLHelpers.VerifyUrlNotEndingWithSlash(value);
        }

        public ModernAPIClient(string endPointHost)
        {
            // The web client is created before the host is set; any failure is logged and not
            // rethrown, so the instance can exist with fields unset, and later requests then fail
            // inside their own try blocks and return null or default.
            try
            {
                web = new WebClientWithTimeout();
                EndPointHost = endPointHost;
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception, " ||Method:");
            }
        }


        public ActionResponse<T> PostFileActionResponse<T>(string controller, string action,string fileName,bool Secure=false )
        {
            try
            {
              return  PostFileStaticResponse<T>(staticRoute: "/api/" + controller + "/" + action, fileName: fileName, Secure: Secure); 
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception, " ||Method:");


            }

            return null;
        }
        
        public T PostFileAction<T>(string controller, string action,string fileName,bool Secure=false)
        {
            try
            {
                var response = PostFileStaticResponse<T>(staticRoute: "/api/" + controller + "/" + action,fileName:fileName,Secure: Secure);
                // The match against "OK" is exact; a null response from PostFileStaticResponse
                // throws here on Results and lands in the catch just like the thrown error
                // message.
                if (response.Results == "OK")
                {
                    return response.Data;
                }
                else
                {
                    throw new Exception(response.Error);
                }
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception, " ||Method:");
                
            }

            return default(T);
        }
        
        public ActionResponse<T> PostFileStaticResponse<T>(string staticRoute,string fileName,bool Secure=false )
        {
            try
            {
                staticRoute = URLHelpers.VerifyStartingRouteWithSlash(staticRoute);
                var targetUrl = EndPointHost + staticRoute;
                
                // The file is the request body, so the security entries go into a fresh dictionary
                // that is sent as a query string instead.
                if (Secure)
                {
                    var data = new Dictionary<string, object>();
                    Security.SecureRequest(data);
                    // Chooses "?" when the URL has no query yet and "&" otherwise: with route
                    // "/up?x=1" the security query is appended after "&", with route "/up" after
                    // "?".
                    var separator = targetUrl.Contains("?") == false ? "?" : "&";
                    var query = URLHelpers.ToQueryString(data);
                    targetUrl += separator + query;
                }
                // The reply bytes are decoded as UTF-8 before parsing, whatever encoding the
                // server declares.
                var jsonResponse = Encoding.UTF8.GetString(web.UploadFile(targetUrl, fileName));
                return jsonResponse.ParseActionResponse<T>();
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception, " ||Method:");
                
            }

            return null;
        }
        
        public T PostFileStatic<T>(string staticRoute, string fileName,bool Secure=false)
        {
            try
            {
                var response = PostFileStaticResponse<T>(staticRoute: staticRoute, fileName: fileName,Secure: Secure);
                // Same unwrapping as PostFileAction: Data on "OK", otherwise the Error text is
                // logged and default returned.
                if (response.Results == "OK")
                {
                    return response.Data;
                }
                else
                {
                    throw new Exception(response.Error);
                }
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception, " ||Method:");
                
            }

            return default(T);
        }

        /// <summary>
        /// One instance is shared by every caller through NoParams, so code that adds entries would
        /// change it for all; the Secure paths below copy it first.
        /// </summary>
        private static readonly Dictionary<string, object> emptyDictonary = new Dictionary<string, object>();

        public static Dictionary<string, object> NoParams => emptyDictonary;

        public ActionResponse<T> PostStaticResponse<T>(string staticRoute, Dictionary<string, object> parameters, bool Secure = false)
        {
            try
            {
                staticRoute = URLHelpers.VerifyStartingRouteWithSlash(staticRoute);
                string targetUrl = EndPointHost + staticRoute;
                if (Secure)
                {
                    // SecureRequest is given a copy, so the caller's dictionary (or the shared
                    // NoParams) is left as it was.
                    parameters = new Dictionary<string, object>(parameters);
                    Security.SecureRequest(parameters);
                }

                // Parameters go out as form fields in the POST body; a null dictionary with Secure
                // set makes the copy above throw, which is logged and gives null.
                var nameValues = URLHelpers.ToNameValueCollection(parameters);
                var json = Encoding.UTF8.GetString(web.UploadValues(targetUrl, "POST", nameValues));
                return json.ParseActionResponse<T>();
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception, " ||Method:");
            }

            return null;
        }

        public T PostStatic<T>(string staticRoute, Dictionary<string, object> parameters, bool Secure = false)
        {
            try
            {
                var result = PostStaticResponse<T>(staticRoute, parameters, Secure);
                // A null envelope, as ParseActionResponse gives for a blank reply, throws on
                // Results; that, like a result other than "OK", is logged and default is returned.
                if (result.Results == "OK")
                {
                    return result.Data;
                }
                else
                {
                    throw new Exception(result.Error);
                }
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception, "");
            }

            return default(T);
        }

        public ActionResponse<T> PostActionResponse<T>(string controller, string action, Dictionary<string, object> parameters, bool Secure = false)
        {
            try
            {
                // The route is built by plain concatenation, so controller and action are used
                // exactly as given.
                return PostStaticResponse<T>("/api/" + controller + "/" + action, parameters, Secure);
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception, "");
            }

            return null;
        }

        public T PostAction<T>(string controller, string action, Dictionary<string, object> parameters, bool Secure = false)
        {
            try
            {
                var result = PostActionResponse<T>(controller, action, parameters, Secure);
                if (result.Results == "OK")
                {
                    return result.Data;
                }
                else
                {
                    throw new Exception(result.Error);
                }
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception, "");
            }

            return default(T);
        }

        public ActionResponse<T> GetStaticResponse<T>(string staticRoute, Dictionary<string, object> parameters, bool Secure = false)
        {
            try
            {
                staticRoute = URLHelpers.VerifyStartingRouteWithSlash(staticRoute);

                string targetUrl = EndPointHost + staticRoute;
                // The security data goes into a copy of the parameters, which may be null or
                // empty. Without parameters the GET goes out with no query string.
                if (Secure)
                {
                    parameters = new Dictionary<string, object>(parameters ?? NoParams);
                    Security.SecureRequest(parameters);
                }

                // Null and empty dictionaries both leave the URL untouched; otherwise the query
                // from URLHelpers.ToQueryString is joined with "?", or with "&" if the route
                // already has a query.
                if (parameters is { Count: > 0 })
                {
                    var separator = targetUrl.Contains("?") == false ? "?" : "&";
                    var query = URLHelpers.ToQueryString(parameters);
                    targetUrl += separator + query;
                }

                // The reply is read as a string and parsed into the envelope; a blank reply gives
                // null from ParseActionResponse.
                var json = web.DownloadString(targetUrl);
                return json.ParseActionResponse<T>();
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception, "");
            }

            return null;
        }

        public T GetStatic<T>(string staticRoute, Dictionary<string, object> parameters, bool Secure = false)
        {
            try
            {
                var result = GetStaticResponse<T>(staticRoute, parameters, Secure);

                // Data comes back only when Results equals "OK" exactly; otherwise the Error text
                // is logged and default(T) is returned, which is null for reference types and zero
                // or false for value types.
                if (result.Results == "OK")
                {
                    return result.Data;
                }
                else
                {
                    throw new Exception(result.Error);
                }
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception, "");
            }

            return default(T);
        }
        public T GetAction<T>(string controller, string action, Dictionary<string, object> parameters, bool Secure = false)
        {
            try
            {
                // Delegates to GetActionResponse, then unwraps the envelope as GetStatic does.
                var result = GetActionResponse<T>(controller, action, parameters, Secure);
                if (result.Results == "OK")
                {
                    return result.Data;
                }
                else
                {
                    throw new Exception(result.Error);
                }
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception, "");
            }

            return default(T);
        }

        public ActionResponse<T> GetActionResponse<T>(string controller, string action, Dictionary<string, object> parameters, bool Secure = false)
        {
            try
            {
                // Builds the same "/api/controller/action" route as the POST variants, but the
                // parameters end up in the query string.
                return GetStaticResponse<T>("/api/" + controller + "/" + action, parameters, Secure);
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception, "");
            }

            return null;
        }

        public void Dispose()
        {
            try
            {
                // If the constructor failed before creating the client, web is null here and the
                // exception is only logged.
                web.Dispose();
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception, "");
            }
        }

        /// <summary>
        /// The one client used by every request of this instance; it is set in the constructor and
        /// released only by Dispose.
        /// </summary>
        private WebClientWithTimeout web;
    }
}
