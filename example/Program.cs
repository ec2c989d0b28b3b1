// Runs the game: dotnet run --project example -- SCORE SECONDS [PLAYER_ID PLAYER_NAME [FRIEND_ID=NAME ...]]
// With no player, the player is not signed in.
using System;
using System.Linq;
using System.Threading;

Scene.load();
if (args.Length > 3)
{
    Scene.signIn(args[2], args[3], args.Skip(4).ToArray());
}
GameState.instance.mainScene.Start();
GameState.instance.mainScene.rankingMenu.gameObject.SetActive(true);
RankingManager.instance.updateRankingScore(int.Parse(args[0]));
Thread.Sleep(int.Parse(args[1]) * 1000);

RankingMenu rankingMenu = GameState.instance.mainScene.rankingMenu;
Console.WriteLine("[Ranking] " + rankingMenu.countdownText.text + " " + rankingMenu.statusText.text);
Console.Write(rankingMenu.rankingText.text);
Console.WriteLine("[Win] " + MenuManager.instance.rankingWinMenu.messageText.text);
Console.WriteLine("[Error] " + MenuManager.instance.errorMenu.messageText.text);
Console.WriteLine("[Notification] " + MenuManager.instance.rankingNotificationMenu.friendText.text + (RankingManager.instance.isRankingIncreased ? " (you passed)" : "") + (RankingManager.instance.isRankingDropped ? " (passed you)" : ""));
