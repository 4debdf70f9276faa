/*
 * Deletes the selected garage ship when the user holds the force-delete button until the force
 * controller's fake power reaches 1. Holding the button feeds a fake force at the button's centre
 * and shakes a transform as power grows. At full power the selected ship is hidden and replaced by
 * a physics clone whose pieces scatter. Each piece is destroyed once it leaves the camera view,
 * and the whole clone goes when no pieces remain. The neighbouring ship is selected. After 1.5 s
 * the deletion is committed through the garage HUD's delete panel, and after 3 s the arrows and
 * ship glow are restored. Glow is limited to the currently selected ship.
 */
using System;
using MoreLinq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using UnityEngine.EventSystems;

using LinqTools;

public class GarageForceDelete : MonoBehaviour 
{
    public GarageHUD m_garageHUD;
    public Transform m_shakeTransform;

    public ForceController m_forceController;
    public Button m_forceDeleteButton;
    public Transform m_shipContainer;
    public SnapScrollList m_shipList;

    public readonly BoolReactiveProperty DeleteShipAllowed = new BoolReactiveProperty(true);

	// Use this for initialization
	void Start () 
	{
        StartReactive();
	}
    
    protected virtual void StartReactive()
    {
        // On press, the force position is set to the world-space centre of the button's rect, and
        // power is seeded just above zero.
        m_forceDeleteButton.OnPointerDownAsObservable().Select(x => m_forceDeleteButton.transform.TransformPoint(((RectTransform) m_forceDeleteButton.transform).rect.center)).Subscribe(x =>
        {
            m_forceController.FakeForcePosition.Value = x;
            m_forceController.fakePower.Value = 0.01f;
        }).AddTo(this);

        // The force is active only while the button is held and deleting is allowed. Release, or
        // power first reaching 1, drops the held state to false. Nothing is emitted until the
        // button has been pressed once.
        Observable.CombineLatest(
            m_forceDeleteButton.OnPointerDownAsObservable().Select(x => true).Merge<bool>(m_forceDeleteButton.OnPointerUpAsObservable().Select(x => false)).Merge(from complete in m_forceController.fakePower.Select(power => power >= 1f).DistinctUntilChanged() where complete select false),
            DeleteShipAllowed,
            (l, r) => l && r
        ).Subscribe(x =>
        {
            m_forceController.FakeForceActive.Value = x;
        }).AddTo(this);

        // DistinctUntilChanged means one deletion per time power crosses 1; power must fall below
        // 1 and rise again before another deletion fires.
        m_forceController.fakePower.Select(x => x >= 1f).DistinctUntilChanged().Where(x => x).Subscribe(x => {

            DeleteShip();
        }).AddTo(this);
        float shipShakePower = 0.015f;
        // Shake grows with the square of power: at power 0.5 the noise is scaled by 0.25 × 0.015 =
        // 0.00375. The noise is sampled only when power changes.
        m_forceController.fakePower.Select(x => x * x).Select(x => x * shipShakePower * SineFakeSmoothNoise.SineFakeSmoothNoise3d((Time.time * 12f) + (7.5f * x), 12345)).DistinctUntilChanged().Subscribe(x => {
            
            m_shakeTransform.localPosition = x;
        }).AddTo(this);

        // Glow is refreshed only after the selected index has stayed unchanged for one second.
        m_shipList.CurrentItemIndex.DistinctUntilChanged().Throttle(TimeSpan.FromSeconds(1)).Subscribe(x => RefreshGlow()).AddTo(this);
    }

