using System;
using System.Security.Cryptography;
using System.Text;

public static class GameUtil
{
    /// <summary>
    /// Unix seconds
    /// </summary>
    public static int currentTimestamp()
    {
        return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    /// <summary>
    /// The time left, such as 1d 02:03:04
    /// </summary>
    public static string getTimeLeft(int seconds)
    {
        TimeSpan time = TimeSpan.FromSeconds(seconds);
        return (time.Days > 0 ? time.Days + "d " : "") + time.ToString(@"hh\:mm\:ss");
    }

    /// <summary>
    /// Hex MD5 of the UTF-8 text
    /// </summary>
    public static string md5Sum(string text)
    {
        return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
    }
}
