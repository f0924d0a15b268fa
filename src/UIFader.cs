using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fades a full-screen image on unscaled time, so it also runs while the game is paused.
/// </summary>
public class UIFader : MonoBehaviour
{
    public static UIFader Instance;

    public Image fadeImage;

    private void Awake()
    {
        Instance = this;
    }

    public void FadeToBlack(float duration, Action onComplete)
    {
        StartCoroutine(Fade(1f, duration, onComplete));
    }

    public void FadeFromBlack(float duration, Action onComplete)
    {
        StartCoroutine(Fade(0f, duration, onComplete));
    }

    private IEnumerator Fade(float targetAlpha, float duration, Action onComplete)
    {
        Color color = fadeImage.color;
        while (color.a != targetAlpha)
        {
            color.a = Mathf.MoveTowards(color.a, targetAlpha, Time.unscaledDeltaTime / duration);
            fadeImage.color = color;
            yield return null;
        }
        onComplete?.Invoke();
    }
}
