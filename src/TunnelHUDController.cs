/*
 * Drives the in-game HUD: countdown images, run time and highscore labels, the progress indicator,
 * the crash hint, and a vignette and progress bar whose materials are edited every frame.
 * TunnelGameController feeds it the countdown value, progress, time and rebuild progress in each
 * Update. It also reads paused to halt the game while the exit confirmation is open. The vignette
 * and outline materials are copied on first use, so shader changes affect only these images.
 */
using UnityEngine;
using UnityEngine.UI;

public class TunnelHUDController : MonoBehaviour {
    public PowerBar speedBar;
    public PowerBar maneuverBar;
    public PowerBar firePowerBar;
    public Image[] countdownImages;
    public Text startTextLabel;
    public Text timeTextLabel;
    public Text hightscoreLabel;
    public Text newRecordLabel;
    public TunnelProgressIndicator progressIndicator;
    public Image hintImage;
    public Animator endScreenAnimator;
    public CanvasGroup gameCanvas;
    /// <summary>
    /// True while the exit dialog is open; the game controller skips its Update work while it is
    /// set.
    /// </summary>
    public bool paused;

    public RawImage progressBarImage;
    public Texture2D progressBarTextureDefault;
    private Material _progressBarMaterial;
    public RawImage progressBarOutlineImage;
    private float _progressBarOutlineTargetAlpha;
    private Material _progressBarOutlineMaterial;
    private int? _progressPropertyId;
    private Color _mainColor;

    public RawImage vignette;
    private Material _vignetteMaterial;
    private int? _vignetteShaderPowerId;

    /// <summary>
    /// Each assignment runs UpdateCountdown, which does work only when the rounded step changes.
    /// </summary>
    public float countdownProgress {
        get { return _countdownProgress; }
        set {
            _countdownProgress = value;
            UpdateCountdown();
        }
    }

    private float _countdownProgress;

    private ProgressShaderController _progressShaderController;

    public void SetPressHintAlpha(float alpha) {
        Color color = hintImage.color;
        color.a = alpha;
        hintImage.color = color;
    }

    /// <summary>
    /// Pauses, then on confirm leaves the scene and logs an abort, or on cancel unpauses.
    /// </summary>
    public void GoBack() {
        paused = true;
        ConfirmationScreen.showConfirmation(LocalizationManager.Instance.Translate("TUNNELTEST/EXIT"), () => {
            GameStateManager.instance.loadScene(Scene.BACK);
            AnalyticsManager.Instance.LogEvent(AnalyticsManager.EVENT_TEST_TUNNEL_ABORT);
        }, () => {
            paused = false;
        });
    }

    void Start () {
        // The vignette colour's alpha is captured once and scales every later vignette power.
        _mainColor = vignette.material.color;
        ApplyProgress(0);
    }

    /// <summary>
    /// Starts at 5 so the first countdown value always differs and triggers the first image.
    /// </summary>
    private int currentCountdown = 5;
    
    /// <summary>
    /// The step is round(countdownProgress - 1): the game starts the value at 4, which gives step
    /// 3, then 2, 1, 0 and -1 as it falls. Each new step fades and enlarges the previous step's
    /// image and pops in the new one, and step -1 fades the start text. The value keeps falling
    /// after the run starts, so later steps are negative and the index checks skip them.
    /// </summary>
    void UpdateCountdown () {
        if (currentCountdown == Mathf.RoundToInt(countdownProgress - 1)) {
            return;    
        }
        
        currentCountdown = Mathf.RoundToInt(countdownProgress - 1);
        
        if (currentCountdown + 1 == 0) {
            startTextLabel.CrossFadeAlpha(0f, 0.5f, false);
        }
        
        if (countdownImages.Length > currentCountdown + 1 && currentCountdown + 1 >= 0) {
            Image oldOne = countdownImages[currentCountdown + 1];
            iTween.ScaleTo(oldOne.gameObject, iTween.Hash("x", 5, "y", 5, "z", 5, "isLocal", true, "time", 1.0f));
            oldOne.CrossFadeAlpha(0, 0.3f, false);      
        }

        // Step 3 is the first step reached, so the sound plays once near the start of the
        // countdown.
        if (currentCountdown == 3) {
            SoundManager.instance.playSoundDelayed(SoundEvent.TUNNELTEST_ONE_TWO_THREE, 0.8f);
        }
        
        if (countdownImages.Length > currentCountdown && currentCountdown >= 0) {
            Image image = countdownImages[currentCountdown];
            
            image.gameObject.SetActive(true);
            image.transform.localScale = new Vector3(0.1f,0.1f,0.1f);
            iTween.ScaleTo(image.gameObject, iTween.Hash("x", 1, "y", 1, "z", 1, "isLocal", true, "time", 0.5f));
            
            // Snaps the image to transparent first, so the half-second fade-in always starts from
            // zero.
            image.CrossFadeAlpha(0, 0, false);
            image.CrossFadeAlpha(1, 0.5f, false);
        }
    }

