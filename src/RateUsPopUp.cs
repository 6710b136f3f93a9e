/*
 * Starts a native rate-us prompt with a title, message and app link, except on iPhone, where it
 * returns at once.
 */
using UnityEngine;
using UnityEngine.UI;

static public class RateUsPopUp
{
    public static void ShowRateUs(string title, string message, string appLink)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return;
        }

        NativeRateUS requestUS = new NativeRateUS(title, message);
        requestUS.SetAppLink(appLink);
        requestUS.InitRateUS();
    }
}
