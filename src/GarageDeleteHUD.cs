/*
 * Fades a delete-confirmation canvas in and out, cross-fading it against the main garage HUD
 * canvas. Its alpha is the complement of the main canvas's alpha. Show and Hide only set the
 * direction and reset a shared progress value, and Update advances it. Delete removes the
 * specification at indexToRemove from the manager and sets the current ship. After a frame delay
 * it reloads the garage ships and hides this panel.
 */
using UnityEngine;
using UniRx;

public class GarageDeleteHUD : MonoBehaviour
{
    private CanvasGroup _canvas;
    private CanvasGroup _mainCanvas;
    private bool _visible = false;
    /// <summary>
    /// Starts above 1 so the first Show is not treated as an animation in progress.
    /// </summary>
    private float _animationProgress = 99f;

    public int indexToRemove;
    
    public GarageHUD main;

    void Start()
    {
        _mainCanvas = main.GetComponent<CanvasGroup>();
    }

    public void Show()
    {
        // Show is ignored while a fade is still running, as Hide is below.
        if (_animationProgress < 1f)
            return;
        
        _visible = true;
        _canvas = gameObject.GetComponent<CanvasGroup>();
        _canvas.alpha = 0f;
        _animationProgress = 0f;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        // While inactive, Update does not run, so there is no fade to start.
        if (!gameObject.activeInHierarchy)
        {
            _visible = false;
            return;
        }

        if (_animationProgress < 1f)
            return;

        _visible = false;
        _animationProgress = 0f;
    }

    public void Delete(bool immediate = false, ModelSpecification nextShip = null)
    {
        //Remove ship.
        GameStateManager.instance.specificationsManager.deleteUserModelSpecification(indexToRemove);
        GameStateManager.instance.specificationsManager.currentShip = nextShip;

		// With immediate the reload runs at the end of the current frame, otherwise ten frames
		// later; AddTo cancels it if this component is destroyed first.
		Observable.Return(true).DelayFrame(immediate ? 0 : 10, FrameCountType.EndOfFrame)
			.Subscribe(x =>
			{
				main.ReloadShips();
				Hide();
			})
			.AddTo(this);
    }

    void Update()
    {
        if (gameObject.activeSelf)
        {
            // Progress advances three units per second, so a full fade takes about a third of a
            // second.
            _animationProgress += Time.deltaTime*3f;
            _animationProgress = Mathf.Clamp01(_animationProgress);
            if (_visible)
            {
                // Fade-in eases in: at progress 0.5 the panel alpha is 0.25.
                float curved = _animationProgress * _animationProgress;
                _canvas.alpha = Mathf.Clamp01(curved);
                _mainCanvas.alpha = 1f - _canvas.alpha;
            }
            else
            {
                // Fade-out eases out: at progress 0.5 curved is 0.75, so the panel alpha is 0.25;
                // it reaches 0 at progress 1 and the object deactivates.
                float curved = _animationProgress * (2f - _animationProgress);
                _canvas.alpha = 1f - curved;
                _mainCanvas.alpha = 1f - _canvas.alpha;

                if (_canvas.alpha <= 0f)
                    gameObject.SetActive(false);
            }
        }
    }
}
