/*
 * A collapsible info window: a title and a short description, with the long description appended
 * when the window is expanded. OnClick toggles the expanded state, flips the two arrows and
 * animates the background height between the two configured sizes, playing a sound when the height
 * animation finishes. SetUpInfo fills the text and locks the window small when there is no long
 * description. forceDisableExpand keeps the long text always shown and the expand controls hidden.
 */
using VeldeFen.Highwater.Sound;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class InfoWindow : MonoBehaviour
{
    private const string ExpandInfo = "event:/UI/Combat/Click to Expand";
    private const string MinimizeInfo = "event:/UI/Combat/Click to Minimize";

    /// <summary>
    /// When set, OnClick does nothing. SetUpInfo then always appends the long text and hides the
    /// hint and both arrows.
    /// </summary>
    [SerializeField]
    private bool forceDisableExpand;
    [SerializeField]
    private float arrowAnimTime;
    [SerializeField]
    private float windowAnimateTime;
    [SerializeField]
    private float windowsHeightSmall;
    [SerializeField]
    private float windowHeightLarge;
    [SerializeField]
    private RectTransform background;
    [SerializeField]
    private RectTransform leftArrow;
    [SerializeField]
    private RectTransform rightArrow;
    private bool isExpanded;
    [SerializeField]
    private TextMeshProUGUI title;
    [SerializeField]
    private TextMeshProUGUI smallDesc;
    [SerializeField]
    private TextMeshProUGUI clickToExpandHint;
    private Coroutine arrowCoroutine;
    private Coroutine windowCoroutine;

    private string longMessage = "";
    private string shortMessage = "";
    /// <summary>
    /// Set by SetUpInfo when the long description is empty. OnClick ignores clicks while it is set.
    /// </summary>
    private bool lockedSmall;
    public void OnClick()
    {
        if (lockedSmall || forceDisableExpand) return;
        isExpanded = !isExpanded;
        smallDesc.text = shortMessage;
        if (isExpanded) smallDesc.text += "\n" + longMessage;
        clickToExpandHint.gameObject.SetActive(!isExpanded);
        // Stops any running animations first, so the old and new ones don't write the same size
        // and scale at once.
        if (arrowCoroutine != null)
            StopCoroutine(arrowCoroutine);
        if (windowCoroutine != null)
            StopCoroutine(windowCoroutine);
        // Coroutines can't be started on an inactive GameObject, so a hidden window jumps straight
        // to the final height and arrow scale instead.
        if (gameObject.activeInHierarchy)
        {
            arrowCoroutine = StartCoroutine(ArrowAnimation(isExpanded, arrowAnimTime));
            windowCoroutine = StartCoroutine(WindowAnimation(isExpanded, windowAnimateTime));
        }
        else
        {
            arrowCoroutine = null;
            windowCoroutine = null;
            background.sizeDelta = new Vector2(background.sizeDelta.x, isExpanded ? windowHeightLarge : windowsHeightSmall);
            // A scale of -1 mirrors the arrows to show the expanded state.
            leftArrow.localScale = rightArrow.localScale = (isExpanded ? -1 : 1) * Vector3.one;
        }
    }

    private IEnumerator WindowAnimation(bool expand, float animTime)
    {
        float t = 0f;
        float startHeight = expand ? windowsHeightSmall : windowHeightLarge;
        float endHeight = expand ? windowHeightLarge : windowsHeightSmall;
        // If animTime is zero or less the loop is skipped and the height snaps to the end value.
        // The sound plays only if the coroutine is not stopped early by another click.
        while (t < animTime)
        {
            background.sizeDelta = new Vector2(background.sizeDelta.x, Mathf.Lerp(startHeight, endHeight, t / animTime));
            yield return new WaitForEndOfFrame();
            t += Time.deltaTime;
        }
        background.sizeDelta = new Vector2(background.sizeDelta.x, endHeight);
        SoundManager.Play2DEvent(expand ? ExpandInfo : MinimizeInfo);
    }

    private IEnumerator ArrowAnimation(bool expand, float animTime)
    {
        float t = 0f;
        Vector3 startScale = (expand ? 1 : -1) * Vector3.one;
        // The scale goes from 1 to -1 or back, passing through zero at half of animTime.
        Vector3 endScale = -startScale;
        while (t < animTime)
        {
            leftArrow.localScale = rightArrow.localScale = Vector3.Lerp(startScale, endScale, t / animTime);
            yield return new WaitForEndOfFrame();
            t += Time.deltaTime;
        }
        leftArrow.localScale = rightArrow.localScale = endScale;
    }

    public void SetUpInfo(string title, string smallDescription, string largeDescription)
    {
        this.lockedSmall = false;
        this.title.text = title;
        this.shortMessage = smallDescription;
        this.longMessage = largeDescription;
        smallDesc.text = smallDescription;
        if (largeDescription == "")
        {
            // Collapses an expanded window before locking it, because OnClick returns early once
            // lockedSmall is true.
            if (isExpanded) OnClick();
            this.lockedSmall = true;
        }
        else if (isExpanded || forceDisableExpand) smallDesc.text += "\n" + longMessage;
        // The hint shows only for a collapsed window that has long text to reveal.
        clickToExpandHint.gameObject.SetActive(!isExpanded && largeDescription != "");
        leftArrow.gameObject.SetActive(!lockedSmall);
        rightArrow.gameObject.SetActive(!lockedSmall);
        if (forceDisableExpand)
        {
            clickToExpandHint.gameObject.SetActive(false);
            leftArrow.gameObject.SetActive(false);
            rightArrow.gameObject.SetActive(false);
        }
        // Calling SetUpInfo also shows the window.
        gameObject.SetActive(true);
    }
    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
