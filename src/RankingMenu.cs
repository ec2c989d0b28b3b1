using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RankingMenu : MonoBehaviour
{
    public Text countdownText;
    public Text statusText;
    public Text rankingText;

    /// <summary>
    /// Shows the sorted ranking: place, name and score
    /// </summary>
    public void init()
    {
        Player me = GameState.instance.me;
        RankingManager.instance.leaderBoardPlayersList = new List<RankingManager.individualPDetails>();
        string list = "";
        for (int i = 0; i < me.rankingSorted.Count; i++)
        {
            RankingData data = me.rankingDatas[me.rankingSorted[i]];
            RankingManager.individualPDetails details = new RankingManager.individualPDetails { profileImgUrl = data.pictureURL, name = getName(me.rankingSorted[i]), score = data.score };
            RankingManager.instance.leaderBoardPlayersList.Add(details);
            list += (i + 1) + ". " + details.name + " " + details.score + "\n";
        }
        rankingText.text = list;
    }

    /// <summary>
    /// Shows that the ranking couldn't be loaded
    /// </summary>
    public void displayRankingStatus()
    {
        statusText.text = Language.Get("RANKING_NOT_LOADED");
    }

    /// <summary>
    /// The name of a ranking entry: an NPC's from NpcConfigId
    /// </summary>
    public static string getName(string id)
    {
        NpcConfigId npcId = (NpcConfigId)long.Parse(id);
        if (System.Enum.IsDefined(typeof(NpcConfigId), npcId))
        {
            return npcId.ToString();
        }
        return GameState.instance.me.rankingDatas[id].name ?? Language.Get("YOU");
    }
}
