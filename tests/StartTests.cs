/*
 * Starting with an empty token sends the browser to the login page and shows nothing; the default
 * token opens group verification with one group set.
 */
using Silverlight.StandIn;
using Torlatix.WelleLia.WebStations.DataVerification;

namespace DataVerification.Tests;

public class StartTests
{
	[Fact]
	public void WithoutTokenGoesToLoginAndWithTokenShowsGroupVerification()
	{
		TestHost.Reset();
		Host.Attributes["token"] = "";
		Host.Start<App>();
		Host.Pump();
		Assert.Null(Host.RootVisual);
		Assert.EndsWith("/ClientBin/Login.aspx", Assert.Single(Host.Navigations).ToString());

		TestHost.Reset();
		TestHost.Start(() => Host.Page is GroupVerification);
		Assert.Single(App.CurrentTask.GroupSets);
	}
}
