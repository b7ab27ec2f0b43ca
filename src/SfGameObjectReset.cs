using UnityEngine;

/// <summary>
/// Remembers where its transform stands when it wakes, and puts it back there on Reset.
/// </summary>
public class SfGameObjectReset : MonoBehaviour
{
	Vector3 _position;
	Quaternion _rotation;

	void Awake ()
	{
		_position = transform.position;
		_rotation = transform.rotation;
	}

	public void Reset ()
	{
		transform.position = _position;
		transform.rotation = _rotation;
	}
}
