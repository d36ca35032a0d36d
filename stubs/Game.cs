// Stand-in for the game's own classes, which are not here: a plain stand-in with the public fields
// the plug-in reads, filled by a host or a test the way the game would fill them.
using UnityEngine;
using UnityEngine.Localization;

public class PlayerAvatar : MonoBehaviour
{
    public static PlayerAvatar instance;
    public bool isLocal, deadSet;
    public string playerName, playerSteamID;
    public PlayerHealth playerHealth;
}

public class PlayerHealth
{
    public int health, maxHealth;
}

public class ValuableObject : MonoBehaviour
{
    public float dollarValueCurrent, dollarValueOriginal;
}

public class EnemyParent : MonoBehaviour
{
    public string enemyName;
    public bool Spawned;
    public Enemy Enemy;
    public float DespawnedTimer, DespawnedTimeMin;
}

public class Enemy
{
    public Transform CenterTransform;
}

public class RunManager : MonoBehaviour
{
    public static RunManager instance;
    public int levelsCompleted, levelsMax;
    public bool levelIsShop;
    public Level levelCurrent;
}

public class Level
{
    public string NarrativeName;
    public LocalizedString NarrativeNameLocalized;
}
