/*
 * Plays UI and game sound effects through one AudioSource and switches the background ambience by
 * where the first-person camera is. On each PlayerStats.playerUpdate event it compares the camera
 * height with the water level to choose the underwater, beach, or day or night jungle clip, and
 * PlayBackGround swaps clips through a fade coroutine. It also forwards the sound-enabled event to
 * the global AudioListener volume and plays clips on eating and gold changes, subscribing in
 * OnEnable and unsubscribing in OnDisable.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class SoundSystem : MonoBehaviour
{
    public static SoundSystem instance;
    Transform _cam;

	[SerializeField]
	private AudioSource audioSource;
	public AudioClip buttonClickSound;
	public AudioClip eatSound;
	public AudioClip gameOverSound;
	public AudioClip goldSound;
	public bool isInCave = false;
	public AudioClip lionAttackSound;
	public AudioClip openInventorySound;
	public AudioClip placeSound;
	public Transform player;
	public AudioClip takeCoinSound;
	public AudioClip takeHpBottleSound;
	public AudioClip takeItemSound;
    public AudioClip underwater;
    public AudioClip beach;
    public AudioClip jungleDay;
    public AudioClip jungleNight;

    IEnumerator _musicSwap;

    /// <summary>
    /// Falls back to this object's own transform when no GameWater exists, so heights are then
    /// compared with the sound system's position.
    /// </summary>
    Transform WaterTransform {
        get {
            if (GameWater.instance == null) {
                return transform;
            }
            return GameWater.instance.transform;
        }
    }

    /// <summary>
    /// Cached once the settings controller exposes a first-person camera; until then it is null and
    /// PlayerUpdate does nothing.
    /// </summary>
    Transform _camera {
        get {
            if (_cam == null && SettingsController.Instance.FPCamera != null) {
                _cam = SettingsController.Instance.FPCamera.transform;
            }
            return _cam;
        }
    }

    void Awake() {
        instance = this;
    }

    void PlayerUpdate() {

        if (_camera) {
            if (_camera.position.y < WaterTransform.position.y) {
                PlayBackGround(underwater);
            }
            else {
                // Up to 2.1 units above the water counts as beach: with water at 0, a camera at
                // 1.5 plays the beach clip and one at 3 a jungle clip.
                if (_camera.position.y < WaterTransform.position.y + 2.1f) {
                    PlayBackGround(this.beach);
                }
                else {
                    if (SunController.IsNight) {
                        PlayBackGround(jungleNight);
                    }
                    else {
                        PlayBackGround(jungleDay);
                    }
                }
            }
        }
    }

    public void SetVolume(float value) {
        MySingleton.Instance.masterVolume = value;
        AudioListener.volume = value;
    }

    public void SetVolume(bool state) {
        SetVolume(!state ? 0 : 1);
    }

    public void PlayBackGround(AudioClip cl) {
        if (audioSource.clip == cl) {
            return;
        }

        // A swap already in progress wins and new requests are dropped; a later PlayerUpdate asks
        // again if the clip still differs.
        if (_musicSwap != null) { return; }
        _musicSwap = MusicSwap(cl);
        StartCoroutine(_musicSwap);
    }

    /// <summary>
    /// Fades out in 30 steps of 0.03 every 0.03 seconds, about 0.9 s, switches the clip, then fades
    /// in the same way; starting from 1 the volume dips to about 0.1 and returns to 1. With master
    /// volume 0 the clip is left unchanged.
    /// </summary>
    IEnumerator MusicSwap(AudioClip cl) {
        if(MySingleton.Instance.masterVolume == 0) {
            _musicSwap = null;
            yield break;
        }
        for (int i = 0; i < 30; ++i) {
            yield return new WaitForSeconds(0.03f);
            audioSource.volume -= 0.03f;
        }
        audioSource.clip = cl;
        audioSource.Play();
        for (int i = 0; i < 30; ++i) {
            yield return new WaitForSeconds(0.03f);
            audioSource.volume += 0.03f;
        }
        _musicSwap = null;
    }

    public void PlayOneshot(AudioClip clip, float volume)
    {
        audioSource.PlayOneShot(clip, volume);
    }

    public void playLionAttackSound() {
		audioSource.PlayOneShot(lionAttackSound);
	}

	public void playButtonSound()
	{
		audioSource.PlayOneShot(buttonClickSound);
	}

	public void playInventoryOpenSound()
	{
		audioSource.PlayOneShot(openInventorySound);
	}

	public void playTakeItemSound()
	{
		audioSource.PlayOneShot(takeItemSound);
	}

	public void playTakeCoinSound()
	{
		audioSource.PlayOneShot(takeCoinSound);
	}

	public void playGameOverSound()
	{
		audioSource.PlayOneShot(gameOverSound);
	}

	void OnEnable()
	{
		GameEvents.EventManager.Instance.onEat += PlayEatSound;
		Wallet.OnGoldChanged += OnGoldChangedHandler;
        GameEvents.EventManager.Instance.setSoundEnabled += SetVolume;
        PlayerStats.playerUpdate += PlayerUpdate;
    }

	void OnDisable()
	{
		GameEvents.EventManager.Instance.onEat -= PlayEatSound;
		Wallet.OnGoldChanged -= OnGoldChangedHandler;
        GameEvents.EventManager.Instance.setSoundEnabled -= SetVolume;
        PlayerStats.playerUpdate -= PlayerUpdate;
    }

	void OnGoldChangedHandler()
	{
		// Gold and eat sounds scale with the stored master volume, while the other one-shot
		// helpers play at full clip volume.
		audioSource.PlayOneShot(goldSound, MySingleton.Instance.masterVolume);
	}

	void PlayEatSound(int id)
	{
		audioSource.PlayOneShot(eatSound, MySingleton.Instance.masterVolume);
	}
}
