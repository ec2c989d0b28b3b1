using System;
using UnityEngine;
using UnityEngine.UI;

public class RankingWinMenu : MonoBehaviour
{
    public Text messageText;

    /// <summary>
    /// Shows the place reached (0-based) and its reward; the last reward stands for every place below
    /// </summary>
    public void showMenu(int place)
    {
        RankingRewardData reward = GameState.instance.me.rankingRewardDatas[Math.Min(place, GameState.instance.me.rankingRewardDatas.Count - 1)];
        messageText.text = string.Format(Language.Get("RANKING_WIN"), place + 1, reward.amount, reward.type);
        gameObject.SetActive(true);
    }
}
