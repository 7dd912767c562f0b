/*
 * Base behaviour for animated popups: Show fires an Animator's show or hide trigger, and the
 * object is deactivated only when OnCloseAnimationEnd runs after the hide. popupList holds every
 * enabled popup in the order it was enabled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(Animator))]
public class UIPopup : MonoBehaviour {
    public bool DestroyOnClose;
    public System.Action closeCallback;

    public static List<UIPopup> popupList = new List<UIPopup>();

    /// <summary>
    /// True from Show(false) until the popup is disabled or shown again.
    /// </summary>
    bool _isClosing = false;
    public bool isClosing
    {
        get { return _isClosing; }
    }
    public bool CloseOutTouch = true;

    public virtual void OnBackButton()
    {
        Show(false);
    }

    protected void OnEnable()
    {
        popupList.Add(this);
    }

    protected void OnDisable()
    {
        popupList.Remove(this);
        _isClosing = false;
    }

    protected virtual void OnShow(bool show)
    {

    }

    public void Show(bool show) 
    {
        Animator anim = GetComponent<Animator>();

        if (show) {
            _isClosing = false;
            gameObject.SetActive(true);
            anim.SetTrigger("show");
            // Holds the animator still for two frames after the show trigger, then lets it run.
            StartCoroutine(StartShowAnimation());
        }
        else {
            _isClosing = true;
            // An inactive popup gets no hide trigger; it is already hidden.
            if(gameObject.activeSelf) {
                anim.SetTrigger("hide");
            }
        }
        
        OnShow(show);
    }

    public IEnumerator StartShowAnimation() {
        Animator anim = GetComponent<Animator>();
        anim.speed = 0;
        yield return null;
        yield return null;
        anim.speed = 1;

    }

    /// <summary>
    /// The callback runs as soon as the hide starts, not when the animation ends.
    /// </summary>
    public void OnClose() {
        Show(false);
        if (closeCallback != null)
            closeCallback();
    }

    public virtual void OnCloseAnimationEnd() {
        gameObject.SetActive(false);
        if(DestroyOnClose)
            Destroy(gameObject);
    }
}
