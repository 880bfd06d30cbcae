/*
 * Keeps one persistent music object that holds the menu and in-game clips. When it has no parent
 * it attaches itself to the main camera; it survives scene loads, and any later duplicate destroys
 * itself.
 */
using UnityEngine;

public class MusicBase : MonoBehaviour
{

    public static MusicBase Instance;

    public AudioClip mainMenuMusic;
    public AudioClip[] inGameMusic;
    public const int ChangeMusicAfterLevels = 4;

    private AudioSource _audioSource;
    public AudioSource MusicAudioSource
    {
        get
        {
            if (_audioSource == null)
            {
                // The AudioSource is looked up on first access and cached after that.
                _audioSource = GetComponent<AudioSource>();
            }
            return _audioSource;
        }
    }

	// Use this for initialization
	void Awake () {

        if (transform.parent == null)
        {
            transform.parent = Camera.main.transform;
            transform.localPosition = Vector3.zero;
        }

        
        DontDestroyOnLoad(gameObject);
		if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            // A second instance destroys itself, leaving the first one as the shared Instance.
            Destroy(gameObject);
        }
	}
}
