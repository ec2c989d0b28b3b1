using UnityEngine;

public class MainScene : MonoBehaviour
{
    public RankingMenu rankingMenu;

    void Awake()
    {
        GameState.instance.mainScene = this;
    }

    /// <summary>
    /// Starts the ranking's countdown and its first load
    /// </summary>
    public void Start()
    {
        RankingManager.instance.init();
        RankingManager.instance.initRanking(GameState.instance.installedFriends, rankingMenu.displayRankingStatus);
    }
}
