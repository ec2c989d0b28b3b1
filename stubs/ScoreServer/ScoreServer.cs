// Stand-in for the game's score server: form posts in, JSON out, state in memory.
// Keeps the event's best scores; at its end answers each scoring player's place once.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Web;

public class ScoreServer
{
    private const string SCORE_HASH_SECRET = "SCORE_HASH_SECRET_PLACEHOLDER";
    private static readonly int[] npcScores = { 100, 200, 300, 400, 500, 600, 700, 800, 900, 1000 };
    private static readonly object refused = new { Error = "The score's hash is wrong" };
    private static readonly object[] rewards = new[] { 1000, 500, 250, 100 }.Select(amount => new { Type = "coins", Amt = amount }).ToArray();

    private readonly HttpListener listener = new HttpListener();
    private readonly int eventSeconds;
    private long eventEnd;
    private readonly Dictionary<string, int> scores = new Dictionary<string, int>();
    private readonly Dictionary<string, HashSet<string>> friends = new Dictionary<string, HashSet<string>>();
    private readonly Dictionary<string, int> places = new Dictionary<string, int>();

    public ScoreServer(string url, int eventSeconds)
    {
        listener.Prefixes.Add(url);
        this.eventSeconds = eventSeconds;
        eventEnd = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + eventSeconds;
        listener.Start();
        new Thread(serve) { IsBackground = true }.Start();
    }

    public void stop()
    {
        listener.Close();
    }

    void serve()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
            context.Response.OutputStream.Write(JsonSerializer.SerializeToUtf8Bytes(answerTo(context.Request.Url.AbsolutePath, form)));
            context.Response.Close();
        }
    }

    object answerTo(string path, NameValueCollection form)
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        if (now >= eventEnd)
        {
            foreach (KeyValuePair<string, int> player in scores)
            {
                HashSet<string> playerFriends = friends.GetValueOrDefault(player.Key) ?? new HashSet<string>();
                places[player.Key] = npcScores.Count(score => score > player.Value) + playerFriends.Count(id => scores.GetValueOrDefault(id) > player.Value);
            }
            scores.Clear();
            eventEnd = now + eventSeconds;
        }

        // scores/save, else scores/initscore
        if (path == "/scores/save")
        {
            return keepScore(form["fbid"], form["score"], form["hash"]) ? new object() : refused;
        }

        string id = form["player_fbid"];
        if (form["score"] != null && !keepScore(id, form["score"], form["hash"]))
        {
            return refused;
        }
        friends.TryAdd(id, new HashSet<string>());
        friends[id].UnionWith(form["friend_fbids"].Split(',', StringSplitOptions.RemoveEmptyEntries));
        return new
        {
            PlayerScore = new { Fbid = id, Score = scores.GetValueOrDefault(id) },
            NpcScores = Enumerable.Range(0, npcScores.Length).ToDictionary(i => "NpcScore_" + (i + 1), i => npcScores[i]),
            FriendScores = friends[id].Where(scores.ContainsKey).Select(friend => new { Fbid = friend, Score = scores[friend] }),
            Rewards = rewards,
            RankTimeLeft = eventEnd - now,
            Place = places.Remove(id, out int place) ? place : -1
        };
    }

    /// <summary>
    /// Keeps the player's best score when the hash is right
    /// </summary>
    bool keepScore(string id, string score, string hash)
    {
        if (hash != Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(id + score + SCORE_HASH_SECRET))))
        {
            return false;
        }
        scores[id] = Math.Max(scores.GetValueOrDefault(id), int.Parse(score));
        return true;
    }
}
