using System;

/// <summary>
/// One snake's standing in the match: name, length in eaten orbs, rank among the living and kills.
/// </summary>
[Serializable]
public class SnakeInfo
{
    public string Id;
    public string nick;
    public int length;
    public int runk;
    public bool isAlive;
    public int eliminationsCount;

    public SnakeInfo(string id, string nick, bool isAlive)
    {
        Id = id;
        this.nick = nick;
        this.isAlive = isAlive;
    }

    public void SetLength(int length)
    {
        this.length = length;
    }

    public void SetRunk(int runk)
    {
        this.runk = runk;
    }

    public void SetIsAlive(bool isAlive)
    {
        this.isAlive = isAlive;
    }

    public void AddEliminationsCount(int count)
    {
        eliminationsCount += count;
    }
}
