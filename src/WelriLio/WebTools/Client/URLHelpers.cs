/*
 * Extension helpers for building request URLs and parameters. They join path segments, strip a
 * configured sub-route prefix, add or remove leading and trailing slashes, and convert between
 * dictionaries, NameValueCollections and query strings. Objects become parameter dictionaries
 * through their public readable properties of simple types. Values are URL-encoded only when a
 * dictionary is turned into a query string.
 */
using System.Collections.Generic;
using Welrilio.Helpers;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Reflection;
using System;

namespace WelriLio.WebTools.Client
{
	public static class URLHelpers
	{
		public static string UrlCombine(string url, params string[] urls)
		{
			foreach (string part in urls)
			{
				if (!url.EndsWith("/"))
				{
					url += "/";
				}
				if (part.StartsWith("/"))
				{
					url += part.Substring(1);
				}
				else
				{
					url += part;
				}
			}

			return url;
		}

		public static string ParseRequestRoute(this string url)
		{
			string subAppRoutes = Config.Instance.GetValueFromConfig("AppSubRoute", "/");
			// The prefix is removed with its trailing slash trimmed, so sub-route "/app/" on
			// "/app/items" leaves "/items". The default "/" skips this step.
			if (subAppRoutes != "/" && url.StartsWith(subAppRoutes))
			{
				subAppRoutes = subAppRoutes.VerifyUrlNotEndingWithSlash();
				url = url.Remove(0, subAppRoutes.Length);
			}
			return url;
		}

		public static NameValueCollection ToNameValueCollection(this Dictionary<string, object> parameters)
		{
			NameValueCollection values = new NameValueCollection();
			if (parameters != null && parameters.Count > 0)
			{
				// Null values are added as null entries rather than being skipped.
				parameters.ToList().ForEach(value => values.Add(value.Key, value.Value?.ObjToString()));
			}

			return values;
		}

		private static string ObjToString(this object obj)
		{
			if (obj == null)
			{
				return null;
			}
			// The listed types and the fallback both use ToString. Only byte arrays differ, since
			// they become Base64 text.
			if (obj is byte || obj is string || obj is int || obj is decimal || obj is double || obj is bool || obj is DateTime || obj is long || obj is float || obj is Enum)
			{
				return obj.ToString();
			}
			if (obj is byte[] bytes)
			{
				return Convert.ToBase64String(bytes);
			}
			return obj.ToString();
		}

		public static Dictionary<string, object> ToParametersDictonary(this NameValueCollection parameters)
		{
			Dictionary<string, object> values = new Dictionary<string, object>();
			if (parameters != null && parameters.Count > 0)
			{
				// For a key that holds several values, the collection indexer gives them as one
				// comma-joined string.
				values = parameters.AllKeys.Select(p => new { Key = p, Value = parameters[p] }).ToDictionary(p => p.Key, p => (object)p.Value);
			}
			return values;
		}

		public static string VerifyUrlNotEndingWithSlash(this string value)
		{
			if (value.EndsWith("/"))
			{
				// Only one trailing slash is removed, so "a//" becomes "a/".
				value = value.Remove(value.LastIndexOf('/'), 1);
			}

			return value;
		}

		public static string VerifyUrlNotStaringWithSlash(this string value)
		{
			if (value.StartsWith("/"))
			{
				value = value.Remove(0, 1);
			}

			return value;
		}

		public static string VerifyStartingRouteWithSlash(this string staticRoute)
		{
			if (!staticRoute.StartsWith("/"))
			{
				staticRoute = "/" + staticRoute;
			}

			return staticRoute;
		}

		public static Dictionary<string, object> ToParams(this object obj)
		{
			if (obj == null)
			{
				throw new ArgumentNullException(nameof(obj));
			}

			var validTypes = new HashSet<Type>
			{
				typeof(string),
				typeof(int),
				typeof(double),
				typeof(DateTime),
				typeof(bool),
				typeof(long),
				typeof(float),
				typeof(decimal)
			};

			return obj.GetType()
				.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(prop => prop.CanRead && validTypes.Contains(prop.PropertyType))
				.ToDictionary(
					prop => prop.Name,
					prop => ConvertValue(prop.GetValue(obj, null), prop.PropertyType) // Don't apply URL encoding here!
				);
		}

		private static object ConvertValue(object value, Type type)
		{
			// Float and decimal values are returned as double; for example, decimal 1.5m becomes
			// the double 1.5.
			if (type == typeof(float))
			{
				return Convert.ToDouble(value);
			}
			if (type == typeof(decimal))
			{
				return Convert.ToDouble(value);
			}

			return value;
		}

		public static string ToQueryString(this Dictionary<string, object> parameters)
		{
			if (parameters == null || !parameters.Any())
			{
				return string.Empty;
			}

			// Keys and values are encoded with WebUtility.UrlEncode, which turns spaces into '+'.
			// Null values become empty, so {a: "x y", b: null} gives "a=x+y&b=".
			return string.Join("&", parameters.Select(param =>
				WebUtility.UrlEncode(param.Key) + "=" + WebUtility.UrlEncode(param.Value?.ToString() ?? string.Empty)
			));
		}

	}
}