    public void DeleteShip()
    {
        m_forceDeleteButton.animator.SetTrigger("Pressed");

        var targetIndex = m_shipList.CurrentItemIndex.Value;
        // The container's first child is skipped, so ship i of the list is child i + 1;
        // FirstOrDefault yields null past the end.
        var target = m_shipContainer.transform.Cast<Transform>().Skip(targetIndex + 1).Take(1).Select(x => x.gameObject).FirstOrDefault();

        target.GetComponentsInChildren<ModelSegmentGlow>().ForEach(x =>
        {
            x.Glow = 0f;
            Destroy(x);
        });
        Destroy(target.GetComponentInChildren<ModelSegmentGlowTracker>());

        var clone = Instantiate(target, target.transform.position, target.transform.rotation) as GameObject;
        // This sets global gravity, affecting every rigidbody in the scene, not only the pieces.
        Physics.gravity = Vector3.down * 2f;

        var meshRenderers = clone.GetComponentsInChildren<MeshRenderer>();

        var constantForces = meshRenderers.Select(renderer =>
        {
            var boxCollider = renderer.gameObject.AddComponent<BoxCollider>();
            var rigidbody = boxCollider.gameObject.AddComponent<Rigidbody>();
            // Each piece is pushed by force 40 away from a point just below the clone's centre,
            // with radius 50.
            rigidbody.AddExplosionForce(40, clone.transform.position + Vector3.down * 0.025f, 50);
            var constantForce = boxCollider.gameObject.AddComponent<ConstantForce>();
            return constantForce;
        }).ToArray();

        var startTime = Time.time;
        // The frustum is captured once, so later camera movement does not change when pieces count
        // as off-screen.
        var planes = GeometryUtility.CalculateFrustumPlanes(Camera.main);

        constantForces
            .ToObservable()
            .SelectMany(force =>
            {
                var collider = force.GetComponent<Collider>();
                return
                    Observable.EveryUpdate()
                        .Do(x =>
                        {
                            // The push ramps quadratically to 20 over five seconds, e.g. 2.5 s
                            // gives 20 × 0.25 = 5. It points horizontally away from the clone
                            // centre, and its z component is clamped so it never points toward
                            // positive z.
                            var factor = 20f*Mathf.Pow(Mathf.Clamp01((Time.time - startTime)/5), 2);
                            var direction = force.transform.position - clone.transform.position;
                            direction.y = 0;
                            direction.z = Mathf.Min(direction.z, 0);
                            force.force = factor * direction.normalized;
                        })
                        .TakeWhile(x => GeometryUtility.TestPlanesAABB(planes, collider.bounds))
                        .LastOrDefault()
                        .Do(x => Destroy(force.gameObject));
            })
            .LastOrDefault()
            .Subscribe(x => Destroy(clone))
            .AddTo(this);

        int s_frameCollisions = 0;

        constantForces
            .ToObservable()
            .SelectMany(x => x.OnCollisionEnterAsObservable())
            .Subscribe(collision =>
            {
                ModelPhysics.s_frameCollisions++;

                // Sounds are skipped for contact-less collisions and when this frame's collision
                // counter is over the limit. They are also skipped when the other body has a
                // Rigidbody and an instance ID not below this component's transform.
                if (s_frameCollisions > ModelPhysics.MAX_FRAME_COLLISIONS || collision.contacts.Length == 0 || (collision.collider.gameObject.GetComponent<Rigidbody>() != null && collision.collider.transform.GetInstanceID() >= transform.GetInstanceID()))
                    return;

                // Impacts slower than about 0.32 units per second are silent.
                if (collision.relativeVelocity.sqrMagnitude < 0.1f)
                    return;

                var audioSource = SoundManager.instance.playRandomSound(SoundEvent.BRICK_COLLISION);
                // Volume and pitch are each randomised within 0.75 to 1.25.
                audioSource.volume = UnityEngine.Random.value * 0.5f + 0.75f;
                audioSource.pitch = UnityEngine.Random.value * 0.5f + 0.75f;
            }).AddTo(clone);

        // The counter checked above is reset at the end of every frame while the clone exists.
        Observable.EveryEndOfFrame()
            .Subscribe(x => s_frameCollisions = 0).AddTo(clone);

        Observable.Return(Unit.Default)
            .Delay(TimeSpan.FromSeconds(1.25f))
            .Subscribe(x =>
            {
                SoundManager.instance.playSound(SoundEvent.BUILDER_SWEEP_BRICKS);
            }).AddTo(clone);

        m_garageHUD.showArrows = false;
        target.SetActive(false);

        // The specification list still contains the ship here. A non-first ship hands selection to
        // its left neighbour; the first ship hands it to index 1 if another exists. With one ship,
        // nextShip stays null.
        ModelSpecification nextShip = null;
        if (GameStateManager.instance.specificationsManager.userModelSpecifications.Count > 0)
        {
            if (targetIndex > 0)
            {
                m_garageHUD.LeftClicked();
                nextShip = GameStateManager.instance.specificationsManager.userModelSpecifications[targetIndex - 1];
            }
            else if (GameStateManager.instance.specificationsManager.userModelSpecifications.Count > 1)
            {
                m_garageHUD.RightClicked();
                nextShip = GameStateManager.instance.specificationsManager.userModelSpecifications[targetIndex + 1];
            }
        }

        // Every ship takes the deleted ship's rotation.
        m_shipContainer.transform.Cast<Transform>().ForEach(x =>
        {
            x.localRotation = target.transform.localRotation;
        });
        
        Observable.Return(Unit.Default)
            .Delay(TimeSpan.FromSeconds(1.5f))
            .Subscribe(x =>
            {
                // The index is captured at deletion time, and Delete runs with no frame delay.
                m_garageHUD._deleteHud.indexToRemove = targetIndex;
                m_garageHUD._deleteHud.Delete(true, nextShip);
            }).AddTo(this);

        Observable.Return(Unit.Default)
            .Delay(TimeSpan.FromSeconds(3))
            .Subscribe(x =>
            {
                m_garageHUD.showArrows = true;
                RefreshGlow();
            }).AddTo(this);
    }

    private void RefreshGlow()
    {
        var target = m_shipContainer.transform.Cast<Transform>().Skip(m_shipList.CurrentItemIndex.Value + 1).FirstOrDefault();

        m_shipContainer.GetComponentsInChildren<ModelSegmentGlow>().ForEach(x =>
        {
            // A glow stays allowed only if the selected ship's transform is among its ancestors.
            x.allowGlow = x.transform.GetAncestors().Any(y => y == target);
        });
    }
}
