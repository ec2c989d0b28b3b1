/*
 * Runs the ranking flow in one process against the score server, then checks the player's state
 * and the menus' texts. A temporary folder holds one PlayerPrefs file per named device, so a later
 * start on the same device reads back what an earlier one saved. newStart rebuilds the scene as a
 * fresh process would. Dispose ends the countdown, stops the server and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reactive.Concurrency;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

// Each test starts the game as the example does, on a score server of its own; the tests run one at a time.
public class RankingTests : IDisposable
{
    /// <summary>
    /// Shared by startServer and answeringError, so only one of them can listen at a time.
    /// </summary>
    const string url = "http://localhost:5091/";
    const int week = 7 * 24 * 3600;
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own empty folder.
    /// </summary>
    readonly string prefsFolder = Directory.CreateTempSubdirectory().FullName;
    ScoreServer server;

    static Player me => GameState.instance.me;
    static RankingManager ranking => RankingManager.instance;
    static RankingMenu rankingMenu => GameState.instance.mainScene.rankingMenu;
    static MenuManager menus => MenuManager.instance;

    public RankingTests()
    {
        Environment.SetEnvironmentVariable("SCORE_SERVER_URL", url);
    }

    public void Dispose()
    {
        endCountdown();
        server?.stop();
        Directory.Delete(prefsFolder, true);
    }

    void startServer(int eventSeconds = week)
    {
        server = new ScoreServer(url, eventSeconds);
    }

    // A new start on a device (its own PlayerPrefs): the last start's statics and countdown end, as with a new process.
    void newStart(string device, string id = null, params string[] friends)
    {
        endCountdown();
        foreach (Type type in new[] { typeof(GameState), typeof(RankingManager), typeof(MenuManager) })
        {
            // Clears the private static singleton fields, so the new objects' Awake methods claim
            // the instances. Without this, the last start's objects would stay the instances.
            type.GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }
        // Set before Scene.load, because Player's field initializers read PlayerPrefs when the
        // GameState component is created.
        Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", Path.Combine(prefsFolder, device));
        Scene.load();
        if (id != null)
        {
            Scene.signIn(id, "P" + id, friends);
        }
        GameState.instance.mainScene.Start();
        rankingMenu.gameObject.SetActive(true);
    }

    // Ends the countdown between its ticks.
    static void endCountdown()
    {
        using (ManualResetEventSlim ended = new ManualResetEventSlim())
        {
            // Runs on the scheduler's single thread, after any work already queued there, so it
            // doesn't race a tick. The wait blocks until it has run. The null-conditional
            // assignment skips the write when no RankingManager exists yet.
            UniRx.Scheduler.MainThreadIgnoreTimeScale.Schedule(() => { ranking?.tempRankingTimeLeft = -1; ended.Set(); });
            ended.Wait();
        }
    }

    // A server that answers one request with an error.
    static HttpListener answeringError(string error)
    {
        // Serves one request and then lets the task end. The caller's using disposes the listener,
        // which frees the port.
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        Task.Run(() =>
        {
            HttpListenerContext context = listener.GetContext();
            context.Response.OutputStream.Write(Encoding.UTF8.GetBytes("{\"Error\":\"" + error + "\"}"));
            context.Response.Close();
        });
        return listener;
    }

    [Fact]
    public void startBringsUpTheSceneStartsTheCountdownAndLoads()
    {
        startServer();
        newStart("a", "1001");

        // Eleven entries: the server's ten NPC scores plus the player's own.
        Assert.Equal(11, ranking.leaderBoardPlayersList.Count);
        // The countdown text appears after the load, so the test waits up to five seconds for it.
        SpinWait.SpinUntil(() => rankingMenu.countdownText.text != null, 5000);
        // An event of a week that has just started shows 6d 23:59:5x; for example, 604795 seconds
        // left gives 6d 23:59:55 through GameUtil.getTimeLeft.
        Assert.StartsWith("Time left: 6d 23:59:5", rankingMenu.countdownText.text);
    }

    [Fact]
    public void loadFillsMyNpcsAndFriendsScoresAndRewards()
    {
        startServer();
        // Device b saves 950 as 1002, so the later load on device a sees it as a friend's score.
        newStart("b", "1002", "1001=Al");
        ranking.updateRankingScore(950);
        newStart("a", "1001", "1002=Bob", "1003=Cy");

        // Index 1 of the server's rewards 1000, 500, 250 and 100.
        Assert.Equal(500, me.rankingRewardDatas[1].amount);
        // Bob's 950 sits between Jack's 1000 and Ida's 900. Cy, who never posted a score, still
        // appears, with 0, after Anna's 100.
        Assert.StartsWith("1. Jack 1000\n2. Bob 950\n3. Ida 900\n", rankingMenu.rankingText.text);
        Assert.EndsWith("11. Anna 100\n12. P1001 0\n13. Cy 0\n", rankingMenu.rankingText.text);
    }

    [Fact]
    public void loadFailsWhenNotSignedInUnreachableOrAnsweredWithAnError()
    {
        startServer();
        // With no id the player isn't signed in, and the load shows the not-loaded status.
        newStart("a");
        Assert.Equal("The ranking couldn't be loaded", rankingMenu.statusText.text);

        // A stopped server means the request can't connect: the unreachable case.
        server.stop();
        newStart("b", "1001");
        Assert.Equal("The ranking couldn't be loaded", rankingMenu.statusText.text);

        // The using disposes the listener right after the start, so later calls find no server.
        using (answeringError("Closed"))
        {
            newStart("c", "1001");
        }
        Assert.True(menus.errorMenu.gameObject.activeSelf);
        Assert.Equal("ServerError: Closed", menus.errorMenu.messageText.text);
    }

    [Fact]
    public void higherScoreIsSavedRankedAndTellsWhoIPassed()
    {
        startServer();
        newStart("a", "1001");
        // 650 beats Finn (106, 600) but not Gina (107, 700), so the player is fifth, behind 1000,
        // 900, 800 and 700.
        ranking.updateRankingScore(650);

        Assert.Equal("106", ranking.overtakeFriendId);
        // NPC entries have no picture URL, so only the name and a space are shown.
        Assert.Equal("Finn ", menus.rankingNotificationMenu.friendText.text);
        Assert.Contains("\n5. P1001 650\n", rankingMenu.rankingText.text);
    }

    [Fact]
    public void scoreCountsOnlyWhenHigherAndWhileTheEventRunsUnlessNotJoined()
    {
        startServer();
        newStart("a", "1001");
        // 600 is lower than 650, and 700 comes after the countdown has ended, so the kept score
        // stays 650.
        ranking.updateRankingScore(650);
        ranking.updateRankingScore(600);
        endCountdown();
        ranking.updateRankingScore(700);
        Assert.Equal(650, me.rankingScore);

        // Not signed in, the score can't be saved, so it stays flagged as unsaved and the list
        // holds only the player's own entry.
        newStart("b");
        ranking.updateRankingScore(300);
        Assert.True(me.hasUnsavedRankingScore);
        Assert.Equal("1. You 300\n", rankingMenu.rankingText.text);
    }

    [Fact]
    public void savedScoreClearsTheUnsavedFlagRefusedShowsTheError()
    {
        startServer();
        newStart("a", "1001");
        ranking.updateRankingScore(550);
        Assert.False(me.hasUnsavedRankingScore);
        // Stopping the server frees the port for answeringError.
        server.stop();

        using (answeringError("Refused"))
        {
            ranking.updateRankingScore(650);
        }
        Assert.True(me.hasUnsavedRankingScore);
        Assert.Equal("ServerError: Refused", menus.errorMenu.messageText.text);
    }

    [Fact]
    public void loadTellsWhoPassedMyUnchangedScore()
    {
        startServer();
        newStart("a", "1001", "1002=Bob");
        ranking.updateRankingScore(650);
        newStart("b", "1002", "1001=Al");
        ranking.updateRankingScore(950);
        // Device a's own score is still 650 while Bob's 950 now lies above it, so this load
        // reports that the player was passed.
        newStart("a", "1001", "1002=Bob");

        Assert.True(ranking.isRankingDropped);
        Assert.Equal("1002", ranking.overtookByFriendId);
        Assert.Equal("Bob pictures/1002.png", menus.rankingNotificationMenu.friendText.text);
    }

    [Fact]
    public void countdownShowsTheTimeLeftThenTheEndAndThePlaceWon()
    {
        // A two-second event, so the countdown reaches zero within the polling loop.
        startServer(2);
        newStart("a", "1001");
        ranking.updateRankingScore(950);

        HashSet<string> shown = new HashSet<string>();
        // Polls for up to about ten seconds (500 times 20 ms) and collects every countdown text
        // seen until the win menu opens.
        for (int i = 0; i < 500 && !menus.rankingWinMenu.gameObject.activeSelf; i++)
        {
            shown.Add(rankingMenu.countdownText.text);
            Thread.Sleep(20);
        }
        shown.Add(rankingMenu.countdownText.text);

        Assert.Contains(shown, text => text != null && text.StartsWith("Time left: 00:00:0"));
        Assert.Contains("The event has ended", shown);
        // The server's place is 1 (0-based), since only Jack's 1000 beats 950. showMenu adds one
        // for the text and takes rewards[1], 500 coins.
        Assert.Equal("You placed 2! Reward: 500 coins", menus.rankingWinMenu.messageText.text);
    }

    [Fact]
    public void newStartBringsBackTheStateAndSendsTheUnsavedScore()
    {
        startServer();
        newStart("a", "1001");
        // The score is made while the server is down, so the next start on the same device must
        // bring it back from the PlayerPrefs file.
        server.stop();
        ranking.updateRankingScore(850);
        newStart("a", "1001");

        Assert.Equal(850, me.rankingHighScore);
        Assert.True(me.hasUnsavedRankingScore);
        // Index 2: 850 sits behind Jack's 1000 and Ida's 900.
        Assert.Equal(2, me.rankingSorted.IndexOf("1001"));
        Assert.InRange(ranking.tempRankingTimeLeft, week - 5, week);

        // A new server starts with no scores; the next start sends the saved 850 and clears the
        // unsaved flag.
        startServer();
        newStart("a", "1001");
        Assert.Equal(850, me.rankingScore);
        Assert.False(me.hasUnsavedRankingScore);
    }
}
