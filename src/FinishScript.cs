using UnityEngine;

public class FinishScript : MonoBehaviour {

    void Start () {
		
	}
	
	void Update () {
		
	}
}
