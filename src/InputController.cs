using UnityEngine;

// Reads the player's input each frame for the car
public class InputController : MonoBehaviour
{
	public float HorizontalAxis, VerticalAxis;
	public bool isbooster;

	public static InputController Static;

	void Start()
	{
		Static = this;
	}

	void Update()
	{
		HorizontalAxis = Input.GetAxis("Horizontal");
		VerticalAxis = Input.GetAxis("Vertical");
		isbooster = Input.GetKey(KeyCode.Space);
	}
}
