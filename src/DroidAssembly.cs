/*
 * Runs the droid assembly minigame. While the player holds a touch, a 0–1 power value eases up. On
 * release it eases back down, and the pieces are blown apart if power was high enough.
 * StartReactive wires everything as UniRx subscriptions that are disposed with this component:
 * each power change drives the vignette, progress bar, rumble volume and camera zoom, and while
 * building also drives piece movement and hologram opacity. When power reaches exactly 1,
 * isBuilding turns off, the pieces and UI hide, OnDroidAssembled fires and power starts decaying,
 * while LateUpdate shakes the camera container in proportion to power.
 */
#pragma warning disable 0618

using System;
using LinqTools;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class DroidAssembly : MonoBehaviour
{
    /// <summary>
    /// Seconds for a full 0-to-1 or 1-to-0 power sweep. Shorter sweeps scale by the distance, so
    /// going from 0.4 to 1 takes 3.5 × 0.6 = 2.1 s.
    /// </summary>
    private const float FORCE_DURATION = 3.5f;
    private const float VIGNETTE_POWER_THRESHOLD = 0.05f;

    public ReactiveTouch touch;
    public Transform gravityDir;
    /// <summary>
    /// Each part pairs a startPiece, which carries a Rigidbody and is what moves, with an endPiece
    /// whose position and rotation give its assembled pose.
    /// </summary>
    public DroidPart[] parts;
    public RectTransform forceCanvas;
    public Transform forceFocusPoint;
    public Material droidBlueMaterial;
    public Material droidDefaultMaterial;
    public Transform droidPieces;
    public Transform droidModel;
    public RawImage vignette;
    /// <summary>
    /// Per-instance copy of the vignette material, made on the first ApplyVignette call so the
    /// shared asset is never edited.
    /// </summary>
    Material _vignetteMaterial;
    private int? _vignetteShaderPowerId;

    public Transform progressBarTransform;
    public RawImage progressBarImage;
    public Texture2D progressBarTextureDefault;
    Material _progressBarMaterial;
    public RawImage progressBarOutlineImage;
    /// <summary>
    /// Alpha the outline fades toward, read once from the progress bar material when the outline
    /// copy is made.
    /// </summary>
    float _progressBarOutlineTargetAlpha;
    Material _progressBarOutlineMaterial;
    private int? _progressPropertyId;

    public Transform cameraZoomPoint;
    private Vector3 cameraStartPoint;
    private Color _mainColor;
    public DroidSpinner droidSpinner;

    public Camera droidAssemblyCamera;
    public Transform cameraContainer;

    private AudioSource increaseSound;
    private AudioSource decreaseSound;

    public GameObject forceHands;
    public Animator animatorController;

    private bool animating = false;

    public delegate void OnDroidAssembledEvent();
    public event OnDroidAssembledEvent OnDroidAssembled;

    private IReadOnlyReactiveProperty<bool> _showHands;
    /// <summary>
    /// Created lazily on first read and then cached. DistinctUntilChanged drops repeated touch
    /// states, so subscribers only see press and release edges.
    /// </summary>
    public IReadOnlyReactiveProperty<bool> ShowHands => _showHands ?? (_showHands = touch.MouseActive
        .DistinctUntilChanged()
        .ToReadOnlyReactiveProperty());
    
    private IReadOnlyReactiveProperty<float> _amount;
    /// <summary>
    /// Eases between 0 and 1 after each show or hide of the hands. The cosine curve maps 0→0,
    /// 0.5→0.5 and 1→1 with flat ends, e.g. 0.25 → 0.5 − 0.5·cos(π/4) ≈ 0.146.
    /// </summary>
    public IReadOnlyReactiveProperty<float> Amount => _amount ?? (_amount = ShowHands
        .Select(x => x ? 1f : 0f)
        .Interpolate(1f, 
            x => 0.5f - 0.5f * Mathf.Cos(Mathf.PI * x))
        .DistinctUntilChanged()
        .ToReadOnlyReactiveProperty());

    /// <summary>
    /// Assembly progress in 0..1; every visual and audio effect reads from it, and reaching exactly
    /// 1f completes the droid.
    /// </summary>
    public FloatReactiveProperty power = new FloatReactiveProperty(0f);
    /// <summary>
    /// True until completion. It gates the power driver, piece movement and the touch sounds, and
    /// this code never sets it back to true.
    /// </summary>
    private BoolReactiveProperty isBuilding = new BoolReactiveProperty(true);

    [Range(0f, 1f)]
    public float shakeIntensity2d = 0.5f;

    
    void Start()
    {
        SoundManager.instance.playSoundDelayed(SoundEvent.DROID_BREAKS, 0.7f);
        SoundManager.instance.playSoundDelayed(SoundEvent.DROID_HOLOGRAM_APPEARS, 0.7f);

        // Its alpha later scales the vignette strength, so a half-transparent colour halves the
        // effect.
        _mainColor = vignette.material.color;

        // Sets the global physics gravity to magnitude 10, pointing opposite gravityDir's up axis.
        // This affects every Rigidbody in the scene, not just the droid pieces.
        Physics.gravity = (-gravityDir.up.normalized) * 10f;

        // gravityDir only marks a direction, so its mesh is hidden at runtime.
        gravityDir.GetComponent<MeshRenderer>().enabled = false;

        cameraStartPoint = droidAssemblyCamera.transform.position;
        // Kept for ApplyRumble, which raises their volume with power while they are playing.
        increaseSound = SoundManager.instance.getAudioSource(SoundEvent.DROID_ASSEMBLY_START);
        decreaseSound = SoundManager.instance.getAudioSource(SoundEvent.DROID_ASSEMBLY_FAILED);

        SoundManager.instance.playSoundDelayed(SoundEvent.DROID_SPINNER, 0.7f);

        StartReactive();
    }



    /// <summary>
    /// Must run after Start has cached the camera start point and audio sources, because the power
    /// subscription below fires at once with the current value and uses both.
    /// </summary>
    private void StartReactive() {
                
        // Droid power manager
        Observable.EveryUpdate()
            .Where(x => power.Value < 1f)
            .Where(x => isBuilding.Value)
            .CombineLatest(
                touch.MouseActive
                    .Where(x => isBuilding.Value)
                    .Select(x => new { to = (touch.MouseActive.Value && isBuilding.Value) ? 1f : 0f,
                            from = power.Value, startTime = Time.time, duration = FORCE_DURATION }),
                (update, interpolation) => interpolation)
            .Select(x =>
            {
                // Each touch change restarts the sweep from the current power, heading to 1 when
                // held or 0 when released, over FORCE_DURATION × distance. E.g. a release at 0.7
                // gives end = start + 2.45 s; after 1.225 s amount is 0.5 and SmoothStep(0.7, 0,
                // 0.5) gives 0.35.
                var amount = Mathf.InverseLerp(x.startTime,
                                               x.startTime + x.duration * Mathf.Abs(x.from - x.to),
                                               Time.time);
                // At amount 1 SmoothStep returns the target exactly, so power can equal 1f, and
                // the power < 1 filter then stops further frames. When from equals to, InverseLerp
                // gets an empty range and returns 0, so power stays where it is.
                return Mathf.SmoothStep(x.from, x.to, amount);
            })
            .Subscribe(x => power.Value = x)
            .AddTo(this);

        // Pressing freezes every piece: velocity is cleared, it becomes kinematic and gravity is
        // off, so UpdateParts can move it by transform without physics pulling against it.
        touch.MouseActive
            .Where(x => x == true)
            .Subscribe(x =>
            {
                parts.ToList().ForEach(y => {
                    Rigidbody rg = y.startPiece.GetComponent<Rigidbody>();
                    rg.velocity = Vector3.zero;
                    rg.isKinematic = true;
                    rg.useGravity = false;
                });
            })
            .AddTo(this);

        // Keeps the progress bar under the last touch position.
        touch.LastPosition.Subscribe(x =>
        {
            progressBarTransform.position = x;
        }).AddTo(this);

        
        // Sonidos de fuerza
        touch.MouseActive
            .Where(x => isBuilding.Value)
            .SkipWhile(x => Time.timeSinceLevelLoad < 0.5f)
            .DistinctUntilChanged()
            .Subscribe(x => {
                // The 0.5 s SkipWhile drops touch changes right after the level loads, and
                // DistinctUntilChanged leaves only press and release edges. The break and failure
                // sounds play only on a release above 0.2 power.
                if (x)
                {
                    SoundManager.instance.playSound(SoundEvent.DROID_ASSEMBLY_START);
                    SoundManager.instance.stopSound(SoundEvent.DROID_ASSEMBLY_FAILED);
                }
                else
                {
                    if (power.Value > 0.2f)
                    {
                        SoundManager.instance.playSound(SoundEvent.DROID_BREAKS);
                        SoundManager.instance.playSound(SoundEvent.DROID_ASSEMBLY_FAILED);
                    }
                    SoundManager.instance.stopSound(SoundEvent.DROID_ASSEMBLY_START);
                }
            })
            .AddTo(this);

        
        
        // Releasing hands the pieces back to physics. Above 0.25 power they are also blown outward
        // from the droid model's position with force 1350 and radius 1.15. The local named power
        // shadows the field, hence this.power.
        touch.MouseActive.Where(x => !x)
            .Subscribe(x =>
            {
                parts.ToList().ForEach(y =>
                {
                    float radius = 1.15f;
                    float power = 1350f;

                    Rigidbody rg = y.startPiece.GetComponent<Rigidbody>();
                    rg.isKinematic = false;
                    rg.useGravity = true;
                    if (this.power.Value > 0.25f)
                    {
                        rg.AddExplosionForce(power, droidModel.position, radius);
                    }
        });
            })
            .AddTo(this);

        // Fires on every power change, including the initial value on subscribe and the decay
        // after completion.
        power
            .Subscribe(x =>
            {
                ApplyVignette(x);
                ApplyProgress(x);
                ApplyRumble(x);

                UpdateZoom(x);
            })
            .AddTo(this);

        // Update power visualization
        power
            .Where(x => isBuilding.Value)
            .Subscribe(x =>
            {
                // If touch is active, update pieces position based on power
                if (touch.MouseActive.Value)
                {
                    // Pieces move only while the touch is held, and only on frames where power
                    // emits a new value.
                    UpdateParts(x);
                }

                // The doubling means the blue hologram's opacity value reaches 1 at power 0.5.
                droidBlueMaterial.SetFloat("_Opacity", power.Value * 2);
            })
            .AddTo(this);

        // Droid completed
        power
            .Select(x => x == 1f)
            .DistinctUntilChanged()
            .Where(x => x)
            .Subscribe(x =>
            {
                // The equality test with 1f relies on SmoothStep ending exactly on its target, and
                // DistinctUntilChanged keeps this from firing again as power decays. Clearing
                // isBuilding here hides the UI and pieces and starts the per-frame decay, which
                // moves power Time.deltaTime × 0.85 of the way to 0 each frame, about 1.4% at 60
                // fps.
                isBuilding.Value = false;
                forceCanvas.gameObject.SetActive(false);
                GameStateManager.instance.setDroidAssebled(true);
                droidAssemblyCamera.enabled = false;
                forceCanvas.gameObject.SetActive(false);
                droidSpinner.stopRotating();
                OnDroidAssembled();

                SoundManager.instance.playSound(SoundEvent.DROID_ASSEMBLY_COMPLETE);
                SoundManager.instance.stopSound(SoundEvent.DROID_ASSEMBLY_START);
                SoundManager.instance.stopSound(SoundEvent.DROID_ASSEMBLY_FAILED);
                SoundManager.instance.stopSound(SoundEvent.DROID_SPINNER);

                AnalyticsManager.Instance.LogEvent(AnalyticsManager.EVENT_BUILD_DROID);
            })
            .AddTo(this);

        Amount.Subscribe(value =>
        {
            // The animating flag makes each trigger fire once per crossing of 0.1 rather than on
            // every Amount change.
            if (value <= 0.1)
            {
                if (animating)
                {
                    animatorController.SetTrigger("forceStop");
                    animating = false;
                }
            } else
            {
                if (value > 0.1 && animating == false)
                {
                    animatorController.SetTrigger("forceStart");
                    animating = true;
                }
            }

            // Lerp clamps its t, so the hands rise from y −20 to −5 over the first third of Amount
            // and stay at −5 above that, e.g. 0.2 gives −20 + 15 × 0.6 = −11.
            forceHands.transform.position = new Vector3(forceHands.transform.position.x, Mathf.Lerp(-20f, -5f, value * 3), forceHands.transform.position.z);

        }).AddTo(this);

        isBuilding
            .Where(x => x == false)
            .Subscribe(x =>
            {
                // Once building ends, the progress bar, its outline, the loose pieces and the
                // droid model are all hidden.
                if (progressBarImage != null)
                {
                    progressBarImage.enabled = false;
                    progressBarOutlineImage.enabled = false;
                }
                droidPieces.gameObject.SetActive(false);
                droidModel.gameObject.SetActive(false);
            })
            .AddTo(this);
        
        // Lower power counter after user is done
        Observable.EveryUpdate()
            .CombineLatest(
                isBuilding.Where(x => x == false),
                (update, building) => update)
            .Select(x => Mathf.Lerp(power.Value, 0f, Time.deltaTime * 0.85f))
            .Subscribe(x => power.Value = x)
            .AddTo(this);


    }

    private void UpdateZoom(float power)
    {
        // The camera slides from its Start position toward cameraZoomPoint in proportion to power.
        droidAssemblyCamera.transform.position = Vector3.Lerp(cameraStartPoint, cameraZoomPoint.position, Mathf.Clamp01(power));
        Vector2 regularPoint = droidAssemblyCamera.WorldToViewportPoint(forceFocusPoint.position);
    }

    private void UpdateParts(float power)
    {
        parts.ToList().ForEach(x =>
        {
            // Each call moves a piece Time.deltaTime of the remaining way toward its end pose,
            // e.g. about 1/60 of the gap per emission at 60 fps.
            x.startPiece.position = Vector3.Lerp(x.startPiece.position, x.endPiece.position, Time.deltaTime);
            x.startPiece.rotation = Quaternion.Slerp(x.startPiece.rotation, x.endPiece.rotation, Time.deltaTime);
        });
    }

    void Update()
    {

    }

    void LateUpdate()
    {
        // Casting to Vector2 drops z, so the container sits at the shake offset with z = 0. The
        // last argument scales with both power and shakeIntensity2d.
        cameraContainer.position = (Vector2)CameraShake.GetShakeVector(25f, 0.95f, 3, 0.5f * power.Value * shakeIntensity2d);
    }

    private void ApplyVignette(float power)
    {
        Material material = vignette != null ? vignette.material : null;
        if (material != null)
        {
            // The first call swaps in a copy of the material, so SetFloat changes only this image
            // and not the shared asset.
            if (_vignetteMaterial == null)
            {
                material = _vignetteMaterial = vignette.material = new Material(material);
            }

            if (!_vignetteShaderPowerId.HasValue)
            {
                _vignetteShaderPowerId = Shader.PropertyToID("_Power");
            }
            // Strength is power times the original colour alpha, e.g. 0.8 × 0.5 = 0.4.
            _vignetteMaterial.SetFloat(_vignetteShaderPowerId.Value, power * _mainColor.a);
        }
    }

    /// <summary>
    /// Returns ProgressShaderController that is found on the progress bar's gameobject.</summary>
    /// <remarks>
    /// The returned ProgressShaderController should not be assigned to a variable, but should be accessed directly when needed,
    /// in order to work around an Editor problem where switching play mode disposes references to shaders.
    /// </remarks>
    public ProgressShaderController ProgressShaderController
    {
        get
        {
            // Primarily a workaround for play mode switch stopping the reference to shaders
            if (_progressShaderController == null || progressBarImage != null)
            {
                _progressShaderController = ProgressShaderController.Prepare(progressBarImage.gameObject);
            }
            return _progressShaderController;
        }
    }

    /// <summary>
    /// Reads 0 and ignores writes when no controller is available.
    /// </summary>
    public float Progress
    {
        get
        {
            var controller = ProgressShaderController;
            return controller != null ? controller.Progress.Value : 0f;
        }
        set
        {
            var controller = ProgressShaderController;
            if (controller != null)
            {
                controller.Progress.Value = value;
            }
        }
    }

    ProgressShaderController _progressShaderController;

    private void ApplyProgress(float power)
    {
        if (progressBarImage != null)
        {
            Progress = power;
            if (progressBarImage.material != null || _progressBarMaterial != null)
            {
                if (_progressBarMaterial == null)
                {
                    // Caches the controller's material once; its alpha becomes the outline target
                    // below.
                    _progressBarMaterial = ProgressShaderController.material;
                }
            }

            if (progressBarOutlineImage.material != null || _progressBarOutlineMaterial != null)
            {
                if (_progressBarOutlineMaterial == null)
                {
                    // The outline material is copied once, and its target alpha is taken from the
                    // progress bar material at that moment.
                    _progressBarOutlineMaterial = _progressBarOutlineMaterial = progressBarOutlineImage.material = new Material(progressBarOutlineImage.material);
                    _progressBarOutlineTargetAlpha = _progressBarMaterial.color.a;
                }
                // SmoothStep clamps its t, so the outline reaches full target alpha once power ×
                // 92 ≥ 1, about power 0.011, and is invisible at power 0.
                float progressBarOutlineFactor = Mathf.SmoothStep(0f, 1f, Mathf.Sqrt(power * 92f));

                _progressBarOutlineMaterial.color = new Color(_progressBarOutlineMaterial.color.r,
                                                              _progressBarOutlineMaterial.color.g,
                                                              _progressBarOutlineMaterial.color.b,
                                                              _progressBarOutlineTargetAlpha * progressBarOutlineFactor);

                // Puts the default texture back whenever the image is showing a different one.
                var texture = progressBarTextureDefault;
                if (progressBarImage.texture != texture)
                {
                    progressBarImage.texture = texture;
                }
            }
        }
    }

    private void ApplyRumble(float power)
    {
        // Maps power 0..1 to volume 0.5..1, e.g. 0.6 → 0.8. Sources that are not currently playing
        // are left alone.
        float selectedVolume = Mathf.Clamp01(power * 0.5f) + 0.5f;
        if (increaseSound != null && increaseSound.isPlaying == true)
        {
            increaseSound.volume = selectedVolume;
        }
        if (decreaseSound != null && decreaseSound.isPlaying == true)
        {
            decreaseSound.volume = selectedVolume;
        }
    }

    /// <summary>
    /// DroidManager calls this when assembly completes.
    /// </summary>
    public void hideDroid()
    {
        droidModel.gameObject.SetActive(false);
    }

    void OnDrawGizmos()
    {
        // Draws an editor-only line from the camera to the zoom point once a zoom point is
        // assigned.
        if (cameraZoomPoint != null)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(droidAssemblyCamera.transform.position, cameraZoomPoint.position);
        }
    }
}
