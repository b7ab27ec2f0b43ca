using UnityEngine;

/// <summary>
/// Shows or hides the game object it is on.
/// </summary>
public class SfVisibility : MonoBehaviour
{
	public void Show ()
	{
		gameObject.SetActive(true);
	}

	public void Hide ()
	{
		gameObject.SetActive(false);
	}
}
