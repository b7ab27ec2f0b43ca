/*
 * Unity component that only logs when an access token string is received.
 */
using UnityEngine;

public class AccessManager : MonoBehaviour
{
 
	void OnAccessToken(string accessToken)
	{
		SfDebug.Log("Received access token");
	}

	
}
