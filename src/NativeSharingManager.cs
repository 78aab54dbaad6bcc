/*
 * Shares a texture through the Android share sheet. Share writes the texture as a PNG to a fixed
 * file in persistent data. It then builds a send intent carrying the subject, the text and a file
 * URI to that image, and starts a chooser from Unity's current activity.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SocialPlatforms;

public static class NativeSharingManager
{
    public static void Share(string iCaption, string iMessage, Texture2D iTexture)
    {
        byte[] screenshot = iTexture.EncodeToPNG();

        // The path is the same every time, so each share overwrites the previous image.
        string imagePath = GetImagePath();
        File.WriteAllBytes(imagePath, screenshot);

        AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
        AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file:///" + imagePath);

        AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
        AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");

        intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), iCaption);
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), iMessage);
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
        // The wildcard image type lets any app that accepts images appear in the chooser.
        intentObject.Call<AndroidJavaObject>("setType", "image/*");

        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");

        AndroidJavaObject chooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, "share via");
        currentActivity.Call("startActivity", chooser);
    }

    private static void AndroidSocialGateOnOnShareIntentCallback(bool iB, string iS)
    {
        // Prints the flag and the string it receives to the Unity log.
        Debug.Log(iB + " " + iS);
    }

    static string GetImagePath()
    {
        return Application.persistentDataPath + "/screen.png";
    }

}
