using UnityEngine;

public class LevelManager : MonoBehaviour
{
    public int totalLevelCount;

    // Awake runs before any Start in the scene, so MyGameManager finds LastLevel stored. Past the
    // last level a level from 1 to totalLevelCount is picked; a restart keeps the one stored.
    void Awake()
    {
        if (PlayerPrefs.GetInt("CurrentLevel") > totalLevelCount && PlayerPrefs.GetInt("IsRestart", 0) == 0)
        {
            PlayerPrefs.SetInt("LastLevel", Random.Range(1, totalLevelCount + 1));
        }
    }
}
