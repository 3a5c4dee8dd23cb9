/*
 * Stretches this object's sprite to fill the view of the assigned orthographic camera and centres
 * it on that camera while keeping its own z. It runs on Start and again from SceneActived.
 */
using UnityEngine;

public class BackgroundImage : MonoBehaviour
{

	// Use this for initialization
	void Start ()
	{
		SpriteRenderer img = this.GetComponent<SpriteRenderer>();

		if (img == null)
		{
			return;
		}

		//1
		transform.localScale = new Vector3(1,1,1);
	 
		float width = img.sprite.bounds.size.x; //source img width
		float height = img.sprite.bounds.size.y; //source img height
		float worldScreenHeight = cam.orthographicSize * 2f;
		// Width is the view height times the screen aspect; e.g. orthographic size 5 on 1920x1080
		// gives 10 units high and about 17.78 wide, so a 4x2 sprite scales by about 4.44 and 5.
		float worldScreenWidth = worldScreenHeight / Screen.height * Screen.width;

		//2
		transform.position = new Vector3(cam.transform.position.x, cam.transform.position.y, transform.position.z);
		transform.localScale = new Vector2(worldScreenWidth / width, worldScreenHeight / height);

	}

    [SerializeField]
    private Camera cam;
	void SceneActived()
	{
		Start();
	}
}
