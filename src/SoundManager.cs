using UnityEngine;

public class SoundManager : MonoBehaviour
{
    void Start()
    {
        // Keeps this object and its children across scene loads, including the restart reload.
        DontDestroyOnLoad(this.gameObject);
    }
}