    public void setProgress(float progress) {
        progressIndicator.progress = progress;

    }

    public void setHighscoreTime(int time) {
        // A time of 0 means there is no stored highscore, and the label is hidden.
        if (time > 0) {
            hightscoreLabel.gameObject.SetActive(true);
        } else {
            hightscoreLabel.gameObject.SetActive(false);
        }
        int mins = time / 60;
        int secs = time - (mins * 60);
        hightscoreLabel.text = string.Format("{0:00}:{1:00}", mins, secs);
    }

    public void setTime(int time) {
        int mins = time / 60;
        int secs = time - (mins * 60);
        timeTextLabel.text = string.Format("{0:00}:{1:00}",mins,secs);
    }

    public void showEndScreen() {
    }

    /// <summary>
    /// Copies the vignette material on first use and caches the _Power property ID. Power is
    /// multiplied by the captured alpha, e.g. 0.5 with alpha 0.8 sets 0.4. Without a vignette or a
    /// material, nothing happens.
    /// </summary>
    private void ApplyVignette(float power) {
        Material oldVignetteMaterial = vignette != null ? vignette.material : null;

        if (oldVignetteMaterial != null) {
            if (_vignetteMaterial == null) {
                _vignetteMaterial = vignette.material = new Material(oldVignetteMaterial);
            }

            if (_vignetteShaderPowerId == null) {
                _vignetteShaderPowerId = Shader.PropertyToID("_Power");
            }

            _vignetteMaterial.SetFloat(_vignetteShaderPowerId.Value, power * _mainColor.a);
        }
    }

    public ProgressShaderController ProgressShaderController {
        get {
            if (_progressShaderController == null || progressBarImage != null) {
                _progressShaderController = ProgressShaderController.Prepare(progressBarImage.gameObject);
            }
            return _progressShaderController;
        }
    }

    /// <summary>
    /// Reads and writes progress through the shader controller, and gives 0 when no controller is
    /// available.
    /// </summary>
    public float Progress {
        get {
            ProgressShaderController shaderController = ProgressShaderController;
            return shaderController != null ? shaderController.Progress.Value : 0;
        }
        set {
            ProgressShaderController shaderController = ProgressShaderController;
            if (shaderController != null) {
                shaderController.Progress.Value = value;
            }
        }
    }

    /// <summary>
    /// Called every frame with the rebuild progress or 0; it drives the vignette, the bar's shader
    /// progress and the outline's alpha.
    /// </summary>
    public void ApplyProgress(float power) {
        ApplyVignette(power);

        if (progressBarImage != null) {
            Progress = power;
            
            if (progressBarImage.material != null || _progressBarMaterial != null) {
                if (_progressBarMaterial == null) {
                    _progressBarMaterial = ProgressShaderController.material;
                }
            }
            
            if (progressBarOutlineImage.material != null || _progressBarOutlineMaterial != null) {
                if (_progressBarOutlineMaterial == null) {
                    _progressBarOutlineMaterial = progressBarOutlineImage.material = new Material(progressBarOutlineImage.material);
                    // The outline's target alpha is taken once, from the progress bar material's
                    // alpha.
                    _progressBarOutlineTargetAlpha = _progressBarMaterial.color.a;
                }

                // Rises steeply: sqrt(power * 92) reaches 1 at a power of about 0.011. For
                // example, power 0.01 gives about 0.96 and a multiplier near 1, while power 0
                // gives 0.
                float outlinePowerMultiplier = Mathf.SmoothStep(0, 1, Mathf.Sqrt(power * 92f));
                _progressBarOutlineMaterial.color = new Color(_progressBarOutlineMaterial.color.r,
                    _progressBarOutlineMaterial.color.g,
                    _progressBarOutlineMaterial.color.b,
                    _progressBarOutlineTargetAlpha * outlinePowerMultiplier);

                Texture2D fetchedTexture = progressBarTextureDefault;
                // Assigns only when the texture differs, putting the bar back on its default
                // texture.
                if (progressBarImage.texture != fetchedTexture) {
                    progressBarImage.texture = fetchedTexture;
                }
            }
        }
    }
}
