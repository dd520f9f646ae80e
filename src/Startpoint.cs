using UnityEngine;

// Puts the player's car back for a retry
public class Startpoint : MonoBehaviour
{
	public static Startpoint Static;

	void Start()
	{
		Static = this;
	}

	public void Reset()
	{
		Car.Static.ResetCarStateToStart();
	}
}
