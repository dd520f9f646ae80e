using UnityEngine;

// Plays the race's sounds
public class SoundController : MonoBehaviour
{
	public AudioSource audioSource, nitrousSource, engineSource;
	public AudioClip[] clips;

	// From the car: -1 to 1, 0 at idle
	public float pichvolume;

	public static SoundController Static;

	void Start()
	{
		Static = this;
		// The end menus mute the listener, which outlives the level
		resetListner();
	}

	void Update()
	{
		engineSource.pitch = 1 + Mathf.Abs(pichvolume);
	}

	public void PlayClickSound()
	{
		playSoundFromName("click");
	}

	public void playSoundFromName(string name)
	{
		foreach (AudioClip clip in clips)
		{
			if (clip.name == name)
				audioSource.PlayOneShot(clip);
		}
	}

	public void playNitrousSound()
	{
		if (!nitrousSource.isPlaying)
			nitrousSource.Play();
	}

	public void stopNitrousSound()
	{
		nitrousSource.Stop();
	}

	public void muteSounds()
	{
		AudioListener.volume = 0;
	}

	public void resetListner()
	{
		AudioListener.volume = 1;
	}
}
