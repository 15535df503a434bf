// Stand-in for Silverlight 5 (System.Net.Browser); not Silverlight. Requests are .NET's own HttpWebRequest.
using System;
using System.Net;

namespace System.Net.Browser
{
	public static class WebRequestCreator
	{
		public static IWebRequestCreate ClientHttp { get; } = new ClientHttpCreator();

		// WebRequest.CreateHttp looks its creator up by scheme ("http:"), not by the "http://" prefix that
		// the program registers this creator under, so it does not come back here.
		private sealed class ClientHttpCreator : IWebRequestCreate
		{
			public WebRequest Create(Uri uri) => WebRequest.CreateHttp(uri);
		}
	}
}
