// Stand-in for the app-store plugin's handler (global AppstoreHandler): prints the store page it would open. Not the real plugin.
using UnityEngine;

public class AppstoreHandler : MonoBehaviour
{
	public void openAppInStore(string appID)
	{
		Debug.Log("App store: would open the store page of " + appID);
	}
}
