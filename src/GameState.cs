/*
 * Shares game-wide state through one static instance: the player, the main scene and the installed
 * friends keyed by id. The first GameState whose Awake runs claims the instance and later ones
 * don't. Until one has, the getter searches the live objects and keeps what it finds.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameState : MonoBehaviour
{
    private static GameState _instance;

    public Player me = new Player();
    public MainScene mainScene;
    public Dictionary<string, FBFriend> installedFriends = new Dictionary<string, FBFriend>();

    void Awake()
    {
        if(_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(this);
        }
    }
    /// <summary>
    /// The instance.
    /// </summary>
    public static GameState instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(GameState)) as GameState;
                if (_instance != null)
                {
                    DontDestroyOnLoad(_instance.gameObject);
                }
            }
            return _instance;
        }
    }
}

public class FBFriend
{
    public string name;
    public string pictureURL;
}
