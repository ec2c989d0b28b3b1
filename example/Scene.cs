// The host's part: builds the scene's objects as loading the scene would, and signs the player in as sign-in would.
using UnityEngine;
using UnityEngine.UI;

public static class Scene
{
    /// <summary>
    /// Builds the scene's objects, menus closed
    /// </summary>
    public static void load()
    {
        new GameObject().AddComponent<GameState>();
        new GameObject().AddComponent<RankingManager>();
        MenuManager menus = new GameObject().AddComponent<MenuManager>();
        menus.rankingWinMenu = closed<RankingWinMenu>();
        menus.rankingWinMenu.messageText = text();
        menus.errorMenu = closed<ErrorMenu>();
        menus.errorMenu.messageText = text();
        menus.rankingNotificationMenu = closed<RankingNotificationMenu>();
        menus.rankingNotificationMenu.friendText = text();
        RankingMenu rankingMenu = closed<RankingMenu>();
        rankingMenu.countdownText = text();
        rankingMenu.statusText = text();
        rankingMenu.rankingText = text();
        new GameObject().AddComponent<MainScene>().rankingMenu = rankingMenu;
    }

    /// <summary>
    /// Signs in, with the friends who installed the game
    /// </summary>
    public static void signIn(string id, string name, params string[] friends)
    {
        GameState.instance.me.setPortal(id, name, "pictures/" + id + ".png");
        foreach (string friend in friends)
        {
            string[] idAndName = friend.Split('=');
            GameState.instance.installedFriends[idAndName[0]] = new FBFriend { name = idAndName[1], pictureURL = "pictures/" + idAndName[0] + ".png" };
        }
    }

    static T closed<T>() where T : MonoBehaviour, new()
    {
        GameObject menu = new GameObject();
        menu.SetActive(false);
        return menu.AddComponent<T>();
    }

    static Text text()
    {
        return new GameObject().AddComponent<Text>();
    }
}
