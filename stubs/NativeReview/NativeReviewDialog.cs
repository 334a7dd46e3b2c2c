// Stand-in for the device's native store-review dialog: prints what it would show; nobody answers it, so it closes,
// not rated, on the next frame. Not a real dialog.
using System;
using System.Collections;
using UnityEngine;

public static class NativeReviewDialog
{
	// Raised when the dialog closes; true when the player rated the app.
	public static event Action<bool> Closed;

	public static void Show(string title, string message)
	{
		Debug.Log("Native review dialog: " + title + " / " + message);
		GameObject host = new GameObject("NativeReviewDialog");
		host.AddComponent<Host>().StartCoroutine(CloseNextFrame(host));
	}

	static IEnumerator CloseNextFrame(GameObject host)
	{
		yield return null;
		UnityEngine.Object.Destroy(host);
		Closed?.Invoke(false);
	}

	class Host : MonoBehaviour
	{
	}
}
