/*
 * Gives static access to the win, error and notification menus through one instance. Only the
 * first MenuManager whose Awake runs claims it; until one has, the getter searches the live
 * objects and keeps the match.
 */
using UnityEngine;

public class MenuManager : MonoBehaviour
{
    private static MenuManager _instance;

    public RankingWinMenu rankingWinMenu;
    public ErrorMenu errorMenu;
    public RankingNotificationMenu rankingNotificationMenu;

    void Awake()
    {
        if(_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(this);
        }
    }
    /// <summary>
    /// The instance.
    /// </summary>
    public static MenuManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(MenuManager)) as MenuManager;
                if (_instance != null)
                {
                    DontDestroyOnLoad(_instance.gameObject);
                }
            }
            return _instance;
        }
    }
}
