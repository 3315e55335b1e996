using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadAsync : MonoBehaviour
{
    public static LoadAsync GlobalAsync;
    public string gameSceneName;

    void Awake()
    {
        GlobalAsync = this;
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        TriggerManually();
    }

    /// <summary>
    /// Loads the game scene, which reads its level from PlayerPrefs.
    /// </summary>
    public void TriggerManually()
    {
        SceneManager.LoadSceneAsync(gameSceneName);
    }
}
