// Stand-in for Silverlight 5 (System.Windows.Browser); not Silverlight.
// The host page, its script functions and cookies come from Silverlight.StandIn.Host; navigations and script are recorded there.
using System;
using System.Collections.Generic;
using System.Net;
using Silverlight.StandIn;

namespace System.Windows.Browser
{
	public static class HtmlPage
	{
		public static HtmlWindow Window { get; } = new HtmlWindow();
		public static HtmlDocument Document { get; } = new HtmlDocument();
		public static HtmlElement Plugin { get; } = new HtmlElement();
		public static BrowserInformation BrowserInformation { get; } = new BrowserInformation();

		public static void RegisterScriptableObject(string scriptKey, object instance)
		{
			Host.ScriptableObjects.Add(new KeyValuePair<string, object>(scriptKey, instance));
		}
	}

	public class ScriptObject
	{
		private readonly Func<object[], object> _function;

		internal ScriptObject(Func<object[], object> function = null) { _function = function; }

		public virtual object Invoke(string name, params object[] args)
		{
			// Every named call fails here. Silverlight calls the named member of the script object
			// and returns its result.
			throw new InvalidOperationException("Failed to Invoke: " + name + ".");
		}

		public object InvokeSelf(params object[] args)
		{
			if (_function == null)
				throw new InvalidOperationException("Failed to Invoke.");
			return _function(args);
		}

		/// <summary>
		/// This stub always gives null, unlike Silverlight, which reads the named property of the
		/// script object.
		/// </summary>
		public virtual object GetProperty(string name) => null;
	}

	public sealed class HtmlWindow : ScriptObject
	{
		internal HtmlWindow() { }

		public override object Invoke(string name, params object[] args)
		{
			Func<object[], object> function = Host.ScriptFunction(name);
			if (function != null)
				return function(args);
			if (name == "gsGetAttribute" && args != null && args.Length > 0 && args[0] is string key)
				return Host.Attributes.TryGetValue(key, out var value) ? value : null;
			return base.Invoke(name, args);
		}

		public override object GetProperty(string name)
		{
			Func<object[], object> function = Host.ScriptFunction(name);
			return function == null ? null : new ScriptObject(function);
		}

		public void Navigate(Uri navigateToUri)
		{
			Host.Navigations.Add(navigateToUri);
			Host.Write("navigate: " + navigateToUri);
		}

		public HtmlWindow Navigate(Uri navigateToUri, string target)
		{
			Navigate(navigateToUri);
			return null;
		}

		public object Eval(string code)
		{
			Host.Evals.Add(code);
			// The script is recorded but not run, so null always comes back. Silverlight evaluates
			// it in the page and returns the result.
			return null;
		}
	}

	public sealed class HtmlDocument : ScriptObject
	{
		internal HtmlDocument() { }
		public string Cookies => Host.Cookies;
		public HtmlElement Body { get; } = new HtmlElement();
	}

	public sealed class HtmlElement : ScriptObject
	{
		internal HtmlElement() { }
		public string Id => Host.PluginId;
		public void Focus() { }
	}

	public sealed class BrowserInformation
	{
		internal BrowserInformation() { }
		public string UserAgent => Host.UserAgent;
	}

	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
	public sealed class ScriptableMemberAttribute : Attribute
	{
	}

	public static class HttpUtility
	{
		public static string HtmlDecode(string html) => WebUtility.HtmlDecode(html);
		public static string UrlEncode(string url) => WebUtility.UrlEncode(url);
		public static string UrlDecode(string url) => WebUtility.UrlDecode(url);
	}
}
