/*
 * Test screen handler: a button named "ViewApp" opens the app's store page on a device and only
 * logs a message in the editor.
 */
using UnityEngine;

public class AppstoreTestScene : MonoBehaviour {

	public string m_appID_IOS = "000000000";
	public string m_appID_Android = "com.example.app";
	
	public void OnButtonClick( string buttonName ){
		if (buttonName == "ViewApp" ) {
			if( !Application.isEditor ){
				Singleton<AppstoreHandler>.Instance.openAppInStore(m_appID_Android);
			}
			else{
				Debug.Log("AppstoreTestScene:: Cannot view app in Editor.");
			}
		}
	}
}
