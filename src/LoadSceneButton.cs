/*
 * Wires the sibling Button's click to load sceneToLoad through GameStateManager. The load is
 * delayed when useTransition is true and immediate otherwise, and both paths pass
 * ExcludeFromTransition.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadSceneButton : MonoBehaviour {

    public Scene sceneToLoad;

    public bool useTransition = true;

    void Awake()
    {
        var button = GetComponent<Button>();
        // Without a Button on the same GameObject, nothing is wired and the component does
        // nothing.
        if (button != null)
        {
            button.onClick.AddListener(() =>
            {
                clickHandler();
            });
        }
    }

    void clickHandler()
    {
        if (useTransition)
        {
            GameStateManager.instance.loadSceneDelayed(sceneToLoad, GameStateManager.LoadingScreenMode.ExcludeFromTransition);
        }
        else
        {
            GameStateManager.instance.loadScene(sceneToLoad, GameStateManager.LoadingScreenMode.ExcludeFromTransition);
        }
    }
}
