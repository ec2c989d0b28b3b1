using UnityEngine;
using UnityEngine.UI;

public class RankingNotificationMenu : MonoBehaviour
{
    public Text friendText;

    /// <summary>
    /// Shows the entry's name and picture URL
    /// </summary>
    public void setPicture(string id)
    {
        friendText.text = RankingMenu.getName(id) + " " + GameState.instance.me.rankingDatas[id].pictureURL;
    }
}
