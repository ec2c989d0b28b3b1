/*
 * Field initializers read the saved values from PlayerPrefs when a Player is built, and each set
 * method writes its one value back and saves. The entries map changes in memory through
 * updateRankingData and clearRankingDatas, and only setRankingDatas writes it, as a whole. The
 * player's own entry sits under rankingPortalId, and sortRanking must run after the entries change
 * so that rankingSorted matches them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// The player's ranking state, saved to PlayerPrefs and loaded back on the next start
/// </summary>
public class Player
{
    private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { IncludeFields = true };

    public string portalId;
    public string portalName;
    public string portalPictureURL;

    public int rankingScore = PlayerPrefs.GetInt("rankingScore");
    public int rankingHighScore = PlayerPrefs.GetInt("rankingHighScore");
    public int rankingTimeLeft = PlayerPrefs.GetInt("rankingTimeLeft");
    public int rankingReceivedTime = PlayerPrefs.GetInt("rankingReceivedTime");
    public bool hasUnsavedRankingScore = PlayerPrefs.GetInt("hasUnsavedRankingScore") == 1;
    /// <summary>
    /// Gives an empty map when nothing is saved. IncludeFields is set because RankingData keeps its
    /// values in public fields, which System.Text.Json otherwise skips.
    /// </summary>
    public Dictionary<string, RankingData> rankingDatas = JsonSerializer.Deserialize<Dictionary<string, RankingData>>(PlayerPrefs.GetString("rankingDatas", "{}"), jsonOptions);
    public List<RankingRewardData> rankingRewardDatas = JsonSerializer.Deserialize<List<RankingRewardData>>(PlayerPrefs.GetString("rankingRewardDatas", "[]"), jsonOptions);
    public List<string> rankingSorted;

    public Player()
    {
        // Puts the saved score under the current id, which is "201" before sign-in, so the player
        // is in the ranking from the start.
        updateRankingData(rankingPortalId, rankingScore);
        sortRanking();
    }

    /// <summary>
    /// The id in the ranking: the portal id when signed in, else "201" (not joined)
    /// </summary>
    public string rankingPortalId
    {
        get { return portalId ?? "201"; }
    }

    /// <summary>
    /// Signs the player in: my ranking entry moves to the portal id
    /// </summary>
    public void setPortal(string id, string name, string pictureURL)
    {
        // Removes the entry under the old id first; otherwise the player would be listed twice,
        // under "201" and under the portal id.
        rankingDatas.Remove(rankingPortalId);
        portalId = id;
        portalName = name;
        portalPictureURL = pictureURL;
        updateRankingData(rankingPortalId, rankingScore);
        sortRanking();
    }

    public void setRankingScore(int score)
    {
        rankingScore = score;
        saveInt("rankingScore", score);
    }

    public void setRankingHighScore(int score)
    {
        rankingHighScore = score;
        saveInt("rankingHighScore", score);
    }

    public void setRankingTimeLeft(int timeLeft)
    {
        rankingTimeLeft = timeLeft;
        saveInt("rankingTimeLeft", timeLeft);
    }

    public void setRankingReceivedTime(int time)
    {
        rankingReceivedTime = time;
        saveInt("rankingReceivedTime", time);
    }

    public void setHasUnsavedRankingScore(bool unsaved)
    {
        hasUnsavedRankingScore = unsaved;
        saveInt("hasUnsavedRankingScore", unsaved ? 1 : 0);
    }

    public void setRankingRewardDatas(List<RankingRewardData> rewardDatas)
    {
        rankingRewardDatas = rewardDatas;
        PlayerPrefs.SetString("rankingRewardDatas", JsonSerializer.Serialize(rewardDatas, jsonOptions));
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Takes no argument: callers change rankingDatas first, then call this to write the whole map.
    /// </summary>
    public void setRankingDatas()
    {
        PlayerPrefs.SetString("rankingDatas", JsonSerializer.Serialize(rankingDatas, jsonOptions));
        PlayerPrefs.Save();
    }

    public void updateRankingData(string id, int score)
    {
        if (!rankingDatas.ContainsKey(id))
        {
            // A new entry has no name or picture, which RankingMenu.getName shows as "You" unless
            // the id is an NPC's.
            rankingDatas[id] = new RankingData();
        }
        rankingDatas[id].score = score;
    }

    public void clearRankingDatas()
    {
        rankingDatas.Clear();
    }

    /// <summary>
    /// Builds a new sorted list of the ids, best score first
    /// </summary>
    public void sortRanking()
    {
        // OrderByDescending is stable, so equal scores keep the map's enumeration order: A 950, B
        // 0, C 0 gives A, B, C.
        rankingSorted = rankingDatas.OrderByDescending(pair => pair.Value.score).Select(pair => pair.Key).ToList();
    }

    void saveInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
        PlayerPrefs.Save();
    }
}
