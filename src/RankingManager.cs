/*
 * Keeps the player's ranking event state in one persistent object: it loads the leaderboard from
 * the server, posts new scores and counts down the event's remaining seconds. Scores and positions
 * live on GameState.instance.me; this class rebuilds its rankingDatas from the server reply, sorts
 * them and compares the player's place before and after each change. A better place sets
 * isRankingIncreased and picks the entry just passed. A worse place at an unchanged score sets
 * isRankingDropped and picks the entry that passed the player. Either id goes to the ranking
 * notification menu. init relies on rankingTimeLeft and rankingReceivedTime already being stored,
 * because the countdown is derived from them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using UniRx;

public class RankingManager : MonoBehaviour 
{
    /// <summary>
    /// Placed after the id and score before MD5 hashing, in both initRanking and saveRankingScore.
    /// </summary>
    private const string SCORE_HASH_SECRET = "SCORE_HASH_SECRET_PLACEHOLDER";

	private static RankingManager _instance;

	/// <summary>
	/// Set to true when a score save request is sent, and back to false by the network error
	/// callback.
	/// </summary>
	private bool savingRankingScore = false;

    /// <summary>
    /// Seconds left in the ranking event. The countdown only acts while this is 0 or more, and it
    /// reaches -1 when the event ends.
    /// </summary>
    public int tempRankingTimeLeft = -1;
    /// <summary>
    /// Place from the last server reply; it stays -1 until a reply carries a Place value.
    /// </summary>
    public int rankingPlace = -1;
    public bool hasShownRankingThisSession = false;
    public bool isRankingDropped = false;
    /// <summary>
    /// Id of the entry that passed the player, set by GetOvertookFriendId when a drop is detected.
    /// </summary>
    public string overtookByFriendId;
    public bool isRankingIncreased = false;
    /// <summary>
    /// Id of the entry the player just passed, set by GetOvertakeFriendId when the player's place
    /// improves.
    /// </summary>
    public string overtakeFriendId;

    public struct individualPDetails
    {
        public string profileImgUrl;
        public string name;
        public int score;
    }

    public List<individualPDetails> leaderBoardPlayersList;

    void Awake()
    {
        // Only the first instance to wake claims the singleton and survives scene loads; later
        // instances stay alive but are never returned by instance.
        if(_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(this);
        }
    }
    /// <summary>
    /// The instance.
    /// </summary>
    public static RankingManager instance
    {
        get
        {
            // Searches the scene when accessed before any Awake has run, and keeps the object it
            // finds across scene loads.
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(RankingManager)) as RankingManager;
                if (_instance != null)
                {
                    DontDestroyOnLoad(_instance.gameObject);
                }
            }
            return _instance;
        }
    }


	/// <summary>
	/// Init
	/// </summary>
    public void init()
    {
        // Example: rankingTimeLeft of 3600 received 100 seconds ago gives 3500 seconds left.
        int timePassedSinceRankingReceived = GameUtil.currentTimestamp() - GameState.instance.me.rankingReceivedTime;
        tempRankingTimeLeft = GameState.instance.me.rankingTimeLeft - timePassedSinceRankingReceived;
        // Ticks every second in real time, and ticks are ignored once the value is below 0.
        // Example starting at 2: the first tick shows 1, the second shows 0, and the third drops
        // it to -1 and ends the event.
        Observable
            .Interval(TimeSpan.FromSeconds(1), UniRx.Scheduler.MainThreadIgnoreTimeScale)
            .Where(x => tempRankingTimeLeft >= 0)
            .Subscribe(x => 
                       {
                            tempRankingTimeLeft--;
                            if (tempRankingTimeLeft >= 0)
                            {
                                if(GameState.instance.mainScene.rankingMenu.gameObject.activeSelf)
                                    GameState.instance.mainScene.rankingMenu.countdownText.text = string.Format(Language.Get("TIME_LEFT"), GameUtil.getTimeLeft(tempRankingTimeLeft));
                            }
                            //event ended, reload the ranking without friends
							else 
                            {
                                GameState.instance.mainScene.rankingMenu.countdownText.text = Language.Get("EVENT_ENDED");
                                // Passing null friends makes the reload send an empty friend_fbids
                                // field.
                                initRanking(null, GameState.instance.mainScene.rankingMenu.displayRankingStatus);
                            }
                        }

        );
    }

    /// <summary>
    /// Once score is calculated, this function is called to update ranking score
    /// </summary>
	/// <param name="newScore">New score obtained</param>
    public void updateRankingScore(int newScore)
    {
        // Only a score higher than the stored ranking score is recorded; an equal or lower score
        // changes nothing.
        if (newScore > GameState.instance.me.rankingScore)
        {
            //only update ranking if ranking time is not 0
            if (GameState.instance.me.rankingPortalId == "201" || tempRankingTimeLeft >= 0)
            {

                int oldMyRanking = -1;
                int oldMyScore = -1;
				List<string> oldSortedRankings = null;


                // Records the player's score and place before the update. oldMyRanking stays -1 if
                // the id is missing from the sorted list, and then no overtake can be reported.
                oldMyScore = GameState.instance.me.rankingDatas[GameState.instance.me.rankingPortalId].score;
                oldSortedRankings = GameState.instance.me.rankingSorted;
                for (int i = 0; i < GameState.instance.me.rankingSorted.Count; i++)
                {
                    if (GameState.instance.me.rankingSorted[i] == GameState.instance.me.rankingPortalId)
                    {
                        oldMyRanking = i;
                        break;
                    }
                }

                //save to server
                GameState.instance.me.setRankingScore(newScore);
				if (newScore > GameState.instance.me.rankingHighScore)
					GameState.instance.me.setRankingHighScore(newScore);
                saveRankingScore(newScore);
                GameState.instance.me.updateRankingData(GameState.instance.me.rankingPortalId, newScore);

                // Sorting must come before the new place is searched, or the old order would be
                // read.
                GameState.instance.me.sortRanking();


                //get my new ranking to check what next
                int newMyRanking = -1;
                int newMyScore = -1;
                if (GameState.instance.me.rankingDatas[GameState.instance.me.rankingPortalId].score > 0)
                {
                    newMyScore = GameState.instance.me.rankingDatas[GameState.instance.me.rankingPortalId].score;
                    for (int i = 0; i < GameState.instance.me.rankingSorted.Count; i++)
                    {
                        if (GameState.instance.me.rankingSorted[i] == GameState.instance.me.rankingPortalId)
                        {
                            newMyRanking = i;
                            break;
                        }
                    }

                }

                // A lower index is a better place. Example: moving from index 3 to index 1
                // triggers the overtake check from index 1.
                if (newMyRanking < oldMyRanking)
                {
                    isRankingIncreased = true;
                    GetOvertakeFriendId(newMyRanking);
                }

                GameState.instance.mainScene.rankingMenu.init();
            }
        }
    }

	/// <summary>
	/// Loads the ranking scores from the server
	/// </summary>
    public void initRanking(Dictionary<string, FBFriend> friends, NetworkErrorRes onErrorConnect)
    {
        string friendFBIDs = string.Empty;

        // Without a portal id no request is made, and the error callback alone reports the
        // failure.
        if (GameState.instance.me.portalId == null) {
            if (onErrorConnect != null) {
                onErrorConnect();
            }
			
            return;
        }

        //not logged in, so friends will be null
        if (friends != null) {
            // Friends already in rankingDatas are left out. Example: friends a and b, both new,
            // build "a,b," and the trailing comma is then trimmed to "a,b".
            foreach (KeyValuePair<string, FBFriend> entry in friends)
            {
                if (!GameState.instance.me.rankingDatas.ContainsKey(entry.Key))
                {
                    friendFBIDs = friendFBIDs + entry.Key + ",";
                }
            }

            if (friendFBIDs.Length > 0)
            {
                friendFBIDs = friendFBIDs.Substring(0, friendFBIDs.Length - 1);
            }
        }

        WWWForm form = new WWWForm();
		form.AddField("player_fbid", GameState.instance.me.portalId);
        form.AddField("friend_fbids", friendFBIDs);

        // A score that never reached the server is sent again. Its hash covers portalId, score and
        // the constant, in that order.
        if (GameState.instance.me.hasUnsavedRankingScore)
        {
            string unhashedData = GameState.instance.me.portalId + GameState.instance.me.rankingScore + SCORE_HASH_SECRET;
            string hash = GameUtil.md5Sum(unhashedData);

            form.AddField("score", GameState.instance.me.rankingScore);
            form.AddField("hash", hash);
        }

		// initRankingCB handles a reply, and onErrorConnect runs if the connection fails.
		NetworkManager.callServerPost("scores/initscore", form, initRankingCB, onErrorConnect);
    }

    void initRankingCB(string res)
    {
        JSONNode jsonNode = JSON.Parse(res);

        string error = NetworkManager.checkError(jsonNode);
        if (error == null)
        {
            int oldPlace = -1;
            int oldScore = -1;
            List<string> oldRankingSorted = null;


            // Old score and place are captured before the data is cleared, and only when the
            // player's stored score is above 0. Otherwise oldScore stays -1 and no drop can be
            // reported.
            if (GameState.instance.me.rankingDatas[GameState.instance.me.rankingPortalId].score > 0)
            {
                oldScore = GameState.instance.me.rankingDatas[GameState.instance.me.rankingPortalId].score;
                oldRankingSorted = GameState.instance.me.rankingSorted;
                for (int i = 0; i < GameState.instance.me.rankingSorted.Count; i++)
                {
                    if (GameState.instance.me.rankingSorted[i] == GameState.instance.me.rankingPortalId)
                    {
                        oldPlace = i;
                        break;
                    }
                }
            }
            GameState.instance.me.setHasUnsavedRankingScore(false);


            // The ranking data is rebuilt from this reply alone, starting from an empty set.
            GameState.instance.me.clearRankingDatas();
            if (jsonNode["PlayerScore"] != null)
            {
                string id = jsonNode["PlayerScore"]["Fbid"];
                int score = jsonNode["PlayerScore"]["Score"].AsInt;
                GameState.instance.me.setRankingScore(score);
                GameState.instance.me.updateRankingData(GameState.instance.me.portalId, score);
            }

            // The ten NpcScore_n values are stored under the keys "101" to "110" in order.
            if (jsonNode["NpcScores"] != null)
            {
                int score1 = jsonNode["NpcScores"]["NpcScore_1"].AsInt;
                GameState.instance.me.updateRankingData("101", score1);

                int score2 = jsonNode["NpcScores"]["NpcScore_2"].AsInt;
                GameState.instance.me.updateRankingData("102", score2);

                int score3 = jsonNode["NpcScores"]["NpcScore_3"].AsInt;
                GameState.instance.me.updateRankingData("103", score3);

                int score4 = jsonNode["NpcScores"]["NpcScore_4"].AsInt;
                GameState.instance.me.updateRankingData("104", score4);

                int score5 = jsonNode["NpcScores"]["NpcScore_5"].AsInt;
                GameState.instance.me.updateRankingData("105", score5);

                int score6 = jsonNode["NpcScores"]["NpcScore_6"].AsInt;
                GameState.instance.me.updateRankingData("106", score6);

                int score7 = jsonNode["NpcScores"]["NpcScore_7"].AsInt;
                GameState.instance.me.updateRankingData("107", score7);

                int score8 = jsonNode["NpcScores"]["NpcScore_8"].AsInt;
                GameState.instance.me.updateRankingData("108", score8);

                int score9 = jsonNode["NpcScores"]["NpcScore_9"].AsInt;
                GameState.instance.me.updateRankingData("109", score9);

                int score10 = jsonNode["NpcScores"]["NpcScore_10"].AsInt;
                GameState.instance.me.updateRankingData("110", score10);
            }

            //set fbids and ids into rankingDatas 
            foreach (KeyValuePair<string, FBFriend> pair in GameState.instance.installedFriends)
            {
                GameState.instance.me.updateRankingData(pair.Key, 0);
            }

            if (jsonNode["FriendScores"] != null)
            {
                JSONArray friendScores = jsonNode["FriendScores"].AsArray;
                for (int i = 0; i < friendScores.Count; i++)
                {
                    JSONNode fScore = friendScores[i];

                    string id = fScore["Fbid"];
                    int score = fScore["Score"].AsInt;

                    GameState.instance.me.updateRankingData(id, score);
                }
            }

            if (jsonNode["Rewards"] != null)
            {
                List<RankingRewardData> rewardDatas = new List<RankingRewardData>();
                JSONArray rewards = jsonNode["Rewards"].AsArray;
                for (int i = 0; i < rewards.Count; i++)
                {
                    JSONNode reward = rewards[i];

                    RankingRewardData data = new RankingRewardData(reward["Type"], reward["Amt"].AsInt);
                    rewardDatas.Add(data);
                }

                GameState.instance.me.setRankingRewardDatas(rewardDatas);
            }

            if (jsonNode["RankTimeLeft"] != null)
            {
                GameState.instance.me.setRankingTimeLeft(jsonNode["RankTimeLeft"].AsInt);
            }

            if (jsonNode["Place"] != null)
            {
                rankingPlace = jsonNode["Place"].AsInt;
                // The win menu is shown only while the ranking menu is visible and a place of 0 or
                // more was sent.
                if(GameState.instance.mainScene.rankingMenu.gameObject.activeSelf && rankingPlace > -1)
                {
                    MenuManager.instance.rankingWinMenu.showMenu(rankingPlace);
                }
            }

            int currentTime = GameUtil.currentTimestamp();

            GameState.instance.me.setRankingReceivedTime(currentTime);

            // The received time was set to the current time just above, so the elapsed time is 0
            // and the countdown restarts from the full rankingTimeLeft.
            int timePassedSinceRankingReceived = currentTime - GameState.instance.me.rankingReceivedTime;
            tempRankingTimeLeft = GameState.instance.me.rankingTimeLeft - timePassedSinceRankingReceived;

            bool resaveRankings = false;

            //Check all names and picture urls from dictionary
            foreach (KeyValuePair<string, RankingData> pair in GameState.instance.me.rankingDatas)
            {
                // Each key is parsed as a number and matched against NpcConfigId; keys defined
                // there need no name or picture filled in.
                NpcConfigId npcId = (NpcConfigId)long.Parse(pair.Key);

                if (System.Enum.IsDefined(typeof(NpcConfigId), npcId))
                {
                }
                else if (pair.Key == GameState.instance.me.rankingPortalId)
                {
                    if (pair.Value.name == null)
                    {
                        pair.Value.name = GameState.instance.me.portalName;
                        resaveRankings = true;
                    }
                    if (pair.Value.pictureURL == null)
                    {
                        pair.Value.pictureURL = GameState.instance.me.portalPictureURL;
                        resaveRankings = true;
                    }
                }
                else
                {
                    // Other entries take their name and picture from installedFriends under the
                    // same key.
                    if (pair.Value.name == null)
                    {
                        pair.Value.name = GameState.instance.installedFriends[pair.Key].name;
                        resaveRankings = true;
                    }
                    if (pair.Value.pictureURL == null)
                    {
                        pair.Value.pictureURL = GameState.instance.installedFriends[pair.Key].pictureURL;
                        resaveRankings = true;
                    }
                }
            }

            // Stored only when at least one name or picture was filled in.
            if (resaveRankings)
            {
                GameState.instance.me.setRankingDatas();
            }

            GameState.instance.me.sortRanking();

            int newMyRanking = -1;
            int newMyScore = -1;
            if (GameState.instance.me.rankingDatas[GameState.instance.me.rankingPortalId].score > 0)
            {
                newMyScore = GameState.instance.me.rankingDatas[GameState.instance.me.rankingPortalId].score;
                for (int i = 0; i < GameState.instance.me.rankingSorted.Count; i++)
                {
                    if (GameState.instance.me.rankingSorted[i] == GameState.instance.me.rankingPortalId)
                    {
                        newMyRanking = i;
                        break;
                    }
                }
            }

            // A drop is reported only when the score is unchanged and the place is worse. Example:
            // a score of 500 both times, with the place going from index 2 to index 3.
            if (oldScore > 0 && oldScore == newMyScore && newMyRanking > oldPlace)
            {
                isRankingDropped = true;
                GetOvertookFriendId(oldRankingSorted, oldPlace);
            }

			GameState.instance.mainScene.rankingMenu.init();
        }
        else
        {
            //error
            MenuManager.instance.errorMenu.showMenu(ErrorMsgType.ServerError, error);
        }
    }

    /// <summary>
    /// Scans the old order from the player's old place downward and picks the entry with the
    /// highest current score above the player's. Entries that were already ahead are not scanned.
    /// Example: old order A, me, B, C with my score 50 and new scores B 80, C 70 picks B.
    /// </summary>
    void GetOvertookFriendId(List<string> oldRankingSorted, int myOldRanking)
    {
        string friendId = null;
        int friendScore = -1;
        int oldRankingSize = oldRankingSorted.Count;
        int myNewScore = GameState.instance.me.rankingDatas[GameState.instance.me.rankingPortalId].score;


        for (int i = myOldRanking; i < oldRankingSize; i++)
        {
            string tempFriendId = oldRankingSorted[i];
            int tempFriendScore = GameState.instance.me.rankingDatas[tempFriendId].score;
            if(tempFriendScore > myNewScore && tempFriendScore > friendScore)
            {
                friendId = tempFriendId;
                friendScore = tempFriendScore;
            }
        }

        if (friendId != null && friendId != string.Empty)
        {
            overtookByFriendId = friendId;
            MenuManager.instance.rankingNotificationMenu.setPicture(overtookByFriendId);
        }
    }

    /// <summary>
    /// Walks the new order after the player's place and picks the first entry scoring strictly
    /// below the player, skipping ties. Example: order X, me, Y, Z with me at 50, Y at 50 and Z at
    /// 40 picks Z. If no lower entry exists, nothing changes.
    /// </summary>
    void GetOvertakeFriendId(int myNewRanking)
    {
        string friendId = null;
        int friendScore = -1;
        int newRankingSize = GameState.instance.me.rankingSorted.Count;
        int myNewScore = GameState.instance.me.rankingDatas[GameState.instance.me.rankingPortalId].score;


        for (int i = myNewRanking + 1; i < newRankingSize; i++)
        {
            string tempFriendId = GameState.instance.me.rankingSorted[i];
            int tempFriendScore = GameState.instance.me.rankingDatas[tempFriendId].score;
            if (myNewScore > tempFriendScore)
            {
                friendId = tempFriendId;
                friendScore = tempFriendScore;
                break;
            }
        }

        if (friendId != null && friendId != string.Empty)
        {
            overtakeFriendId = friendId;
            MenuManager.instance.rankingNotificationMenu.setPicture(overtakeFriendId);
        }
    }

    /// <summary>
	/// Save new score on server
	/// </summary>
	/// <param name="newScore">New score</param>
    public void saveRankingScore(int newScore)
    {
        // The flag is set before the early return. For the "201" id it therefore stays set, and
        // the next initRanking call attaches the score.
        GameState.instance.me.setHasUnsavedRankingScore(true);

        //not joined in ranking, don't save ranking score
        if (GameState.instance.me.rankingPortalId == "201")
        {
            return;
        }

		savingRankingScore = true;

        // Unlike initRanking, this hash and the fbid field use rankingPortalId rather than
        // portalId.
        string unhashedData = GameState.instance.me.rankingPortalId + newScore + SCORE_HASH_SECRET;
        string hash = GameUtil.md5Sum(unhashedData);

        WWWForm form = new WWWForm();
		form.AddField("fbid", GameState.instance.me.rankingPortalId);
        form.AddField("score", newScore);
        form.AddField("hash", hash);

		NetworkManager.callServerPost("scores/save", form, saveRankingScoreCB, saveRankingScoreError);
    }

	/// <summary>
	/// On save ranking error
	/// </summary>
    void saveRankingScoreError()
    {
		savingRankingScore = false;
    }

	/// <summary>
	/// Save ranking callback
	/// </summary>
	/// <param name="res">Response</param>
    void saveRankingScoreCB(string res)
    {
        JSONNode jsonNode = JSON.Parse(res);

        string error = NetworkManager.checkError(jsonNode);
        if (error == null)
        {
            // Clearing the flag stops the next initRanking from sending this score again. On a
            // server error the flag stays set.
            GameState.instance.me.setHasUnsavedRankingScore(false);
        }
        else
        {
            MenuManager.instance.errorMenu.showMenu(ErrorMsgType.ServerError, error);
        }
    }
}
