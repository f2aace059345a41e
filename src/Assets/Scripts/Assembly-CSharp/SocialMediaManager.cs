/*
 * Opens either a given link or one of two fixed social profile pages through Application.OpenURL.
 */
using UnityEngine;

public class SocialMediaManager : MonoBehaviour
{
    public void ShowUrl(string link)
    {
        Application.OpenURL(link);
    }

    public void ShowFB()
    {
        Application.OpenURL("https://www.facebook.com/examplestudio");
    }

    public void ShowTwitter()
    {
        Application.OpenURL("https://twitter.com/examplestudio");
    }


}
