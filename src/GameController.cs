/*
 * Sets up the race scene: it uses the Player-tagged car if one exists, otherwise spawns the saved
 * vehicle, then links the speedometer to it.
 */
using UnityEngine;

public class GameController : MonoBehaviour
{
	public GameObject[] playerCars;
	public GameObject playerobject;
	private float startPlayerCarPositionZ; //starting position of the player car
	public Transform[] checkPoints;
	public static GameController Static;
	void OnEnable()
    {
		Static = this;
		playerobject = GameObject.FindGameObjectWithTag("Player");

		if(playerobject == null)
		{
			// VehicleIndex picks the prefab and defaults to 0 when nothing has been saved.
			playerobject = (GameObject) Instantiate(playerCars[PlayerPrefs.GetInt("VehicleIndex",0)]);
			Debug.Log(PlayerPrefs.GetInt("VehicleIndex",0));
		}
		
		startPlayerCarPositionZ = playerobject.transform.position.z; //set the starting position of the player car
		
		SpeedoMeter _speedoMeter = FindObjectOfType<SpeedoMeter>();
		_speedoMeter.carRigidBody = playerobject.GetComponent<Rigidbody>();
		_speedoMeter.carTransfom = playerobject.GetComponent<Transform>();
		
	}
}
