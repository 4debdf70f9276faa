/*
 * Opens a droid menu when the player clicks the droid's hit area after assembly. While the menu is
 * open, droid movement stops, DroidManager's listed scripts and objects are disabled, and the
 * movement audio loops give way to a menu loop. closeDroidMenu reverses each of these steps, using
 * the animator's showmenu bool as the open flag. showSettings spawns a settings prefab and hides
 * the menu canvas until that prefab reports it has closed.
 */
using System;
using UnityEngine;

using UniRx;

public class DroidMenu : MonoBehaviour {
    public delegate void OnShowMenuEvent();
    public event OnShowMenuEvent OnShowMenu;

    public delegate void OnHideMenuEvent();
    public event OnHideMenuEvent OnHideMenu;

    public Transform droidHitArea;
    public Droid droid;
    public Animator droidMenuAnimator;

    public Canvas droidCanvas;

    public DroidBackground flicker;

    public static DroidMenu instance;

    public Transform closeButton;

    public bool canBeShown = true;

    void Awake()
    {
        // Singleton set in Awake so other components can reach the menu.
        instance = this;
    }

    void Start() {
        // Starts hidden by playing the reverse intro from its first frame and clearing showmenu.
        hideMenu();
    }

    void showDroidMenu() {
        if (OnShowMenu != null) {
            OnShowMenu();
        }
        closeButton.localScale = Vector3.one;
        droidCanvas.gameObject.SetActive(true);
        flicker.show();
        // Starting from normalized time 0 replays the intro even if it was already playing.
        droidMenuAnimator.Play("droidMenuIntro", 0, 0);
        droidMenuAnimator.SetBool("showmenu", true);

        SoundManager.instance.playSound(SoundEvent.DROID_SHOWMENU);

        SoundManager.instance.fadeIn(SoundEvent.DROID_MENU_LOOP);

        SoundManager.instance.fadeOut(SoundEvent.DROID_MOVE_LOOP);
        SoundManager.instance.fadeOut(SoundEvent.DROID_MOVETURN_LOOP);

        droid.stopTalking();
        
        AnalyticsManager.Instance.LogEvent(AnalyticsManager.EVENT_DROID_MENU);
    }

    void Update () {

        if (Input.GetMouseButtonDown(0) && GameStateManager.instance.isDroidAssembled()) {
            // Clicks are ignored while any InfoText is showing or while canBeShown is false.
            if (InfoText.showing != 0)
                return;
            if (!canBeShown)
                return;

            RaycastHit hit;
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

            if (Physics.Raycast (ray, out hit)) {
                // Only a hit on the hit-area transform itself counts, not a hit on its children or
                // on the droid model.
                if (hit.transform == droidHitArea) {
                    droid.stopMoving();
                    droid.lookAtUser();

                    showDroidMenu();
                    DroidManager.instance.setScriptsEnabled(false);
                    DroidManager.instance.setGameObjectsEnabled(false);
                }
            }
        }
    }


    public void closeDroidMenu() {
        // Because showmenu doubles as the open flag, closing a menu that is already closed does
        // nothing.
        if (droidMenuAnimator.GetBool("showmenu")) {
            hideMenu();
            droid.startMoving();
            // The close button shrinks 0.1 s later, and AddTo(this) drops the pending call if this
            // object is destroyed first.
            Observable.Return(Unit.Default).Delay(TimeSpan.FromSeconds(0.1f)).Subscribe(x =>
            {
                closeButton.localScale = Vector3.zero;
            }).AddTo(this);

            DroidManager.instance.setScriptsEnabled(true);
            DroidManager.instance.setGameObjectsEnabled(true);
            if (OnHideMenu != null) {
                OnHideMenu();
            }
            CancelInvoke("delayedShowDroidMenu");

            SoundManager.instance.playSound(SoundEvent.DROID_HIDEMENU);
            SoundManager.instance.fadeOut(SoundEvent.DROID_MENU_LOOP);

            SoundManager.instance.fadeInVolume(SoundEvent.DROID_MOVE_LOOP);
            SoundManager.instance.fadeInVolume(SoundEvent.DROID_MOVETURN_LOOP);

            droid.startTalking();
        }
    }

    void hideMenu() {
        droidMenuAnimator.Play ("droidMenuIntroReverse", 0, 0);
        droidMenuAnimator.SetBool("showmenu", false);
    }

    public void showSettings() {
        GameObject settingsGo = Instantiate(Resources.Load("Prefabs/Settings")) as GameObject;
        // Kept so closeSettings can unsubscribe. The canvas stays disabled until the settings
        // raise OnCloseSettings.
        settings = settingsGo.GetComponent<Settings>();

        settings.OnCloseSettings += closeSettings;
        droidCanvas.enabled = false;
    }

    Settings settings;

    void closeSettings() {
        settings.OnCloseSettings -= closeSettings;

        droidCanvas.enabled = true;
    }

    public void LeaveHangar() {
        // Only plays a random happy sound.
        SoundManager.instance.playRandomSound(SoundEvent.DROID_HAPPY);
    }
}
