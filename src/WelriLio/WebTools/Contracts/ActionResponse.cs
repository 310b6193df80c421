/*
 * Builds a uniform response envelope for an action. Success sets Results to "OK" with an empty
 * Error. Failure sets Results to "error" and fills Error from the exception, adding the inner
 * message and, if the "errShowStackTrace" config value is true, the stack trace.
 */
using System;
using Welrilio.Helpers;

namespace WelriLio.WebTools.Contracts
{
    public class ActionResponse<T>
    {
        public string Results { get; set; }
        public string Error { get; set; }
        public T Data { get; set; }

        public static ActionResponse<T> MarkSuccess(T data)
        {
            return new ActionResponse<T>
            {
                Results = "OK",
                Data = data,
                Error = string.Empty
            };
        }

        public static ActionResponse<T> MarkError(Exception ex)
        {
            // default(T) leaves Data null for reference types, or zero/false for value types.
            return MarkError(ex, default(T));
        }

        public static ActionResponse<T> MarkError(Exception ex, T data)
        {
            string exceptionMessage = ex.Message;

            // An inner message that is empty or whitespace is skipped. Example: outer message "A"
            // with inner "B" gives "A", a newline, " Inner exception ", a newline, then "B".
            if (ex.InnerException != null && !string.IsNullOrWhiteSpace(ex.InnerException.Message))
            {
                exceptionMessage += Environment.NewLine + " Inner exception " + Environment.NewLine + ex.InnerException.Message;
            }

            if (Config.Instance.GetValueFromConfig("errShowStackTrace", false))
            {
                if (!string.IsNullOrEmpty(ex.StackTrace))
                {
                    exceptionMessage += Environment.NewLine + Environment.NewLine + ex.StackTrace;
                }
            }

            return new ActionResponse<T>
            {
                Results = "error",
                Error = exceptionMessage,
                Data = data
            };
        }

    }
}
