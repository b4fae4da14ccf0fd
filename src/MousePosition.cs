using UnityEngine;
using UnityEngine.UI;

public class MousePosition : MonoBehaviour
{
	public Text text;
	public Camera mainCamera;
	// Use this for initialization
	void Start ()
	{

	}
	
	// Update is called once per frame
	void Update ()
	{
		Vector3 mousePosition = Input.mousePosition;
		mousePosition.z = 10f;
		Vector3 world = mainCamera.ScreenToWorldPoint( mousePosition );
		text.text = "Player: " + Roguelike.Player.Instance.X + ", " + Roguelike.Player.Instance.Y + '\t' + "Mouse: " + world;
	}
}
