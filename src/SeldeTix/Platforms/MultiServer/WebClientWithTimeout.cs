using System;
using System.Net;

namespace SeldeTix.Platforms.MultiServer
{
	/// <summary>
	/// A wrapper around WebClient that allows to set a timeout
	/// </summary>
	public class WebClientWithTimeout : WebClient
	{
		/// <summary>
		/// HashKey and HashRequest are not read by any code in this class.
		/// </summary>
		private const string HashKey = "ah";
		private static string HashRequest => Welrilio.Helpers.Config.Instance.GetValueFromConfig("MemoryRabish", "");

	public static void SecureRequest()
	{
		throw new NotSupportedException("HttpContext is not available in .NET Standard.");
	}

		public void SetTimeout(int timeOut)
		{
			this.Timeout = timeOut;
		}


		/// <summary>
		/// Class constructor
		/// </summary>
		/// <param name="Timeout">To set the Timeout</param>
		public WebClientWithTimeout(int Timeout)
		{
			// Tls12 is OR-ed into the process-wide setting, so protocols enabled elsewhere stay
			// enabled.
			ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
			this.Timeout = Timeout;
		}

		/// <summary>
		/// Reads "Timeout" in milliseconds from settings, falling back to 60000 when it is missing
		/// or not an integer.
		/// </summary>
		public WebClientWithTimeout() : this(Welrilio.Helpers.Config.Instance.GetValueFromConfig("Timeout", 60000))
		{
		}

		/// <summary>
		/// Simple Timeout property
		/// </summary>
		public int Timeout { get; set; }

		/// <summary>
		/// To override the default webclient for timeout configuration
		/// </summary>
		/// <param name="uri">The uri</param>
		/// <returns>The web request</returns>
		protected override WebRequest GetWebRequest(Uri uri)
		{
			// WebClient has no timeout of its own, so it is applied to each request it creates.
			var request = base.GetWebRequest(uri);
			request.Timeout = Timeout;
			return request;
		}
	}
}
