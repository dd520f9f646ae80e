/*
 * Drives the player car through WheelColliders each physics step, taking input from
 * InputController and nitrous state from Ace_IngameUiControl. Boosting doubles torque and
 * steering, pushes the car forward and widens the camera view. Collisions handle going out of
 * bounds, which costs a chance and respawns the car at the last checkpoint from GameController,
 * and reaching the finish. Checkpoint triggers advance a static counter that the respawn logic
 * reads.
 */
using System;
using UnityEngine;

// Car config
public class Car : MonoBehaviour
{
	public float brakeForce;
	public Transform centerOfMass;
	public ParticleSystem fire;

	public Rigidbody m_rigidBody;
	public float steer;
	public float accelerate;
	private int boostervalue;

	public float speedLimit;
	public float carDotProduct;

	public float start;
	public float End;
	public float Lerpvalue;

	public AnimationCurve steerCurve;

	public float maxTorque = 50f;

	public static int checkPointCount;
	private float lastTimeIncrease;

	public float carbreak = 1f;
	public bool doOnce = true;
	public WheelCollider[] wheelColliders = new WheelCollider[4];
	public Transform[] tireMeshes = new Transform[4];


	[Range(0.01f, 0.1f)]
	public float speedBoostChange = 0.1f;

	private float turnAngle;

	public bool limitApplied;
	private bool checkedChances;
	
	private Quaternion originalRotation;
	private Camera carCam;
	private float originalCamFov;
	private float TargetCameraFov = 75f;
	private float slowdown;
	private float finalAngle;

	public static Car Static = null;

	void Start()
	{
		m_rigidBody = GetComponent<Rigidbody>();
		// Moves the rigidbody's center of mass to the assigned child point; the physics uses this
		// point for stability.
		m_rigidBody.centerOfMass = centerOfMass.localPosition;
		Static = this;
		// The counter is static and outlives scene loads, so it is cleared for each new race.
		checkPointCount = 0;

		originalRotation = transform.rotation;
		carCam = Camera.main;
		// Kept so the boost zoom can ease back to the original field of view.
		originalCamFov = carCam.fieldOfView;
	}

	void Update()
	{
		// Update wheel meshes
		UpdateMeshesPositions();
	}


	void OnCollisionEnter(Collision incoming)
	{
		// doOnce stops one out-of-bounds contact from costing several chances. It is re-armed by
		// Container or StartingLocation contact, or after the respawn settles.
		if (incoming.collider.name.Contains("Bounds") && doOnce)
		{
			transform.position = incoming.collider.transform.GetChild(0).position; 
			transform.rotation = incoming.collider.transform.GetChild(0).localRotation;
			m_rigidBody.velocity = Vector3.zero;
			m_rigidBody.angularVelocity = Vector3.zero;
			doOnce = false;
			Ace_IngameUiControl.Static.chancesCount --;
			// This then places the car at the current checkpoint, replacing the position just
			// taken from the bounds child.
			ResetCarStateToStart();
		}
		
		if (incoming.collider.name.Contains("Container") || incoming.collider.name.Contains("StartingLocation"))
		{
			doOnce = true;
		}
		else if (incoming.collider.name.Contains("LevelFinish"))
		{
			Ace_IngameUiControl.Static.GameFinishMenuActive();
			m_rigidBody.velocity = Vector3.zero;
			
			for (int i = 0; i < 4; i ++)
			{
				wheelColliders[i].motorTorque = 0;
				wheelColliders[i].brakeTorque = brakeForce * 10;
			}
			
			SoundController.Static.pichvolume = 0;
			fire.enableEmission = false;
			SoundController.Static.stopNitrousSound();
			// Disabling the component stops FixedUpdate, so input can no longer move the car after
			// the finish.
			this.enabled = false;
		}
		
		wheelColliders[0].steerAngle = InputController.Static.HorizontalAxis /10;
		wheelColliders[1].steerAngle = wheelColliders[0].steerAngle;
		
	}
	
	public void ResetCarStateToStart()
	{
		m_rigidBody.velocity = Vector3.zero;
		m_rigidBody.angularVelocity = Vector3.zero;
		doOnce = false;
		// The car is held kinematic while it is repositioned, and FallDowntoGround releases it 0.1
		// s later.
		m_rigidBody.isKinematic = true;
		Invoke("FallDowntoGround", 0.1f);
		// The index is clamped to the last checkpoint. For example, with 5 checkpoints and a count
		// of 7, the car respawns at index 4.
		if(checkPointCount > GameController.Static.checkPoints.Length - 1)
		{
			checkPointCount = GameController.Static.checkPoints.Length-1;
		}
		transform.position = GameController.Static.checkPoints[checkPointCount].position;
		transform.rotation = GameController.Static.checkPoints[checkPointCount].localRotation;
		Ace_IngameUiControl.Static.nitrousEnergy = 1;
	}

	void OnCollisionExit(Collision collisionInfo)
	{
		if (collisionInfo.collider.name.Contains("Container"))
		{
			Ace_IngameUiControl.Static.ingamescore++;
			doOnce = true;
		}
	}

