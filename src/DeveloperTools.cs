using UnityEngine;

/// <summary>
/// Exposes a reset of all saved settings, scores and language choice.
/// </summary>
public class DeveloperTools : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{
	}

	public void ClearPlayerPrefs()
	{
		PlayerPrefs.DeleteAll();
	}
}
