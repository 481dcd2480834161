/*
 * Any code can call the static ShowSaveIndicator without a reference. Every live instance
 * subscribes in Awake and fades its label's alpha along the configured curve.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SavingIndicator : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI label;
    [SerializeField]
    private AnimationCurve animationCurve;
    [SerializeField]
    private float animationTime;
    private Coroutine coroutine;

    private static event Action OnSave;

    public static void ShowSaveIndicator()
    {
        OnSave?.Invoke();
    }

    private void Awake()
    {
        OnSave += AnimateIndicator;
    }

    private void OnDestroy()
    {
        OnSave -= AnimateIndicator;
    }

    private void AnimateIndicator()
    {
        // A new save while the fade is running restarts it from the beginning.
        if (coroutine != null)
            StopCoroutine(coroutine);
        coroutine = StartCoroutine(AnimateText());
    }

    public IEnumerator AnimateText()
    {
        Color color = label.color;
        float t = 0f;
        while (t < animationTime)
        {
            // Maps elapsed time onto the curve's 0 to 1 range, e.g. t at half of
            // animationTime evaluates the curve at 0.5.
            color.a = animationCurve.Evaluate(t / animationTime);
            label.color = color;
            t += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        // The label always ends fully transparent, whatever the curve's last value.
        color.a = 0f;
        label.color = color;
    }
}
