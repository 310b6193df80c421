/*
 * Handles a shared request key made of a configured parameter name and a configured key value.
 * SecurePage writes both into hidden inputs as Base64. SecureRequest adds the key to outgoing
 * header maps, and VerifySecure throws AccessViolationException when that header is missing or its
 * value differs. The string-map overload instead declares the parameter as a "string" entry in
 * parameter definitions.
 */
using Welrilio.Helpers;
using System;
using System.Collections.Generic;
using System.Text;

namespace WelriLio.WebTools.Contracts
{
    public static class Security
    {

        public static string SecurityParam
        {
            get
            {
                return Config.Instance.GetValueFromConfig("sParam", "srqK");
            }
        }

        public static string SecurePage()
        {

            Func<string, string> Encrypt = (value) =>
            {
                // Plain Base64 encoding of the UTF-8 bytes, which is fully reversible.
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
            };

            return "<input type=\"hidden\" id=\"MemOptimizeMethod\" value=\"" + Encrypt(SecurityParam) + "\" />\n" +
                   "<input type=\"hidden\" id=\"MemStackFrame\" value=\"" + Encrypt(Config.Instance.GetValueFromConfig("mwsk", "YOUR_SECURITY_KEY")) + "\" /> ";
        }

        public static void SecureRequest(Dictionary<string, object> headers)
        {
            if (!headers.ContainsKey(SecurityParam))
            {
                // An existing value under the parameter name is kept, not replaced.
                headers.Add(SecurityParam, Config.Instance.GetValueFromConfig("mwsk", "YOUR_SECURITY_KEY"));
            }
        }

        public static Dictionary<string, object> Secure(this Dictionary<string, object> headers)
        {
            SecureRequest(headers);
            return headers;
        }

        public static void VerifySecure(Dictionary<string, object> headers)
        {
            // The stored value is compared through ToString() against the configured key.
            if (!headers.ContainsKey(SecurityParam) || headers[SecurityParam].ToString() != Config.Instance.GetValueFromConfig("mwsk", "YOUR_SECURITY_KEY"))
            {
                throw new AccessViolationException("Access Denied");
            }
        }

        public static void SecureRequest(this Dictionary<string, string> headers)
        {
            // Overwrites any existing entry with the same name.
            headers[SecurityParam] = "string";
        }

    }

}
