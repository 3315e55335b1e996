using UnityEngine;

public class SoundManager : MonoBehaviour
{
    static SoundManager instance;

    void Start()
    {
        // A reload of the scene brings another copy of this object; only the first one is kept.
        if (instance)
        {
            Destroy(this.gameObject);
            return;
        }
        instance = this;
        // Keeps this object and its children across scene loads, including the restart reload.
        DontDestroyOnLoad(this.gameObject);
    }
}
