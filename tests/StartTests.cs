/*
 * Three tests drive the game through TestGame and the static storage and store APIs. The first
 * sends host commands and checks what they print. The second writes settings, flushes them, and
 * reads them back from the same data folder. The third records purchase events in order, and
 * removes its static event handlers in a finally block so they never outlive the test.
 */
using System.Collections.Generic;
using System.IO;
using MelriLor.Core.Storage;
using MelriLor.Store;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void HostAnswersItsCommandsAndGoesOnAfterErrors()
	{
		using (TestGame game = new TestGame())
		{
			Assert.Contains("trigger: boot_to_game", game.Output.ToString());
			Assert.Contains("  Background", game.Run("show UI"));
			// A failing command prints an error line and the host keeps accepting commands
			// afterwards.
			Assert.StartsWith("error: no object at UI/Nowhere", game.Run("send UI/Nowhere OnWindowEnter_MainMenu"));
			Assert.StartsWith("error: no method NoSuchMethod()", game.Run("send UI NoSuchMethod"));
			float time = Time.time;
			game.Run("frames 3 0.5");
			// Three frames of 0.5 seconds move Time.time forward by 1.5, compared to three decimal
			// places.
			Assert.Equal(time + 1.5f, Time.time, 3);
			game.Run("net off");
			Assert.Equal(NetworkReachability.NotReachable, Application.internetReachability);
			// Run gathers the output of both commands, because it marks the output length before
			// the first one.
			Assert.Contains("trigger: common_back", game.Run("key Escape", "send UI SetMainFlowTrigger common_back"));
			game.Run("quit");
			Assert.True(game.Session.Ended);
		}
	}

	[Fact]
	public void SavedSettingsAreReadBackAfterARestart()
	{
		string folder = Directory.CreateTempSubdirectory("storage").FullName;
		EngineHost.DataPath = folder;
		KeyValueStorage.SetValue("AdvertsDisabled", true);
		KeyValueStorage.SetValue("MusicDisabled", 1);
		KeyValueStorage.SetValue("BestTime", 61.25f);
		KeyValueStorage.SetValue("FenbeLio.User.ID", 5000000000L);
		KeyValueStorage.SetDictionary("Dictionary", new Dictionary<string, Value> { { "ALPY", 3 } });
		KeyValueStorage.Flush();
		KeyValueStorage.SetValue("NotFlushed", "x");

		// A new process reads the file again.
		EngineHost.DataPath = Directory.CreateTempSubdirectory("other").FullName;
		// An empty folder shows none of the keys, so the reads below depend on the first folder's
		// flushed file.
		Assert.False(KeyValueStorage.Contains("AdvertsDisabled"));
		EngineHost.DataPath = folder;

		// Values convert on read: true comes back as 1 and 1 as true, and 61.25 reads as the
		// string "61.25".
		Assert.Equal(1, (int)KeyValueStorage.GetValue("AdvertsDisabled", 0));
		Assert.True((bool)KeyValueStorage.GetValue("MusicDisabled", 0));
		Assert.False((bool)KeyValueStorage.GetValue("SFXDisabled", 0));
		Assert.Equal(61.25f, (float)KeyValueStorage.GetValue("BestTime", 0.0f));
		Assert.Equal("61.25", (string)KeyValueStorage.GetValue("BestTime", string.Empty));
		long id;
		Assert.True(KeyValueStorage.TryGetValue<long>("FenbeLio.User.ID", out id));
		Assert.Equal(5000000000L, id);
		DictionaryValue words;
		Value count = null;
		Assert.True(KeyValueStorage.TryGetKeyValue("Dictionary", out words) && words.TryGetValue("ALPY", out count));
		Assert.Equal(3, (int)count);
		// Written after Flush, so it never reached the file.
		Assert.False(KeyValueStorage.Contains("NotFlushed"));
	}

	[Fact]
	public void TheRemoveAdvertsPurchaseFailsUnpaidAndSucceedsWhenATestPays()
	{
		using (TestGame game = new TestGame())
		{
			List<string> results = new List<string>();
			System.Action<string> failed = error => results.Add("failed: " + error);
			System.Action<StoreProduct, string> succeeded = (product, receipt) => results.Add("bought " + product.ProductId);
			StoreManager.PurchaseFailed += failed;
			StoreManager.PurchaseSucceeded += succeeded;
			try
			{
				Assert.True(StoreManager.IsStoreReady);
				Assert.NotNull(StoreManager.GetProduct("com.melrilor.fl.disableads"));
				// Unpaid, this first purchase fails with "Purchase cancelled", and two frames let
				// that result arrive.
				StoreManager.PurchaseProduct("com.melrilor.fl.disableads");
				game.Run("frames 2");
				GoogleIAB.PaidForTests = true;
				StoreManager.PurchaseProduct("com.melrilor.fl.disableads");
				game.Run("frames 2");
			}
			finally
			{
				// Resetting the static flag keeps later tests unpaid.
				GoogleIAB.PaidForTests = false;
				StoreManager.PurchaseFailed -= failed;
				StoreManager.PurchaseSucceeded -= succeeded;
			}
			Assert.Equal(new[] { "failed: Purchase cancelled", "bought com.melrilor.fl.disableads" }, results);
		}
	}
}
