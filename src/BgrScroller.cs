using UnityEngine;

public class BgrScroller : MonoBehaviour {

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        // Moves the texture 0.0005 UV units left every frame, so the scroll speed follows the
        // frame rate.
        GetComponent<MeshRenderer>().material.SetTextureOffset("_MainTex", GetComponent<MeshRenderer>().material.GetTextureOffset("_MainTex") + Vector2.left * 0.0005f);
	}
}
