/*
 * Turns objects into compact JSON and back with one shared set of Newtonsoft.Json settings, and
 * reads server replies into ActionResponse envelopes. Failures are logged through Logger and
 * become null or default values instead of exceptions, so callers check results rather than
 * catching.
 */
using System;
using System.Security.Authentication;
using Welrilio.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using WelriLio.WebTools.Contracts;
using System.Collections.Generic;

namespace WelriLio.WebTools.API
{
    public static class JsonTools
    {
        /// <summary>
        /// Reference loops are skipped, null members are left out of the output, and the error
        /// callback marks each error handled, so the serializer passes over a bad member and keeps
        /// going instead of throwing.
        /// </summary>
        private static readonly JsonSerializerSettings settings 
            = new JsonSerializerSettings()
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                NullValueHandling = NullValueHandling.Ignore, 
                Formatting = Formatting.None,
                Error = (sender, args) => { args.ErrorContext.Handled = true; }
             };
        public static T FromJson<T>(this string json)
        {
            // Null, empty or whitespace-only input gives default without calling the serializer;
            // for a class type that is null.
            if (string.IsNullOrWhiteSpace(json))
            {
                return default(T);
            }
            try
            {
                return JsonConvert.DeserializeObject<T>(json, settings: settings);
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception, "");
                return default(T);
            }
        }

        public static string ToJson(this object obj)
        {
            if (obj == null)
            {
                return null;
            }
            try
            {
                return JsonConvert.SerializeObject(obj, settings);
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception, "");
            }

            return null;
        }

        /// <summary>
        /// The result comes from FromJson, which logs its own failures and returns default, so
        /// blank or unreadable text gives a null envelope here that callers must check.
        /// </summary>
        public static ActionResponse<T> ParseActionResponse<T>(this string json)
        {
            try
            {
                return FromJson<ActionResponse<T>>(json);
            }
            catch (JsonSerializationException exception)
            {
                Logger.Instance.Error(exception, "");
                // try in case fails with actual data
                var failedResponse = FromJson<ActionResponse<object>>(json);
                return new ActionResponse<T>()
                {
                    Error = failedResponse?.Error ?? exception.Message,
                    Results = failedResponse?.Results,
                    Data = default(T),
                };


            }
            catch (Exception exception)
            {
                return ActionResponse<T>.MarkError(exception);
            }
        }

        /// <summary>
        /// Stores the object's JSON text under paramName, replacing any value already under that
        /// key; a null object stores null, since ToJson returns null for it.
        /// </summary>
        public static void AddPayload<T>(this Dictionary<string, object> headers, T obj, string paramName = "obj")
        {
            try
            {
                headers[paramName] = obj.ToJson();
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception, "");
            }

        }



        public static bool IsValidJson(string strInput)
        {
            if (string.IsNullOrWhiteSpace(strInput)) { return false; }
            try
            {
                strInput = strInput.Trim();
                // Only the first and last non-blank characters are checked, not the content: "
                // {a} " gives true and "12" gives false.
                return (strInput.StartsWith("{") && strInput.EndsWith("}")) || //For object
                       (strInput.StartsWith("[") && strInput.EndsWith("]")); //For array
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception, "");
                return false;
            }
        }

       
    }
}
