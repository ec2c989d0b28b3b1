/*
 * Formats an error as its type name, a colon and the message, such as "ServerError: Closed", then
 * activates the menu's object so it shows.
 */
using UnityEngine;
using UnityEngine.UI;

public enum ErrorMsgType
{
    ServerError
}

public class ErrorMenu : MonoBehaviour
{
    public Text messageText;

    /// <summary>
    /// Shows the error
    /// </summary>
    public void showMenu(ErrorMsgType type, string message)
    {
        messageText.text = type + ": " + message;
        gameObject.SetActive(true);
    }
}
