/*
 * Exposes a platform value that always reports Android.
 */
using UnityEngine;

public static class ApplicationUtils {
	public static RuntimePlatform platform {
		get {
			RuntimePlatform lPlatform = RuntimePlatform.Android;
			return lPlatform;
		}
	}
}
