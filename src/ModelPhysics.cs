/*
 * Turns model bricks into free physics objects and back. When a container is detached from the
 * root segment, RemoveBricks clones each brick of its segment into a DetachedBrick with a
 * Rigidbody and pops it off. When force power rises above zero or the builder turns off, idle
 * clones switch to REMOVING. For a selected container that is not attached, AddBricks reuses or
 * spawns clones in ADDING mode, which fly in from beyond the screen edge onto their original
 * bricks. Each clone's FixedUpdate either homes kinematically or takes forces, driven by the
 * shared ForceController power, and LateUpdate clears the per-frame state shared with the clones.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LinqTools;
using MoreLinq;
using UniRx;

public class ModelPhysics : MonoBehaviour {
    
    /// <summary>
    /// Only clones at least this many seconds old are destroyed by the cleanup that runs when power
    /// reaches 1, so clones made in the last second survive it.
    /// </summary>
    private const float CLEANUP_BRICKS_MIN_AGE = 1.0f;
    
    // approximation of brick mass after setting volumetric density = 1
    public const float DENSITY = 1.0f;
    
    /// <summary>
    /// Velocity changes RemoveBrick applies once: along the brick's own vertical axis, away from
    /// its old parent, a random part up to this length, and a push along the camera's forward.
    /// </summary>
    public const float POP_VELOCITY_ALIGNED = +8.5f;
    public const float POP_VELOCITY_DIRECTED = +9.5f;
    public const float POP_VELOCITY_RANDOM = +2.5f;
    public static readonly Vector3 POP_VELOCITY_CAMERA = Vector3.forward * +6.0f;

    /// <summary>
    /// Scales the velocity change added each physics step along a clone's direction vector in
    /// REMOVING and ADDING mode; FixedUpdate multiplies it again by a zoom or power factor.
    /// </summary>
    public const float REMOVAL_ACCELERATION = 0.9f;
    public const float ADDITION_ACCELERATION = 0.5f;

    /// <summary>
    /// A freshly spawned incoming clone is pushed beyond the screen edge by its size times 1 plus a
    /// random value up to this scale, and its rotation is slerped halfway toward a random one.
    /// </summary>
    public const float OFFSCREEN_ADDITIONAL_OFFSET_RANDOM_SCALE = 2f;
    public const float NEW_BRICK_RANDOMNESS_RATIO = 0.5f;
    /// <summary>
    /// Hover wobble while a clone is pulled in: noise is sampled per axis at time times the rate
    /// and then scaled, and HOVER_OFFSET is the distance held out from the target along
    /// TargetOffsetDir.
    /// </summary>
    public static readonly Vector3 HOVER_DRIFT_SCALE = new Vector3(1.25f, 1.75f, 1.25f);
    public static readonly Vector3 HOVER_DRIFT_RATE = new Vector3(1.25f, 2.25f, 1.25f);
    public const float HOVER_OFFSET = 2f;
    
    /// <summary>
    /// Caps collision handling across all clones in one frame; every OnCollisionEnter bumps the
    /// static counter and LateUpdate resets it.
    /// </summary>
    public const int MAX_FRAME_COLLISIONS = 35;
    public static int s_frameCollisions = 0;

    private float _soundFxCollideImpactLowPrev = 0.0f;
    private float _soundFxCollideImpactLowSqr = 0.0f;
    /// <summary>
    /// Square of soundFxCollideImpactLow, recomputed only when the inspector value changes, so it
    /// can be compared with relativeVelocity.sqrMagnitude without a square root; the default 4
    /// gives 16.
    /// </summary>
    public float SoundFxCollideImpactLowSq {
        get {
            if (_soundFxCollideImpactLowPrev != soundFxCollideImpactLow) {
                _soundFxCollideImpactLowPrev = soundFxCollideImpactLow;
                _soundFxCollideImpactLowSqr = soundFxCollideImpactLow * soundFxCollideImpactLow; }
            return _soundFxCollideImpactLowSqr;
        }
    }

    /// <summary>
    /// Physics-driven clone of a model brick; it keeps the ModelPhysics that made it and holds the
    /// original brick as its target.
    /// </summary>
    [DisallowMultipleComponent]
    public class DetachedBrick : MonoBehaviour {
        /// <summary>
        /// IDLE adds no force, REMOVING pushes along the cached removal direction, and ADDING homes
        /// on targetObject.
        /// </summary>
        public enum BrickMode { IDLE = 0, ADDING = 1, REMOVING = 2 }
        
        /// <summary>
        /// Zeroes the Y component when scaled into a vector, which keeps removal pushes horizontal.
        /// </summary>
        public static readonly Vector3 AXIS_MASK = Vector3.one - Vector3.up;
        private float creationTime;
        
        public ModelPhysics physics { get; private set; }
        public readonly ReactiveProperty<BrickMode> mode = new ReactiveProperty<BrickMode>(BrickMode.IDLE);
        public readonly ReactiveProperty<GameObject> targetObject = new ReactiveProperty<GameObject>();
        /// <summary>
        /// Cached removal heading; it is null until FixedUpdate first fills it.
        /// </summary>
        public readonly ReactiveProperty<Vector3?> targetDir = new ReactiveProperty<Vector3?>();
        private IReadOnlyReactiveProperty<Transform> _targetParentTransform;
        private IReadOnlyReactiveProperty<Vector3?> _targetOffsetDir;
        
        public BoxCollider boxCollider { get; private set; }
        public Rigidbody body { get; private set; }
        public ModelSegmentType type { get; private set; }
        public float Age { get { return Time.time - creationTime; } }
        
        /// <summary>
        /// Built lazily once and then cached. It emits the first ModelSegment among what
        /// TransformAncestry.GetAncestors returns for the target, or the physics object's transform
        /// when there is no target or no segment.
        /// </summary>
        public IReadOnlyReactiveProperty<Transform> TargetParentTransform { get { return _targetParentTransform = _targetParentTransform ?? targetObject.Select(x => x == null ? null : TransformAncestry.GetAncestors(x.transform).Select(y => y.GetComponent<ModelSegment>()).FirstOrDefault()).Select(x => x == null ? physics.transform : x.transform).ToReadOnlyReactiveProperty(); } }
        /// <summary>
        /// Emits the target-minus-parent offset, passed through the parent's InverseTransformPoint
        /// and normalized, or null without a target or parent. ADDING uses it to hold the clone
        /// HOVER_OFFSET units out on that side.
        /// </summary>
        public IReadOnlyReactiveProperty<Vector3?> TargetOffsetDir { get { return _targetOffsetDir = _targetOffsetDir ?? targetObject.CombineLatest(TargetParentTransform, (a, b) => a == null || b == null ? null : (Vector3?) b.InverseTransformPoint(a.transform.position - b.transform.position).normalized).ToReadOnlyReactiveProperty(); } }
        
        /// <summary>
        /// Clones obj at the same local pose under the same parent, then moves it under container;
        /// setting Transform.parent keeps the world pose, so the clone appears exactly over the
        /// original. obj needs a BoxCollider, which GetSegmentBricks ensures. Mass is the
        /// collider's local volume times DENSITY, so a size of (2, 1, 1) gives 2.
        /// </summary>
        public static DetachedBrick Detach(ModelPhysics physics, GameObject obj, Transform container, ModelSegmentType type, BrickMode mode = BrickMode.IDLE) {
            GameObject clone = GameObject.Instantiate(obj);
            clone.name = obj.name;
            clone.transform.parent = obj.transform.parent;
            clone.transform.localPosition = obj.transform.localPosition;
            clone.transform.localScale = obj.transform.localScale;
            clone.transform.localRotation = obj.transform.localRotation;
            clone.GetComponentsInChildren<ModelSegmentGlow>().ForEach(y => {
                y.parent = null;
                y.m_renderer = y.GetComponent<MeshRenderer>();
                y.Alpha = 1f;
                y.Glow = 0f;
                y.m_renderer.sharedMaterials = y.origMaterials;
                // The glow script is removed at once, after its materials are restored, unlike the
                // children below, whose Destroy is deferred to the end of the frame.
                GameObject.DestroyImmediate(y);
            });
            clone.GetComponentsInChildren<Transform>().Where(y => y != null && y != clone.transform).Select(y => y.gameObject).ForEach(y => GameObject.Destroy(y));
            clone.transform.parent = container;
            DetachedBrick brick = clone.AddComponent<DetachedBrick>();
            brick.physics = physics;
            brick.mode.Value = mode;
            brick.targetObject.Value = obj;
            brick.boxCollider = clone.GetComponent<BoxCollider>();
            brick.boxCollider.enabled = true;
            brick.body = clone.AddComponent<Rigidbody>();
            brick.body.mass = DENSITY * brick.boxCollider.size.x * brick.boxCollider.size.y * brick.boxCollider.size.z;
            brick.type = type;
            return brick;
        }
        
        // The engine time cannot be read in a field initializer, so the age counts from Awake,
        // which runs when Detach adds the component.
        private void Awake() {
            creationTime = Time.time;
        }
        
        private void FixedUpdate() {
            // A clone whose target is gone stops homing; this also guarantees targetObject is
            // non-null in the ADDING case below.
            if (mode.Value == BrickMode.ADDING && targetObject.Value == null) {
                mode.Value = BrickMode.IDLE;
            }
            
            // While adding with a force target set, the clone is kinematic and moved directly;
            // otherwise it collides and takes forces.
            bool isPhysical = mode.Value != BrickMode.ADDING || physics.force.Target.Value == null;
            
            body.detectCollisions = isPhysical;
            body.isKinematic = !isPhysical;

            Vector3 dirVector;
            if (targetObject.Value != null && mode.Value == BrickMode.ADDING) {
                dirVector = targetObject.Value.transform.position - transform.position;
            } else 
            if (targetDir.Value != null) {
                dirVector = targetDir.Value.Value;
            } else {
                // The removal vector is computed on the first step that has no direction and is
                // cached in targetDir, so later steps keep that heading even as the clone moves.
                targetDir.Value = (dirVector = physics.GetRemovalVector(transform.position));
            }
            
            float forcePowerTerm;
            switch (mode.Value) {
                case BrickMode.ADDING: {
                        forcePowerTerm = ADDITION_ACCELERATION;
                        
                        // For power p in [0, 1], InverseLerp(0, p^2.5, p^6) equals p^3.5, so the
                        // blend toward the true target is p^42. At p = 0.9 that is about 0.012, so
                        // clones hover at the offset point until power nears 1. At p = 1 they snap
                        // onto the target because the position lerp factor p^2.5 is also 1, and at
                        // p = 0 nothing moves.
                        float accelPower = Mathf.Pow(physics.force.power.Value, 6.0f);
                        float torqueTerm = Mathf.Pow(physics.force.power.Value, 4.83f);
                        float offsetTerm = Mathf.Pow(physics.force.power.Value, 2.5f);
                        Vector3 dstPos = targetObject.Value.transform.position;
                        if(TargetOffsetDir.Value != null && TargetParentTransform.Value != null) {
                            // Seeding the noise with the target's instance ID makes each clone
                            // wobble differently.
                            Vector3 hoverOffset = SineFakeSmoothNoise.SineFakeSmoothNoise3d(Time.time * HOVER_DRIFT_RATE, targetObject.Value.GetInstanceID());
                            hoverOffset.Scale(HOVER_DRIFT_SCALE);
                            Vector3 offsetPosition = dstPos + HOVER_OFFSET * TargetParentTransform.Value.TransformDirection(TargetOffsetDir.Value.Value) + hoverOffset;
                            dstPos = Vector3.Lerp(offsetPosition, dstPos, Mathf.Pow(Mathf.InverseLerp(0f, offsetTerm, accelPower), 12.0f));
                        }
                        transform.position = Vector3.Lerp(transform.position, dstPos, offsetTerm);
                        transform.rotation = Quaternion.Slerp(transform.rotation, targetObject.Value.transform.rotation, torqueTerm);
                    } break;
                case BrickMode.REMOVING: {
                        forcePowerTerm = REMOVAL_ACCELERATION;
                    } break;
                case BrickMode.IDLE: default: {
                        forcePowerTerm = 0.0f;
                    } break;
            }
            
            if (forcePowerTerm > 0 && isPhysical) {
                // Outside the builder, removal force scales with zoom, from 0 at zoom 1 up to 1 at
                // ZoomMax. Otherwise it uses forcePower, the square root of the force power.
                // VelocityChange ignores mass.
                Vector3 dstAcceleration = dirVector * forcePowerTerm * (mode.Value == BrickMode.REMOVING && !physics.cores.BuilderActive.Value ? Mathf.InverseLerp(1f, physics.cores.ZoomMax.Value, physics.cores.Zoom.Value) : physics.forcePower.Value);
                body.AddForce(dstAcceleration, ForceMode.VelocityChange);
            }
        }

        /// <summary>
        /// Clones leaving the view are destroyed unless they are still flying in.
        /// </summary>
        private void OnBecameInvisible() {            
            if (mode.Value != BrickMode.ADDING) {
                Destroy(gameObject);
            }
        }
        
        private void OnCollisionEnter(Collision collision) {
            ModelPhysics.s_frameCollisions++;
            // Skips the sound when the frame cap is hit, there are no contacts or clips, or the
            // hit is too soft. It also skips when the other object has a Rigidbody and a transform
            // instance ID not lower than this one, so only one side of a clone pair plays.
            if (ModelPhysics.s_frameCollisions > MAX_FRAME_COLLISIONS ||
                collision.contacts.Length == 0 ||
                physics.soundFxCollideAudioClips.Length == 0 ||
                (collision.collider.gameObject.GetComponent<Rigidbody>() != null && collision.collider.transform.GetInstanceID() >= transform.GetInstanceID() ||
                collision.relativeVelocity.sqrMagnitude < physics.SoundFxCollideImpactLowSq)) {
                return;
            }
            AudioSource snd = SoundManager.instance.playRandomSound(SoundEvent.BRICK_COLLISION);
            // Volume and pitch are each random between 0.75 and 1.25.
            snd.volume = UnityEngine.Random.value * 0.5f + 0.75f;
            snd.pitch = UnityEngine.Random.value * 0.5f + 0.75f;
        }
    }
    
    /// <summary>
    /// Clip sets and volume ranges for the decompose, detach and collision sounds. DetachedBrick
    /// only checks that collision clips exist and plays through SoundManager, while PlayBrickSound
    /// picks from them directly.
    /// </summary>
    public AudioClip[] soundFxDecomposeAudioClips = new AudioClip[0];
    public float soundFxDecomposeVolumeLow = 0.175f;
    public float soundFxDecomposeVolumeHigh = 0.3f;

    public AudioClip[] soundFxDetachAudioClips = new AudioClip[0];
    public float soundFxDetachVolumeLow = 0.1f;
    public float soundFxDetachVolumeHigh = 0.4f;

    public AudioClip[] soundFxCollideAudioClips = new AudioClip[0];
    public float soundFxCollideVolumeLow = 0.015f;
    public float soundFxCollideVolumeHigh = 0.05f;
    public float soundFxCollideVolumeExp = 2.0f;
    public float soundFxCollideImpactLow = 4f;
    public float soundFxCollideImpactHigh = 20f;
    
    public CoreSelectionTransition cores;
    public ForceController force;
    public Transform[] floors = new Transform[0];
    public Camera m_camera;
    
    private Plane[] _cameraPlanes = null;
    
    public ModelSegment rootSegment;
    public Transform detachedContainer;
    /// <summary>
    /// Square root of force.power, set in StartReactive; power 0.25 gives 0.5.
    /// </summary>
    public IReadOnlyReactiveProperty<float> forcePower;

    /// <summary>
    /// Returns the first floor that is active in the hierarchy, or null.
    /// </summary>
    public Transform ActiveFloor {
        get {
            return floors.FirstOrDefault(x => x != null && x.gameObject.activeInHierarchy);
        }
    }
    
    /// <summary>
    /// Falls back to Camera.main when no camera is assigned; GetRemovalVector uses Camera.main
    /// directly.
    /// </summary>
    protected Camera Camera {
        get {
            return m_camera != null ? m_camera : Camera.main;
        }
    }
    
    /// <summary>
    /// Unity returns frustum planes as left, right, bottom, top, near, far; this keeps left, right
    /// and near. The array is built at most once per frame and cleared in LateUpdate.
    /// </summary>
    public Plane[] CameraPlanes {
        get {
            if (_cameraPlanes == null) {
                Plane[] cameraPlanes = GeometryUtility.CalculateFrustumPlanes(Camera);
                _cameraPlanes = new Plane[]{ cameraPlanes[0], cameraPlanes[1], cameraPlanes[4] };
                
            } return _cameraPlanes;
        }
    }
    
    private float? _brickSoundThisFrame;
    /// <summary>
    /// Runs after all Update calls to clear per-frame state. The collision counter is static, so
    /// every ModelPhysics instance resets the shared count.
    /// </summary>
    public void LateUpdate() {
        if (_cameraPlanes != null) {
            _cameraPlanes = null;
        }
        _brickSoundThisFrame = null;
        s_frameCollisions = 0;
    }
    
    private void Start() {
        StartReactive();
    }

    protected void StartReactive() {
        forcePower = force.power.Select(x => Mathf.Sqrt(x)).ToReadOnlyReactiveProperty();
        
        // When power first reaches 1 or more, and after a one-frame throttle, clones older than
        // CLEANUP_BRICKS_MIN_AGE are destroyed.
        force.power
        .Select(x => x >= 1.0f)
        .DistinctUntilChanged()
        .ThrottleFrame(1)
        .Where(x => x)
        .Do(x => DestroyDetachedBricks())
        .Subscribe().AddTo(this);
        
        // Fires when power goes from zero to positive or when the builder turns off. Idle clones
        // switch to REMOVING first, so AddBricks can then reuse them only if their target is gone.
        // After that, the selected segment is rebuilt from clones if its container is not
        // attached.
        force.power
        .Select(x => x > 0.0f).DistinctUntilChanged()
        .Merge(cores.BuilderActive.Select(x => !x).DistinctUntilChanged())
        .Where(x => x)
        .Do(x => detachedContainer.GetComponentsInChildren<DetachedBrick>().Where(y => y.mode.Value == DetachedBrick.BrickMode.IDLE).ForEach(y => y.mode.Value = DetachedBrick.BrickMode.REMOVING))
        .Do(x => {
            ModelSegment segment = ModelSegment.GetCurrentSegment(rootSegment.SelectedConnector.Value);
            if (segment != null && !rootSegment.SelectedContainer.Value.Attached.Value) {
                AddBricks(segment);
            }
        })
        .Subscribe().AddTo(this);
        
        // On detach, the segment's bricks are popped off and a sweep sound plays 1.25 seconds
        // later.
        rootSegment.OnContainerDetached.Select(x => ModelSegment.GetCurrentSegment(x.transform)).Where(x => x != null)
        .Do(x => {
            RemoveBricks(x);
            Observable.Return(Unit.Default).Delay(TimeSpan.FromSeconds(1.25f))
            .Subscribe(y => {
                SoundManager.instance.playSound(SoundEvent.BUILDER_SWEEP_BRICKS);
            }).AddTo(this);
        })
        .Subscribe().AddTo(this);
        
        // On attach, clones targeting any brick of the segment are destroyed at once, so later
        // GetComponentsInChildren calls no longer see them.
        rootSegment.OnContainerAttached.Select(x => ModelSegment.GetCurrentSegment(x.transform)).Where(x => x != null)
        .SelectMany(x => GetSegmentBricks(x))
        .Do(x => {
            detachedContainer.GetComponentsInChildren<DetachedBrick>().Where(y => y.targetObject.Value == x).ForEach(y => {
                GameObject.DestroyImmediate(y.gameObject);
            });
        })
        .Subscribe().AddTo(this);
    }
    
    /// <summary>
    /// Bricks are box-collider objects with a MeshRenderer that are neither a ModelSegment nor a
    /// ConnectorContainer.
    /// </summary>
    private IEnumerable<GameObject> GetSegmentBricks(ModelSegment segment) {
        return segment.GetComponentsInChildren<BoxCollider>().AsSafeEnumerable().Where(y => y.GetComponent<ModelSegment>() == null && y.GetComponent<ConnectorContainer>() == null && y.GetComponent<MeshRenderer>() != null).Select(y => y.gameObject);
    }
    
    /// <summary>
    /// Candidates are a snapshot of the existing clones; AddBrick takes each reused one out of the
    /// set, so it serves only one brick.
    /// </summary>
    public void AddBricks(ModelSegment segment) {
        HashSet<DetachedBrick> candidates = new HashSet<DetachedBrick>(detachedContainer.GetComponentsInChildren<DetachedBrick>());
        GetSegmentBricks(segment).ForEach(obj => AddBrick(obj, candidates, segment.type.Value));
    }
    
    /// <summary>
    /// Aggregate both destroys and counts the clones. The method returns the count and unloads
    /// unused assets only when something was destroyed.
    /// </summary>
    public int DestroyDetachedBricks(float minAge = CLEANUP_BRICKS_MIN_AGE) {
        int removeAmount = detachedContainer.GetComponentsInChildren<DetachedBrick>().Where(x => x.gameObject != null && x.Age >= minAge).Select(x => x.gameObject).Aggregate(0, (acc, it) => {
            GameObject.DestroyImmediate(it);
            return acc + 1;
        });
        if (removeAmount > 0) {
            Resources.UnloadUnusedAssets();
            Debug.Log("Cleaned up " + removeAmount + " detached bricks");
        }
        return removeAmount;
    }
    
    private void AddBrick(GameObject obj, HashSet<DetachedBrick> candidates, ModelSegmentType type) {
        // Prefers the clone already targeting this brick. Next it takes a reusable one: idle or
        // targetless, with the same type and name, and, for glowing bricks, only materials from
        // the brick's original set.
        DetachedBrick found = detachedContainer.GetComponentsInChildren<DetachedBrick>().Where(x => x.targetObject.Value == obj).FirstOrDefault();
        if (found == null) {
            found = candidates.FirstOrDefault(x => (x.mode.Value == DetachedBrick.BrickMode.IDLE || x.targetObject.Value == null) && x.type == type && x.name == obj.name && (obj.GetComponent<ModelSegmentGlow>() == null || x.GetComponent<MeshRenderer>().sharedMaterials.All(y => obj.GetComponent<ModelSegmentGlow>().origMaterials.Contains(y))));
        }
        if (found == null) {
            // With no match, a fresh ADDING clone is spawned at the brick and moved onto the
            // nearer side frustum plane. It is pushed further out from the brick by its
            // world-space size times 1 to 3, then lifted to the active floor plus its size. A unit
            // cube has size √3 ≈ 1.73, so its push is 1.73 to 5.20 units.
            found = DetachedBrick.Detach(this, obj, detachedContainer, type, DetachedBrick.BrickMode.ADDING);
            found.transform.position = GetFrustrumProjectedPosition(found.transform.position);
            float bricksize = found.transform.TransformVector(found.boxCollider.size).magnitude;
            found.transform.position += (found.transform.position - obj.transform.position).normalized * bricksize * (1 + UnityEngine.Random.value * OFFSCREEN_ADDITIONAL_OFFSET_RANDOM_SCALE);
            found.transform.rotation = Quaternion.Slerp(found.transform.rotation, UnityEngine.Random.rotationUniform, NEW_BRICK_RANDOMNESS_RATIO);
            found.transform.position = new Vector3(
                found.transform.position.x, 
                ActiveFloor.transform.position.y + bricksize, 
                found.transform.position.z
            );
        } else {
            found.mode.Value = DetachedBrick.BrickMode.ADDING;
            found.targetObject.Value = obj;
            candidates.Remove(found);
        }
    }
    
    public void RemoveBricks(ModelSegment segment) {
        // The root test runs before the bricks are removed; for the root, Model is cleared
        // afterwards.
        bool isRoot = segment == segment.Root;
        PlayDecomposeSound();
        GetSegmentBricks(segment).ForEach(obj => RemoveBrick(obj, segment.type.Value));
        if (isRoot) {
            segment.Model.Value = null;
        }
    }
    
    /// <summary>
    /// Heads horizontally toward the nearer side plane, with the Z part capped at 0 in
    /// Camera.main's local space. For an unrotated camera, an offset of (3, 2, 5) becomes (3, 0, 5)
    /// after the mask and (3, 0, 0) after the cap.
    /// </summary>
    public Vector3 GetRemovalVector(Vector3 position) {
        Vector3 proposeVector = GetFrustrumProjectedPosition(position) - position;
        proposeVector.Scale(DetachedBrick.AXIS_MASK);
        proposeVector = Camera.main.transform.InverseTransformVector(proposeVector);
        proposeVector = Camera.main.transform.TransformVector(new Vector3(proposeVector.x, proposeVector.y, Mathf.Min(0f, proposeVector.z)));
        return proposeVector;
    }
    
    /// <summary>
    /// Unity planes satisfy normal·x + distance = 0, so -normal*distance lies on each plane. The
    /// position is projected onto the left and right planes and the closer result is returned.
    /// </summary>
    public Vector3 GetFrustrumProjectedPosition(Vector3 position) {
        Plane leftPlane = CameraPlanes[0];
        Vector3 leftTravelPoint = Math3D.ProjectPointOnPlane(leftPlane.normal, -leftPlane.normal * leftPlane.distance, position);
        Vector3 leftTravelVector = leftTravelPoint - position;
        Plane rightPlane = CameraPlanes[1];
        Vector3 rightTravelPoint = Math3D.ProjectPointOnPlane(rightPlane.normal, -rightPlane.normal * rightPlane.distance, position);
        Vector3 rightTravelVector = rightTravelPoint - position;
        Vector3 proposeTravelPoint = leftTravelVector.sqrMagnitude < rightTravelVector.sqrMagnitude ? leftTravelPoint : rightTravelPoint;
        return proposeTravelPoint;
    }
    
    private void RemoveBrick(GameObject obj, ModelSegmentType type) {
        obj.GetComponentsInChildren<ModelSegmentGlow>().ForEach(y => {
            y.Alpha = 1f;
            y.Glow = 0f;
        });
        // The clone starts IDLE with obj as its target; FixedUpdate adds no force until the
        // reactive chain turns it REMOVING.
        GameObject detached = DetachedBrick.Detach(this, obj, detachedContainer, type, DetachedBrick.BrickMode.IDLE).gameObject;
        Transform oldParent = obj.transform.parent;
        Vector3 alignPivot = detached.transform.TransformVector(Vector3.down);
        Vector3 downPivot = (detached.transform.position - oldParent.position).normalized;
        // Gives the brick's down axis, flipped to the side facing away from the old parent, or
        // zero if that axis is perpendicular to the parent offset. The pop sums it with the
        // away-from-parent direction, random noise and the camera push.
        Vector3 projectedPlanePivot = (alignPivot * Vector3.Dot(downPivot, alignPivot)).normalized;
        Rigidbody body = detached.GetComponent<Rigidbody>();
        body.AddForce(projectedPlanePivot * POP_VELOCITY_ALIGNED + downPivot * POP_VELOCITY_DIRECTED + UnityEngine.Random.insideUnitSphere * POP_VELOCITY_RANDOM + Camera.transform.TransformVector(POP_VELOCITY_CAMERA), ForceMode.VelocityChange);
    }
    
    public void PlayDecomposeSound(Vector3? atPoint = null) {
        if (soundFxDecomposeAudioClips != null && soundFxDecomposeAudioClips.Length > 0) {
            // Picks a random clip and plays it at atPoint, or at this object when none is given,
            // with a random volume between the two limits.
            AudioSource.PlayClipAtPoint(soundFxDecomposeAudioClips[UnityEngine.Random.Range(0, soundFxDecomposeAudioClips.Length)], atPoint != null ? atPoint.Value : transform.position, Mathf.Lerp(soundFxDecomposeVolumeLow, soundFxDecomposeVolumeHigh, UnityEngine.Random.value));
        }
    }
    
    public void PlayBrickSound(Vector3 point, float volumeRatio = 1f, float? randomOverride = null) {
            // Loudness is a random r times a lerp between the collide volume limits by
            // (r2*volumeRatio)^exp, where r and r2 are separate draws unless randomOverride sets
            // both. With override 0.5, ratio 1 and exp 2, the lerp at 0.25 gives 0.02375, and
            // times 0.5 about 0.0119. A sound quieter than one already played this frame is
            // skipped.
            float randomAmt = (randomOverride == null ? UnityEngine.Random.value : randomOverride.Value) * Mathf.Lerp(soundFxCollideVolumeLow, soundFxCollideVolumeHigh, Mathf.Clamp01(Mathf.Pow((randomOverride == null ? UnityEngine.Random.value : randomOverride.Value) * volumeRatio, soundFxCollideVolumeExp)));
            if ((_brickSoundThisFrame ?? 0f) > randomAmt) {
                return;
            }
            AudioClip clip = soundFxCollideAudioClips[UnityEngine.Random.Range(0, soundFxCollideAudioClips.Length)];
            AudioSource.PlayClipAtPoint(clip, point, randomAmt);
            _brickSoundThisFrame = randomAmt;
    }
}
