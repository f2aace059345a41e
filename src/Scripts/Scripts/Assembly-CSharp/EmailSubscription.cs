/*
 * Subscribes an address typed into a UI field to a mailing-list group over HTTP. Subscribe
 * validates the text, builds a JSON POST and sends it in a coroutine. Every outcome is shown
 * through ToggleBlock, which writes the caption and locks the input. While a message is displayed,
 * the next Subscribe call only dismisses it and restores the default caption, so
 * isDisplayingMessage switches the action between sending and dismissing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net.Mail;
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class EmailSubscription : MonoBehaviour
{
    [SerializeField] private string defaultMessage;

    [SerializeField] private Text captionText;
    [SerializeField] private InputField inputField;
    [SerializeField] private Button submitButton;


    [SerializeField] private string apiKey;
    [SerializeField] private string groupID;


    private bool isDisplayingMessage;
    private const string URL_FORMAT = "https://api.mailerlite.com/api/v2/groups/{0}/subscribers";
    private const string DATA_FORMAT = "{{\"email\":\"{0}\"}}";

    /// <summary>
    /// When active is true, the message is shown and the field is locked. An empty message falls
    /// back to defaultMessage.
    /// </summary>
    void ToggleBlock(bool active, string message = "")
    {
        captionText.text = String.IsNullOrEmpty(message) ? defaultMessage : message;
        inputField.interactable = !active;
        isDisplayingMessage = active;
    }

    /// <summary>
    /// Sends only when no message is shown, so unlike Subscribe it never dismisses one.
    /// </summary>
    public void AutoSub()
    {
        if (!isDisplayingMessage)
        {
            Subscribe();
        }
    }

    public void Subscribe()
    {
        if (isDisplayingMessage)
        {
            ToggleBlock(false);
            return;
        }

        string email = inputField.text;
        if (IsValidEmail(email))
        {
            var www = BuildWWW(email);
            if (www != null)
            {
                StartCoroutine(SendRequest(www));
            }
            else
            {
                ToggleBlock(true, "Subscribe error");
                Debug.Log("Subscribe error");
            }
        }
        else
        {
            ToggleBlock(true, "Invalid email");
            Debug.Log("Invalid email");
        }
    }

    /// <summary>
    /// Empty text is rejected up front. Otherwise the MailAddress constructor decides, throwing
    /// FormatException on malformed syntax.
    /// </summary>
    private bool IsValidEmail(string email)
    {
        if (string.IsNullOrEmpty(email))
            return false;
        try
        {
            MailAddress mailAddress = new MailAddress(email);
            return true;
        }
        catch (FormatException)
        {
            return false;
        }
    }

    private IEnumerator SendRequest(UnityWebRequest www)
    {
        yield return www.SendWebRequest();

        // An empty error string means the request succeeded.
        if (string.IsNullOrEmpty(www.error))
        {
            ToggleBlock(true, "Done. Thank you!");
            Debug.Log("Subscribe success");
        }
        else
        {
            ToggleBlock(true, www.error);
            Debug.Log("Subscribe error: " + www.error);
        }
    }

    private UnityWebRequest BuildWWW(string email)
    {
        string url = String.Format(URL_FORMAT, groupID);
        // The doubled braces in DATA_FORMAT escape literal braces, so the email text becomes the
        // single "email" string value of a JSON object.
        string data = String.Format(DATA_FORMAT, email);

        var post = UnityWebRequest.Post(url, "POST");
        var bytes = System.Text.Encoding.UTF8.GetBytes(data);
        // The raw UTF-8 JSON body replaces the request's upload handler, and the API key is sent
        // in a request header.
        post.uploadHandler = new UploadHandlerRaw(bytes);
        post.downloadHandler = new DownloadHandlerBuffer();
        post.SetRequestHeader("Content-type", "application/json");
        post.SetRequestHeader("X-MailerLite-ApiKey", apiKey);
        return post;
    }
}
