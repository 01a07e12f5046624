// The start: does the engine's part (objects, frames, scene loads) and drives the store stand-in through IAPManager.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

void Show(GameObject obj)
{
	// !obj is false once Destroy has run, so a destroyed object prints gone without activeSelf
	// being read.
	Debug.Log("Example -> " + obj.name + ": " + (!obj ? "gone" : obj.activeSelf ? "active" : "hidden"));
}

GameObject music = new GameObject("Music");
music.AddComponent<Indestructible>();
GameObject tutorial = new GameObject("Tutorial");
tutorial.AddComponent<HideInGame>();
// Awake already ran inside AddComponent, so this frame runs Start and then Update on both
// components.
GameObject.RunFrame();
Show(tutorial);
// Destroys each object that DontDestroyOnLoad did not mark as kept.
SceneManager.LoadScene("Two");
GameObject laterMusic = new GameObject("Music");
laterMusic.AddComponent<Indestructible>();
GameObject.RunFrame();
Show(music);
Show(tutorial);
Show(laterMusic);

IAPManager iap = new IAPManager();
iap.ProductListReceivedEvent += () => Debug.Log("Example -> ProductListReceivedEvent");
iap.PurchaseSuccessEvent += (productId) => Debug.Log("Example -> PurchaseSuccessEvent: " + productId + ", quantity " + iap.GetQuantityForProductId(productId));
iap.PurchaseFailedEvent += () => Debug.Log("Example -> PurchaseFailedEvent");
iap.RestorePurchaseFinishedEvent += (success) => Debug.Log("Example -> RestorePurchaseFinishedEvent: " + success);
GameObject.RunFrame();

// With no arguments, one LivesPack1 purchase is tried. Any argument that is not exactly the name
// of a ProductIds member makes Enum.Parse throw.
foreach (string name in args.Length > 0 ? args : new[] { "LivesPack1" })
{
	IAPManager.ProductIds productId = Enum.Parse<IAPManager.ProductIds>(name);
	Debug.Log("Example -> " + productId + ": price " + IAPManager.GetDefaultFormattedPrice(productId) + ", removes ads " + IAPManager.DoesPurchaseRemoveAds(productId) + ", CanPurchase " + iap.CanPurchase(productId));
	iap.Purchase(productId);
	GameObject.RunFrame();
}

iap.RestorePurchases();
GameObject.RunFrame();
