using UnityEngine;
using UnityEngine.UI;

// Shows the player car's forward speed; GameController hands it the car
public class SpeedoMeter : MonoBehaviour
{
	public Rigidbody carRigidBody;
	public Transform carTransfom;
	public Text speedText;

	void Update()
	{
		speedText.text = Mathf.RoundToInt(Vector3.Dot(carRigidBody.velocity, carTransfom.forward) * 3.6f) + " km/h";
	}
}
