/*
 * Shows a loading panel that stays alive across scenes, with a progress bar and a status label.
 * StartFakeProgressBar moves the bar forward on a timer but stops short of full. CompleteAndHide
 * fills the bar, pauses briefly and hides the panel. CompleteAndHide runs automatically when a
 * Netcode scene load completes for all clients, and it can also be called directly.
 */
using UnityEngine;
using System.Collections;
using Unity.Netcode;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

public class LoadingManager : MonoBehaviour
{
    public static LoadingManager Instance;

    [Header("UI")]
    public GameObject loadingPanel;
    public Slider loadingSlider;
    public TextMeshProUGUI statusText;

    private Coroutine fakeProgressRoutine;

    /// <summary>
    /// The first instance becomes the shared Instance and survives scene changes. Any later copy
    /// destroys itself.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }

        Hide();
    }

    public void Show(string status = "Loading...")
    {
        loadingPanel.SetActive(true);
        SetProgress(0f);
        SetStatus(status);
    }

    public void Hide()
    {
        loadingPanel.SetActive(false);
    }

    /// <summary>
    /// Values are clamped to the range 0 to 1 before they reach the slider.
    /// </summary>
    public void SetProgress(float value)
    {
        loadingSlider.value = Mathf.Clamp01(value);
    }

    public void SetStatus(string status)
    {
        statusText.text = status;
    }

    public void StartFakeProgressBar()
    {
        // Any running fake routine is stopped first, so two routines never push the bar at once.
        if (fakeProgressRoutine != null)
            StopCoroutine(fakeProgressRoutine);

        fakeProgressRoutine = StartCoroutine(FakeProgressBarRoutine());
    }

    private IEnumerator FakeProgressBarRoutine()
    {
        float visualProgress = 0f;

        // At 0.2 per unscaled second, the bar takes about 4.9 seconds to reach 0.98, then waits
        // there. Unscaled time keeps it moving when timeScale is 0.
        while (visualProgress < 0.98f)
        {
            visualProgress = Mathf.MoveTowards(visualProgress, 0.98f, Time.unscaledDeltaTime * 0.2f);
            SetProgress(visualProgress);
            SetStatus($"Loading {(int)(visualProgress * 100)}%");
            yield return null;
        }
    }

    private void OnEnable()
    {
        // The event only subscribes if the NetworkManager and its SceneManager already exist when
        // this component is enabled.
        if (NetworkManager.Singleton != null && NetworkManager.Singleton.SceneManager != null)
        {
            NetworkManager.Singleton.SceneManager.OnLoadEventCompleted += OnSceneLoaded;
        }
    }

    private void OnDisable()
    {
        if (NetworkManager.Singleton != null && NetworkManager.Singleton.SceneManager != null)
        {
            NetworkManager.Singleton.SceneManager.OnLoadEventCompleted -= OnSceneLoaded;
        }
    }

    private void OnSceneLoaded(string sceneName, LoadSceneMode mode, System.Collections.Generic.List<ulong> clientsCompleted, System.Collections.Generic.List<ulong> clientsTimedOut)
    {
        CompleteAndHide();
    }

    public void CompleteAndHide()
    {
        if (fakeProgressRoutine != null)
        {
            StopCoroutine(fakeProgressRoutine);
            fakeProgressRoutine = null;
        }

        StartCoroutine(FinishAndHideRoutine());
    }

    private IEnumerator FinishAndHideRoutine()
    {
        float current = loadingSlider.value;

        // The bar fills at 2 per second. From 0.5, it reaches full in 0.25 seconds, then waits 0.1
        // seconds before the panel hides.
        while (current < 1f)
        {
            current = Mathf.MoveTowards(current, 1f, Time.unscaledDeltaTime * 2f);
            SetProgress(current);
            SetStatus("Loading 100%");
            yield return null;
        }

        // Brief pause to show full bar
        yield return new WaitForSecondsRealtime(0.1f);

        Hide();
    }
}
