using System;
using System.Text;

namespace SeldeTix.Optimizer.Logic.Storage
{
    /// <summary>
    /// Settings are stored encoded as the Base64 of their UTF-8 text, as Security.SecurePage
    /// encodes its values; Decrypt gives the text back.
    /// </summary>
    public static class EncapsulatedEncryption
    {
        public static string Decrypt(string value)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(value));
        }
    }
}
