/// <summary>
/// Plain data for a ranking entry and a reward. NpcConfigId counts up from Anna = 101, so Jack is
/// 110.
/// </summary>
public class RankingData
{
    public int score;
    public string name;
    public string pictureURL;
}

public class RankingRewardData
{
    public string type;
    public int amount;

    public RankingRewardData(string type, int amount)
    {
        this.type = type;
        this.amount = amount;
    }
}

public enum NpcConfigId
{
    Anna = 101,
    Ben,
    Carla,
    Dan,
    Eva,
    Finn,
    Gina,
    Hugo,
    Ida,
    Jack
}
