using Welrilio.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace SeldeTix.Platforms.MultiServer.Helpers
{
	/// <summary>
	/// Builds a multipart/form-data body in memory and posts it with a single UploadData call.
	/// </summary>
	public class MultiPartFormUpload
	{
		/// <summary>
		/// Class model for UploadResponse.
		/// </summary>
		public class UploadResponse
		{
			public UploadResponse(HttpStatusCode httpStatusCode, string responseBody)
			{
				HttpStatusCode = httpStatusCode;
				ResponseBody = responseBody;
			}

			public HttpStatusCode HttpStatusCode { get; set; }

			public string ResponseBody { get; set; }
		}

		/// <summary>
		/// Class Mime part
		/// </summary>
		public class MimePart
		{
			/// <summary>
			/// Gets the headers
			/// </summary>
			public NameValueCollection Headers
			{
				get
				{
					return headers;
				}
			}

			/// <summary>
			/// Gets the Header
			/// </summary>
			public byte[] Header
			{
				get
				{
					return header;
				}
			}

			/// <summary>
			/// Generate header footer data.
			/// </summary>
			/// <param name="boundary">The boundary<see cref="string"/>.</param>
			/// <returns>The <see cref="long"/>.</returns>
			public long GenerateHeaderFooterData(string boundary)
			{
				// Writes "--boundary", one line per header and a blank line. The returned size
				// adds 2 for the CRLF that follows the data.
				try
				{
					StringBuilder mimeParts = new StringBuilder();
					mimeParts.Append("--");
					mimeParts.Append(boundary);
					mimeParts.Append("\r\n");
					foreach (string key in headers.AllKeys)
					{
						mimeParts.Append(key);
						mimeParts.Append(": ");
						mimeParts.Append(headers[key] + "\r\n");
					}
					mimeParts.Append("\r\n");
					header = Encoding.UTF8.GetBytes(mimeParts.ToString());
					// Data must be set and seekable here, because reading Data.Length on a null or
					// non-seekable stream throws.
					return header.Length + Data.Length + 2;
				}
				catch (Exception ex)
				{
					// On failure the size counts as 0 and header may stay null, which makes the
					// later write in Upload throw.
					Logger.Instance.Error(ex, "");
				}
				return 0;
			}

			/// <summary>
			/// Gets or sets the Data
			/// </summary>
			public Stream Data { get; set; }

			/// <summary>
			/// Defines the headers
			/// </summary>
			private NameValueCollection headers = new NameValueCollection();
			private byte[] header;
		}


		/// <summary>
		/// Project - The method responsible with the upload process to the internal server.
		/// </summary>
		/// <param name="url">Target URL (internal server process a file)</param>
		/// <param name="requestHeaders">Request header</param>
		/// <param name="requestParameters">parameters with value. eg: parameters["form_value"] = "hello world!";</param>
		/// <param name="files">files with value. eg: files["file1"] = file stream</param>
		/// <param name="client">web-client</param>
		/// <param name="FileFeildName">the name of the request feild to upload the file with it </param>
		/// <returns>The <see cref="UploadResponse"/> is a custome model contains response data, to understand in depth what happened in the internal server.</returns>
		public UploadResponse Upload(string url, NameValueCollection requestHeaders, NameValueCollection requestParameters, List<byte[]> files, WebClientWithTimeout client, string FileFeildName = null)
		{
			// Without a field name, a random GUID is used as the field name for every file.
			if (string.IsNullOrWhiteSpace(FileFeildName))
				FileFeildName = Guid.NewGuid().ToString();

			List<MimePart> mimeParts = new List<MimePart>();
			// The parts are built and the client headers set before the body is written; Header
			// exists only after GenerateHeaderFooterData has run.
			PrepareRequest(requestHeaders, requestParameters, files, client, FileFeildName, mimeParts, out byte[] footer, out byte[] buffer, out byte[] afterFile);
			try
			{
				int read;
				using (MemoryStream ms = new MemoryStream())
				{
					foreach (MimePart part in mimeParts)
					{
						ms.Write(part.Header, 0, part.Header.Length);
						while ((read = part.Data.Read(buffer, 0, buffer.Length)) > 0)
						{
							ms.Write(buffer, 0, read);
						}
						// Each part stream is disposed as soon as it has been copied.
						part.Data.Dispose();
						ms.Write(afterFile, 0, afterFile.Length);
					}
					ms.Write(footer, 0, footer.Length);
					// The whole body is buffered, so memory use grows with the total file size.
					byte[] resp = client.UploadData(url, ms.ToArray());
					string responseBody = Encoding.UTF8.GetString(resp);
					Logger.Instance.Info("This is the response string :" + responseBody);
					// Any completed upload is reported as OK, because UploadData returns only the
					// body and not the status.
					return new UploadResponse(HttpStatusCode.OK, responseBody);
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Info("First Hit exception");
				Logger.Instance.Error(ex);
				// Streams that were never read are still disposed here; disposing them a second
				// time does nothing.
				foreach (MimePart part in mimeParts)
				{
					if (part.Data != null)
						part.Data.Dispose();
				}
				// The type is matched by name, so only an exact WebException reaches
				// RequestAfterFail.
				if (ex.GetType().Name == "WebException")
				{
					return RequestAfterFail(ex);
				}
				else
				{
					Logger.Instance.Error(ex, "IT is not web exception");
					return new UploadResponse(HttpStatusCode.ExpectationFailed, "");
				}

			}
		}

		/// <summary>
		/// Returns the server's status and body from an HTTP error response. It returns null when
		/// there is no HTTP response, such as on a timeout or DNS failure.
		/// </summary>
		private static UploadResponse RequestAfterFail(Exception ex)
		{
			try
			{
				WebException webException = ex as WebException;
				Logger.Instance.Info("Pass webException");
				// A null webException would throw at this point and fall into the catch below.
				HttpWebResponse response = webException.Response as HttpWebResponse;
				Logger.Instance.Info("Pass Passresponse");
				if (webException != null && response != null)
				{
					string responseBody;
					using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
					{
						responseBody = reader.ReadToEnd();
					}
					Logger.Instance.Info("Pass streamreader");
					return new UploadResponse(response.StatusCode, responseBody);
				}
				else
				{
					return null;
				}
			}
			catch (Exception ex2)
			{
				Logger.Instance.Error(ex2, "This is the second hit");
				return new UploadResponse(HttpStatusCode.ExpectationFailed, "");

			}
		}

		private static void PrepareRequest(NameValueCollection requestHeaders, NameValueCollection requestParameters, List<byte[]> files, WebClientWithTimeout client, string FileFeildName, List<MimePart> mimeParts, out byte[] footer, out byte[] buffer, out byte[] afterFile)
		{
			// Headers.Add appends, so reusing the same client adds the headers again on every
			// call.
			foreach (string key in requestHeaders.AllKeys)
			{
				client.Headers.Add(key, requestHeaders[key]);
			}

			// Form fields come first in the body, followed by the files, each with a random file
			// name.
			foreach (string key in requestParameters.AllKeys)
			{
				MimePart part = new MimePart();
				Logger.Instance.Info("data key: " + key + " = " + requestParameters[key]);
				part.Headers["Content-Disposition"] = "form-data; name=\"" + key + "\"";
				part.Data = new MemoryStream(Encoding.UTF8.GetBytes(requestParameters[key]));
				mimeParts.Add(part);
			}

			foreach (byte[] file in files)
			{
				MimePart part = new MimePart();
				Logger.Instance.Info($"files: {file}   ");
				part.Headers["Content-Disposition"] = "form-data; name=\"" + FileFeildName + "\"; filename=\"" + Guid.NewGuid().ToString() + "\"";
				part.Headers["Content-Type"] = "application/octet-stream";
				part.Data = new MemoryStream(file);
				mimeParts.Add(part);
			}
			// The boundary is built from the current tick count in hex, so each call gets a new
			// one.
			string boundary = "----------" + DateTime.Now.Ticks.ToString("x");
			client.Headers.Add(HttpRequestHeader.ContentType, "multipart/form-data; boundary=" + boundary);
			long length = 0;
			// The closing delimiter carries the trailing "--" that ends the multipart body.
			footer = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
			foreach (MimePart part in mimeParts)
			{
				length += part.GenerateHeaderFooterData(boundary);
			}
			buffer = new byte[8192];
			afterFile = Encoding.UTF8.GetBytes("\r\n");
		}


	}
}