	void OnTriggerEnter(Collider collider)
	{
		// The one-second cooldown and disabling the trigger make each checkpoint count once.
		if(collider.name.Contains("CheckPoint") && Time.timeSinceLevelLoad - lastTimeIncrease > 1)
		{
			SoundController.Static.playSoundFromName("CheckPoint");
			checkPointCount ++;
			collider.enabled = false;
			lastTimeIncrease = Time.timeSinceLevelLoad;
		}
	}

	// Physics calculation
	void FixedUpdate()
	{
		steer = InputController.Static.HorizontalAxis;
		accelerate = InputController.Static.VerticalAxis;
		
		
		// Boosting forces full throttle and sets boostervalue to 2, which doubles both motor
		// torque and steer angle. Each step it also adds speedBoostChange of velocity along the
		// car's forward direction.
		if (InputController.Static.isbooster &&  Ace_IngameUiControl.Static.nitrousEnergy > 0.1f)
		{
			accelerate = 1;
			boostervalue = 2;
			m_rigidBody.AddForce(transform.forward * speedBoostChange, ForceMode.VelocityChange);
			Ace_IngameUiControl.Static.ReduceNitrousEnergy();
			fire.enableEmission = true;
			SoundController.Static.playNitrousSound();
			carCam.fieldOfView = Mathf.Lerp(carCam.fieldOfView, TargetCameraFov, Time.deltaTime*2f);
		}
		else
		{
			fire.enableEmission = false;
			SoundController.Static.stopNitrousSound();
			boostervalue = 1;
			carCam.fieldOfView = Mathf.Lerp(carCam.fieldOfView, originalCamFov, Time.deltaTime*3);
		}

		// This is the signed forward speed, which is negative when rolling backward.
		carDotProduct = Vector3.Dot(m_rigidBody.velocity, transform.forward);

		Lerpvalue = carDotProduct;
		// For example, with throttle 1 at forward speed 3, the value is 1 × 2 = 2, clamped to 1.
		// With throttle 0.5 at rest, it is 0.5.
		SoundController.Static.pichvolume = Mathf.Clamp(accelerate * (1 + carDotProduct/3) , -1, 1);

		// steerCurve maps forward speed to a 0..1 blend between start and End, so the maximum
		// steer angle changes with speed.
		turnAngle = Mathf.Lerp(start, End, steerCurve.Evaluate(Lerpvalue));

		finalAngle = (steer * turnAngle) * boostervalue;
		wheelColliders[0].steerAngle = finalAngle;
		wheelColliders[1].steerAngle = finalAngle;

		carDotProduct = Vector3.Dot(m_rigidBody.velocity, transform.forward);

		// Motor and braking calculation
		for (int i = 0; i < 2; i++)
		{
			if (carDotProduct<speedLimit)
			{
				wheelColliders[i].motorTorque = accelerate * maxTorque * boostervalue;
			}
			else
			{
				wheelColliders[i].motorTorque = -1 * maxTorque * boostervalue;
			}
		}

		// Reverse input rotates the body directly. If the car is still moving forward faster than
		// 1 on the ground, its velocity is zeroed at once.
		if (accelerate < 0)
		{
			transform.Rotate(0, -steer/3, 0);
			if (carDotProduct > 1 && wheelColliders[0].isGrounded)
			{
				m_rigidBody.velocity = Vector3.zero;
			}
		}
		else if (accelerate > 0.1f && carDotProduct < 1)
		{
			// Gives a one-unit velocity kick along the car's forward direction while the forward
			// speed is below 1, helping it start moving.
			m_rigidBody.AddForce(transform.forward, ForceMode.VelocityChange); 
		}
		else if (accelerate == 0)
		{
			for (int i = 0; i < 2; i++)
			{
				wheelColliders[i].motorTorque = 0;
				wheelColliders[i].brakeTorque = 0;
			}
		}

		if (carDotProduct<1 && accelerate == 1)
		{
			transform.Rotate(0, steer, 0);
		}
		
		//If No chances left
		if (Ace_IngameUiControl.Static.chancesCount < 0 && !checkedChances) 
		{
			Ace_IngameUiControl.Static.gameend();
			m_rigidBody.velocity = Vector3.zero;
			checkedChances = true;
		}
		
	}
	
	void UpdateMeshesPositions()
	{
		for (int i = 0; i < 4; i++)
		{
			Quaternion quat;
			Vector3 position;
			// The wheelColliders and tireMeshes arrays are matched by index, and each mesh copies
			// the pose of its collider.
			wheelColliders[i].GetWorldPose(out position, out quat);
			tireMeshes[i].position = position;
			tireMeshes[i].rotation = quat;
		}
	}

	/// <summary>
	/// Re-enables physics after a respawn, clears leftover motor torque and re-arms out-of-bounds
	/// detection.
	/// </summary>
	void FallDowntoGround()
	{
		m_rigidBody.isKinematic = false;

		for (int i = 0; i < 4; i++)
		{
			wheelColliders[i].motorTorque = 0;
			doOnce = true;
		}
	}
}
