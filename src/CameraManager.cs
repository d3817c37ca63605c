/*
 * Eases the camera each physics step toward the followed character plus an offset, closing 1/lagX
 * of the x gap and 1/lagY of the y gap, scaled by time scale, while z stays fixed.
 */
using UnityEngine;

public class CameraManager : MonoBehaviour {

    public GameObject mainCharacter;
    public bool follow;
    public float lagY, lagX, offsetX, offsetY;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
    void FixedUpdate()
    {
        if (mainCharacter == null || !follow)
            return;

        transform.position =  new Vector3(transform.position.x + (mainCharacter.transform.position.x + offsetX - transform.position.x) / lagX * Time.timeScale, transform.position.y + (mainCharacter.transform.position.y + offsetY - transform.position.y) / lagY * Time.timeScale, transform.position.z);

    }
}
