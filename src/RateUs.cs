/*
 * Builds a store-listing link from the Android template and the app identifier at start, and opens
 * it when OpenRateUrl is called.
 */
using UnityEngine;

public class RateUs : MonoBehaviour
{
	public string iOSAppID = "YOUR_IOS_APP_ID";

	const string AndroidRatingURI = "http://play.google.com/store/apps/details?id={0}";
	const string iOSRatingURI = "itms://itunes.apple.com/us/app/apple-store/{0}";

	private string url;

	void Start()
	{
		url = AndroidRatingURI.Replace("{0}", Application.identifier);
    }

	

	public void OpenRateUrl()
	{
		if (!string.IsNullOrEmpty(url))
		{
			Application.OpenURL(url);
		}
		else
		{
			Debug.LogWarning("Unable to open URL, invalid OS");
		}
	}
}
