// Starts the score server's stand-in on SCORE_SERVER_URL (by default http://localhost:5080/).
// Argument: the event's length in seconds (by default a week).
using System;
using System.Threading;

new ScoreServer(Environment.GetEnvironmentVariable("SCORE_SERVER_URL") ?? "http://localhost:5080/", args.Length > 0 ? int.Parse(args[0]) : 7 * 24 * 3600);
Console.WriteLine("Score server started");
Thread.Sleep(Timeout.Infinite);
