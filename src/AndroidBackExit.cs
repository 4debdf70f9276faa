/*
 * Each frame, Update watches the Escape key, which is Android's back key, and calls Trigger.
 * Trigger presses the target button through ButtonKeyCode. With no button set and the flag on, it
 * calls ButtonKeyCode.QuitApplication instead.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using LinqTools;

/// <summary>
/// Android 標準の戻るキーで、登録したボタンを押すかアプリケーションを終了します。
/// </summary>
public class AndroidBackExit : MonoBehaviour
{
    /// <summary>
    /// 戻るキーで押されるボタンです。
    /// </summary>
    public Button targetButton = null;

    /// <summary>
    /// 戻るキーが押されたときに呼ばれるイベントを登録します。
    /// </summary>
    public Button.ButtonClickedEvent pressEvents;

    /// <summary>
    /// 戻るキーに対応するボタンが見つからないときはアプリケーションを終了させます。
    /// エディタでは [Esc] キーで代用できます。
    /// </summary>
    public bool quitApplicationIfNoTargetButton = true;

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            this.Trigger();
        }
    }

    public void Trigger()
    {
        if (targetButton == null && quitApplicationIfNoTargetButton)
        {
            ButtonKeyCode.QuitApplication();
        }
        else if (targetButton != null)
        {
            ButtonKeyCode.PressButton(targetButton.gameObject);
        }

        // Runs after either branch, and also when neither applies: no target button and quitting
        // disabled.
        pressEvents.Invoke();
    }
}
