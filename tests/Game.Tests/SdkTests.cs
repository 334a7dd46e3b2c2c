using System;
using System.Linq;
using AlreNor;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.MetaGame;
using Backend;
using RSG;
using Xunit;

namespace Game.Tests
{
	[Collection("Game")]
	public class SdkTests
	{
		readonly BackendServer server;

		public SdkTests(ServerFixture fixture)
		{
			server = fixture.Server;
			TestHost.NewLaunch();
		}

		static T Wait<T>(IPromise<T> promise)
		{
			T result = default(T);
			Exception error = null;
			bool settled = false;
			promise.Then(value => { result = value; settled = true; })
				.Catch(e => { error = e; settled = true; });
			Assert.True(TestHost.Until(() => settled), "the promise never settled");
			if (error != null) throw new Exception("rejected: " + error.Message, error);
			return result;
		}

		[Fact]
		public void SignInAtStartCreatesThenReusesAnAnonymousAccount()
		{
			Assert.True(Wait(SDK.InitServices()));
			string first = Session.Instance.Id;
			Assert.True(Session.Instance.IsAnonymous);
			lock (server.State) Assert.Contains(first, server.State.Users.Keys);

			TestHost.NewLaunch(keepSavedData: true);
			Assert.True(Wait(SDK.InitServices()));
			Assert.Equal(first, Session.Instance.Id);
		}
	}
}
