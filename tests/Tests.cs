using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Xunit;

// One class: the stand-ins hold static state, so these tests run one after another.
public class Tests
{
	private List<object> heard = new List<object>();

	public Tests()
	{
		SceneManager.LoadScene("Test");
		// Drops store answers that an earlier test queued but never ran.
		GameObject.handed.Clear();
		// Clears IAPManager's static store controller by reflection. A static value outlives each
		// test instance, so without this a test could start with an earlier test's store.
		typeof(IAPManager).GetField("m_StoreController", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		UnityPurchasing.TakesPayment = false;
		Application.platform = RuntimePlatform.LinuxPlayer;
	}

	private IAPManager InitializedManager()
	{
		IAPManager iap = new IAPManager();
		iap.PurchaseSuccessEvent += (productId) => heard.Add(productId);
		iap.PurchaseFailedEvent += () => heard.Add("failed");
		iap.RestorePurchaseFinishedEvent += (success) => heard.Add(success);
		GameObject.RunFrame();
		return iap;
	}

	[Fact]
	public void HideInGame_HidesItsObjectBeforeStartRuns()
	{
		GameObject tutorial = new GameObject("Tutorial");
		tutorial.AddComponent<HideInGame>();
		tutorial.AddComponent<Indestructible>();
		GameObject.RunFrame();

		Assert.False(tutorial.activeSelf);
		Assert.Equal("Tutorial", tutorial.name);
	}

	[Fact]
	public void Indestructible_KeepsFirstCopyAcrossSceneLoad_AndDestroysLaterOne()
	{
		GameObject music = new GameObject("Music");
		music.AddComponent<Indestructible>();
		GameObject.RunFrame();
		SceneManager.LoadScene("Two");
		GameObject laterMusic = new GameObject("Music");
		laterMusic.AddComponent<Indestructible>();
		GameObject.RunFrame();

		Assert.True(music);
		Assert.Equal("Music_INDESTRUCTIBLE_", music.name);
		Assert.False(laterMusic);
	}

	[Fact]
	public void StoreInitializes_RaisesProductListReceivedOnce_ThenCanPurchaseRegisteredProductOnly()
	{
		IAPManager iap = new IAPManager();
		iap.ProductListReceivedEvent += () => heard.Add("product list");
		Assert.False(iap.CanPurchase(IAPManager.ProductIds.LivesPack1));
		GameObject.RunFrame();

		Assert.Equal(new object[] { "product list" }, heard);
		Assert.True(iap.CanPurchase(IAPManager.ProductIds.LivesPack1));
		Assert.False(iap.CanPurchase(IAPManager.ProductIds.None));
	}

	[Fact]
	public void Purchase_FailsUnpaid_AndSucceedsPaidWithTheProduct()
	{
		IAPManager iap = InitializedManager();
		iap.Purchase(IAPManager.ProductIds.LivesPack2);
		GameObject.RunFrame();
		UnityPurchasing.TakesPayment = true;
		iap.Purchase(IAPManager.ProductIds.LivesPack2);
		GameObject.RunFrame();

		// The unpaid purchase raises only the product-less failure event, and the paid one reports
		// LivesPack2.
		Assert.Equal(new object[] { "failed", IAPManager.ProductIds.LivesPack2 }, heard);
	}

	[Fact]
	public void RestorePurchases_ReplaysBoughtNonConsumableOnApple_AndFinishesElsewhere()
	{
		IAPManager iap = InitializedManager();
		iap.RestorePurchases();
		// This is asserted without running a frame, so off Apple platforms the restore must report
		// true inside the call itself.
		Assert.Equal(new object[] { true }, heard);

		heard.Clear();
		Application.platform = RuntimePlatform.IPhonePlayer;
		UnityPurchasing.TakesPayment = true;
		iap.Purchase(IAPManager.ProductIds.Unlock);
		iap.Purchase(IAPManager.ProductIds.LivesPack1);
		GameObject.RunFrame();
		iap.RestorePurchases();
		GameObject.RunFrame();

		// Both purchases settle in one frame, in call order. The restore then replays Unlock but
		// not LivesPack1, which the stub does only for a non-consumable, and its callback reports
		// true last.
		Assert.Equal(new object[] { IAPManager.ProductIds.Unlock, IAPManager.ProductIds.LivesPack1, IAPManager.ProductIds.Unlock, true }, heard);
	}

	[Fact]
	public void ProcessPurchase_OfUnknownProductId_RaisesPurchaseFailed()
	{
		IAPManager iap = InitializedManager();
		// The product is built directly and never registered. With empty IDs and the Linux
		// platform, its store id falls back to Mystery.
		iap.ProcessPurchase(new PurchaseEventArgs(new Product("Mystery", ProductType.Consumable, new IDs())));

		Assert.Equal(new object[] { "failed" }, heard);
	}

	[Fact]
	public void Catalog_AnswersForKnownProduct_AndForNone()
	{
		IAPManager iap = new IAPManager();

		Assert.True(IAPManager.DoesPurchaseRemoveAds(IAPManager.ProductIds.Unlock));
		Assert.Equal("$3.99", IAPManager.GetDefaultFormattedPrice(IAPManager.ProductIds.WildcardsPack3));
		Assert.Equal(250, iap.GetQuantityForProductId(IAPManager.ProductIds.LivesPack2));
		Assert.False(IAPManager.DoesPurchaseRemoveAds(IAPManager.ProductIds.None));
		Assert.Equal(string.Empty, IAPManager.GetDefaultFormattedPrice(IAPManager.ProductIds.None));
		Assert.Equal(-1, iap.GetQuantityForProductId(IAPManager.ProductIds.None));
	}
}
