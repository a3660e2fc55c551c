/*
 * Base for HUD elements that fade in and out through their CanvasGroup alpha. Awake makes the
 * element invisible. Initialize, called by subclasses, adds the element to the static QuickView,
 * ShowAll and HideAll delegates, so one call reaches every initialized element. UpdateValue shows
 * the element, redraws it, and hides it after stayTime unless keepOnScreen is set. At most one
 * fade and one stay coroutine run at a time, because each new one stops the previous one.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public abstract class UIAnimated : MonoBehaviour {
    [Header("Animated Element")]
    [SerializeField] float stayTime = 3f; // seconds on screen after UpdateValue or QuickView, 0 keeps it until Hide
    [SerializeField] float fadeTime = .25f;

    public delegate void UIAnimatedDelegate();
    public static UIAnimatedDelegate QuickView;
    public static UIAnimatedDelegate ShowAll;
    public static UIAnimatedDelegate HideAll;
    public static bool showOnInitialize = true;

    // while set, the element stays on screen until Hide or HideImmediately
    protected bool keepOnScreen;

    private CanvasGroup canvasGroup;
    private Coroutine fadeCo;
    private Coroutine stayCo;

    protected void Awake() {
        canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0;
    }

    /// <summary>
    /// Without this call, the element ignores QuickView, ShowAll and HideAll.
    /// </summary>
    protected void Initialize() {
        QuickView += ShowForAMoment;
        ShowAll += ShowUntilHide;
        HideAll += HideUnlessKept;
    }

    /// <summary>
    /// Removes the element from the static delegates, so they never call a destroyed element.
    /// </summary>
    protected void OnDestroy() {
        QuickView -= ShowForAMoment;
        ShowAll -= ShowUntilHide;
        HideAll -= HideUnlessKept;
    }

    public virtual void OnUpdateValue() {
    }

    public void UpdateValue() {
        ShowForAMoment();
        OnUpdateValue();
    }

    public void Hide() {
        StopStay();
        FadeTo(0);
    }

    public void HideImmediately() {
        StopStay();
        if (fadeCo != null) {
            StopCoroutine(fadeCo);
            fadeCo = null;
        }
        canvasGroup.alpha = 0;
    }

    private void ShowForAMoment() {
        StopStay();
        FadeTo(1);
        // A stayTime of 0 starts no timer, so the element stays until it is hidden.
        if (stayTime > 0)
            stayCo = StartCoroutine(Stay());
    }

    private void ShowUntilHide() {
        StopStay();
        FadeTo(1);
    }

    /// <summary>
    /// HideAll leaves kept elements, such as a draining breath bar, on screen.
    /// </summary>
    private void HideUnlessKept() {
        if (!keepOnScreen)
            Hide();
    }

    private void StopStay() {
        if (stayCo != null) {
            StopCoroutine(stayCo);
            stayCo = null;
        }
    }

    private void FadeTo(float alpha) {
        // The old fade is stopped so two fades do not fight. The new fade starts from the current
        // alpha.
        if (fadeCo != null)
            StopCoroutine(fadeCo);
        fadeCo = StartCoroutine(Fade(alpha));
    }

    IEnumerator Stay() {
        yield return new WaitForSeconds(stayTime);
        stayCo = null;
        if (!keepOnScreen)
            Hide();
    }

    // unscaled: the pause menu shows every element while the time scale is 0
    IEnumerator Fade(float alpha) {
        float from = canvasGroup.alpha;
        float t = 0;
        while (t < 1) {
            t += Time.unscaledDeltaTime / fadeTime;
            canvasGroup.alpha = Mathf.Lerp(from, alpha, t);
            yield return null;
        }
        // t usually passes 1, so the target alpha is set exactly here.
        canvasGroup.alpha = alpha;
        fadeCo = null;
    }
}
