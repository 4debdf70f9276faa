/*
 * Turns a touch drag into rotation of this object's transform, as if the finger were grabbing a
 * globe centred on it. On touch down, the touch point is placed on a sphere around the object:
 * either a sphere fitted to a hit on a ModelSegment model, or one projected from the screen. Later
 * touch points are cast onto a sphere of the current globe radius. The rotation between the start
 * and current directions from the centre, multiplied up when the finger lies outside the sphere,
 * gives a target rotation. A fixed-update loop eases the transform toward that target through a
 * filtered velocity that keeps coasting after release. Every stream is a lazily built read-only
 * reactive property chained through the others, and a SphereCollider added to this GameObject is
 * resized and enabled only around its own raycasts.
 */
using LinqTools;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

/// <summary>
/// Only one instance is allowed per GameObject, because the component adds and owns a single
/// SphereCollider on that GameObject.
/// </summary>
[DisallowMultipleComponent]
public class TouchGlobeRotation : ReactiveTouch
{
	public BoolReactiveProperty RotateDuringMultitouch = new BoolReactiveProperty(false);
	
	public BoolReactiveProperty AllowRotation = new BoolReactiveProperty(true);
	
	public FloatReactiveProperty MinimumGlobeRadius = new FloatReactiveProperty(0.25f);
	
	public FloatReactiveProperty RotationScale = new FloatReactiveProperty(1.0f);
	
	/// <summary>
	/// Per-fixed-step rotation in local space. It is reset to identity at each new track start and
	/// decays toward identity once there is no target.
	/// </summary>
	private readonly QuaternionReactiveProperty RotationVelocity = new QuaternionReactiveProperty(Quaternion.identity);

	private const float ORBIT_FILTER_ALPHA = 0.85f;
	
	private const float ORBIT_VELOCITY_FILTER_ALPHA = 0.2f;
	
	private const float ORBIT_Z_FILTER_ALPHA = 0.6f;

	public bool checkDisabledColliders = false;

	/// <summary>
	/// Holds each child collider's original enabled flag, so the flags can be restored after they
	/// are forced on for the start raycast.
	/// </summary>
	private Dictionary<Collider, bool> _colliderEnabledCache;
	
	/// <summary>
	/// Created on first need by GlobeRadius or TrackStartPosition and destroyed in OnDestroy. It
	/// stays disabled except during this class's own raycasts, so it never blocks other physics
	/// queries.
	/// </summary>
	private SphereCollider _trackCollider;
	
	public Camera m_camera;
	
	public IReadOnlyReactiveProperty<bool> RotationAllowed { get {
			// True only when AllowRotation is set and either no multitouch is under way or
			// RotateDuringMultitouch permits it.
			return _rotationAllowed ?? (_rotationAllowed = this.AllowRotation.CombineLatest(this.MultiTouching.CombineLatest(this.RotateDuringMultitouch, (mt, allow) => !mt || allow), (explicitallow, mtallow) => explicitallow && mtallow).ToReadOnlyReactiveProperty());
		} }
	
	private IReadOnlyReactiveProperty<bool> _rotationAllowed;
	
	public IReadOnlyReactiveProperty<float?> TrackingRadius { get {
			// The start radius while any touch is active, otherwise null, so GlobeRadius falls
			// back to the minimum radius between drags.
			return _TrackingRadius ?? (_TrackingRadius = this.AnyActive.CombineLatest(this.TrackStartRadius, (active, radius) => active ? radius : (float?)null).ToReadOnlyReactiveProperty());
		} }
	
	private IReadOnlyReactiveProperty<float?> _TrackingRadius;
	
	public IReadOnlyReactiveProperty<bool> Tracking { get {
			return _Tracking ?? (_Tracking = this.TrackingRadius.Select(x => x.HasValue).ToReadOnlyReactiveProperty());
		} }
	
	private IReadOnlyReactiveProperty<bool> _Tracking;
	
	public IReadOnlyReactiveProperty<Vector3?> TrackStartPosition { get {
			// Emits a world point only for positions reported while AnyDown is true. CombineLatest
			// also recomputes the point when either radius changes, but both radii only update
			// while no touch is active.
			return _TrackStartPosition ?? (_TrackStartPosition = this.AnyDown.CombineLatest(this.CurrentPosition, (down, pos) => down ? pos : (Vector2?)null)
				.Where(x => x.HasValue)
				.Select(x => x.Value)
				.CombineLatest(Observable.CombineLatest(new UniRx.IObservable<float>[] { this.WorldMinimumGlobeRadius, this.WorldScreenGlobeRadius }), (pt, radii) => {
					
					// Touches over UI produce null, so no start point, normal or rotation is set.
					if (IsOverUIElement(pt, inclusiveUI, includeUI, null))
						return (Vector3?)null;
					
					var nearplane = Camera.ScreenPointToRay(pt);
					
					//Optimization: Use a dynamically resized collider instead of individual raycasts
					if (_trackCollider == null)
						_trackCollider = gameObject.AddComponent<SphereCollider>();
					
					// InverseTransformVector converts the world radius into collider-local units,
					// so a scaled transform still gets a sphere of the intended world size.
					_trackCollider.radius = transform.InverseTransformVector(Vector3.up * radii[0]).magnitude;
					_trackCollider.enabled = true;
					
					if (checkDisabledColliders) {
						
						// Gathers the colliders on child objects that have a MeshFilter. They are
						// temporarily enabled so the model can be hit even when its colliders are
						// switched off.
						var colls = this.GetComponentsInChildren<MeshFilter>().AsSafeEnumerable().Select(y => y.GetComponent<Collider>()).Where(y => y != null).ToArray();
						
						if (_colliderEnabledCache == null) {
							
							_colliderEnabledCache = colls.AsSafeEnumerable()
								.ToDictionary(y => y, y => y.enabled);
							
						} else {
							
							_colliderEnabledCache.Clear();
							colls.ToList().ForEach(y => _colliderEnabledCache.Add(y, y.enabled));

						}
						
						colls.ToList().ForEach(y => y.enabled = true);
						
					}
					
					RaycastHit hit1;
					
					// Counts as a model hit only if the first hit has a ModelSegment among the
					// ancestors returned by TransformAncestry.GetAncestors, or is the tracking
					// sphere itself.
					var hitmodel = Physics.Raycast (nearplane, out hit1)
							&& (TransformAncestry.GetAncestors(hit1.transform).FirstOrDefault(y => (bool)y.GetComponent<ModelSegment>()) != null
								|| hit1.transform == _trackCollider.transform);
					
					// Restores the exact enabled states recorded before the raycast.
					if (checkDisabledColliders)
						_colliderEnabledCache.ToList().ForEach(y => y.Key.enabled = y.Value);
					
					//Don't resize the collider to globe radius unless we are hitting it
					if (hitmodel) {
						
						// Grows or shrinks the sphere so that its surface passes through the hit
						// point. For example, a hit 3 units from the centre gives a world radius
						// of 3.
						_trackCollider.radius = transform.InverseTransformVector(Vector3.up * Vector3.Distance(hit1.point, transform.position)).magnitude;
						
						RaycastHit hit;
						// The cast is limited to the model hit distance, so the model point wins
						// if the sphere is not reached first.
						if (_trackCollider.Raycast(nearplane, out hit, hit1.distance)) {
							
							_trackCollider.enabled = false;
							
							return (Vector3?)hit.point;
							
						} else {
							
							_trackCollider.enabled = false;
							
							return (Vector3?)hit1.point;
						}
						
					} else {
						
						//Project plane through surface of globe
						var distanceFromCenter = Vector3.Distance (transform.position,
						                                          nearplane.GetPoint(Vector3.Distance(Camera.transform.position, transform.position)));
						
						// The ratio of the point's offset from the centre, measured at the globe's
						// depth, to the screen radius. Multiplying back by radii[1] below leaves
						// distanceFromCenter times RotationScale, floored at the minimum. For
						// example, an offset of 2 with scale 1 and minimum 0.5 gives radius 2.
						var rval = (distanceFromCenter / radii[1]);
						
						_trackCollider.radius = transform.InverseTransformVector(Mathf.Max(radii[0], rval * RotationScale.Value * radii[1])  * Vector3.up ).magnitude;
						
						//This is necessary since unity will ignore detection where the ray originates inside of the sphere
						nearplane = new Ray(nearplane.origin - nearplane.direction*radii[1], nearplane.direction);
						
						RaycastHit hit2;
						if (_trackCollider.Raycast(nearplane, out hit2, float.MaxValue)) {
							
							_trackCollider.enabled = false;
							
							return (Vector3?)hit2.point;
							
						} else {
							
							_trackCollider.enabled = false;
							
							// A null start leaves the normal, radius and rotation null, so
							// TrackCurrentRotation stays null for this touch.
							return (Vector3?)null; //This shouldn't happen
						}
					}

				}).ToReadOnlyReactiveProperty());
		} }
	
	private IReadOnlyReactiveProperty<Vector3?> _TrackStartPosition;
	
	public IReadOnlyReactiveProperty<Vector3?> TrackStartNormal { get {
			return _TrackStartNormal ?? (_TrackStartNormal = this.TrackStartPosition.Select(x => x.HasValue ? (Vector3?)(x.Value - this.transform.position).normalized : null).ToReadOnlyReactiveProperty());
		} }
	
	private IReadOnlyReactiveProperty<Vector3?> _TrackStartNormal;
	
	public IReadOnlyReactiveProperty<float?> TrackStartRadius { get {
			return _TrackStartRadius ?? (_TrackStartRadius = this.TrackStartPosition.Select(x => x.HasValue ? (float?)Vector3.Distance(x.Value, this.transform.position) : null).ToReadOnlyReactiveProperty());
		} }
	
	private IReadOnlyReactiveProperty<float?> _TrackStartRadius;
	
	public IReadOnlyReactiveProperty<Quaternion?> TrackStartRotation { get {
			return _TrackStartRotation ?? (_TrackStartRotation = this.TrackStartPosition.Select(x => x.HasValue ? (Quaternion?)this.transform.rotation : null).ToReadOnlyReactiveProperty());
		} }
	
	private IReadOnlyReactiveProperty<Quaternion?> _TrackStartRotation;
		
	public IReadOnlyReactiveProperty<Vector3?> TrackCurrentPosition { get {
			
			// A position passes only while a touch is active, rotation is allowed and
			// SkipCurrentClick is false; otherwise the stream yields null.
			return _TrackCurrentPosition ?? (_TrackCurrentPosition = (this.AnyActive.CombineLatest(this.CurrentPosition, (active, pos) => active && pos.HasValue ? pos : (Vector2?)null)
			                                                          .CombineLatest(this.RotationAllowed.CombineLatest(this.SkipCurrentClick, (allowed, skip) => allowed && !skip), (pos, allowed) => pos.HasValue && allowed ? (Vector2?)pos.Value : (Vector2?)null)
									                                  .Select(x => {
										
										if (x.HasValue) {
											
											var ray = Camera.ScreenPointToRay(x.Value);
											
											//Don't force collision with second pass of the model parts unless the globe is centered 
											ray = new Ray(ray.origin - ray.direction*this.WorldScreenGlobeRadius.Value, ray.direction);
											
											RaycastHit hitmodel;
											
											if (_trackCollider != null) {
												
												_trackCollider.enabled = true;
												var modelhitbool = _trackCollider.Raycast(ray, out hitmodel, float.MaxValue);
												_trackCollider.enabled = false;
												
												if (modelhitbool) {
													
													return (Vector3?)hitmodel.point;
													
												}
											}

											{
												
												var m = this.transform.position - ray.origin;
												
												// d is the tangent length from the shifted ray
												// origin to a sphere of GlobeRadius. The fallback
												// point is taken at that distance along the ray, for
												// when the collider is missing or not hit.
												var d = Mathf.Sqrt(Vector3.Dot(m, m) - this.GlobeRadius.Value * this.GlobeRadius.Value);
												var p = ray.GetPoint(d);
												
												return (Vector3?)p;
											}
										}
										
										return null;
									})).ToReadOnlyReactiveProperty());
		} }
	
	private IReadOnlyReactiveProperty<Vector3?> _TrackCurrentPosition;
	
	public IReadOnlyReactiveProperty<Vector3?> TrackCurrentNormal { get {
			return _TrackCurrentNormal ?? (_TrackCurrentNormal = TrackCurrentPosition.Select(x => x.HasValue ? (Vector3?)(x.Value - this.transform.position).normalized : null).ToReadOnlyReactiveProperty());
		} }
	
	private IReadOnlyReactiveProperty<Vector3?> _TrackCurrentNormal;
	
	public IReadOnlyReactiveProperty<Quaternion?> TrackCurrentRotation { get {
			return _TrackCurrentRotation ?? (_TrackCurrentRotation = this.TrackStartNormal.CombineLatest(this.TrackCurrentNormal, (start, cur) =>
				(start.HasValue && cur.HasValue ? (Quaternion?)Quaternion.FromToRotation(start.Value, cur.Value) : (Quaternion?)null))
				.CombineLatest(TrackCurrentScale, (rot, scale) =>
					{
						if (!rot.HasValue || !scale.HasValue)
							return (Quaternion?)null;
						
						// The rotation is applied scale times, with the last pass fractional.
						// Unity's Slerp clamps t to 1, so for a scale of 2.5 the passes use t =
						// 2.5, 1.5 and 0.5, giving rot·rot·half-rot.
						var applications = scale.Value;
						
						var rval = Quaternion.identity;
						for (;applications > 0.0f; applications--)
							rval *= Quaternion.Slerp(Quaternion.identity, rot.Value, applications);
						
						return (Quaternion?)rval;
					}
			).ToReadOnlyReactiveProperty());
		} }
	
	private IReadOnlyReactiveProperty<Quaternion?> _TrackCurrentRotation;
	
	public IReadOnlyReactiveProperty<Quaternion?> TrackTargetRotation { get {
			// The world-space delta from start to current normal is applied on top of the rotation
			// captured at touch start. This makes the target absolute rather than cumulative per
			// frame.
			return _TrackTargetRotation ?? (_TrackTargetRotation = this.TrackStartRotation.CombineLatest(this.TrackCurrentRotation, (start, cur) =>
				start.HasValue ? (cur.HasValue ? (Quaternion?)(cur.Value*start.Value) : (Quaternion?)null) : (Quaternion?)null
		).ToReadOnlyReactiveProperty());
		} }
	
	private IReadOnlyReactiveProperty<Quaternion?> _TrackTargetRotation;
	
	public IReadOnlyReactiveProperty<float?> TrackCurrentScale { get {
			// Polled each frame. Yields max(1, finger distance / globe radius), so a point 3 units
			// out on a 1.5 radius sphere gives 2. It yields null when not tracking or when the
			// radius is zero, which avoids a division by zero.
			return _TrackCurrentScale ?? (_TrackCurrentScale = this.ObserveEveryValueChanged(x => (!Tracking.Value || GlobeRadius.Value == 0f) ? (float?)null : Mathf.Max(1.0f, Vector3.Distance(TrackCurrentPosition.Value ?? this.transform.position, this.transform.position) / GlobeRadius.Value)).ToReadOnlyReactiveProperty());
		} }
	
	private IReadOnlyReactiveProperty<float?> _TrackCurrentScale;
	
	public IReadOnlyReactiveProperty<float> WorldMinimumGlobeRadius { get {
			return _WorldMinimumGlobeRadius ?? (_WorldMinimumGlobeRadius = this.ObserveEveryValueChanged((x) =>
			{
				//measure from perspective of spcaecraft
				var distance = Vector3.Distance(this.transform.position, Camera.transform.position);
				
				// The minimum radius in pixels scales with the average screen side. For example,
				// 1920x1080 with MinimumGlobeRadius 0.25 gives (3000)·0.25·0.25 = 187.5 pixels.
				var diameter = (Camera.pixelWidth + Camera.pixelHeight) * 0.25f * this.MinimumGlobeRadius.Value;
				
				var screenpt = Camera.WorldToScreenPoint(this.transform.position);
				
				var nearplane = Camera.ScreenPointToRay( screenpt + Vector3.up*diameter );
				
				// Converts the pixel offset to world units at the globe's depth by measuring from
				// the centre to the offset ray at the camera-to-centre distance. The Where filter
				// freezes the value while a touch is active.
				return Vector3.Distance(this.transform.position, nearplane.GetPoint(distance));
			}).Where(x => !this.AnyActive.Value).ToReadOnlyReactiveProperty());
		} }
	
	private IReadOnlyReactiveProperty<float> _WorldMinimumGlobeRadius;
	
	public IReadOnlyReactiveProperty<float> WorldScreenGlobeRadius { get {
			return _WorldScreenGlobeRadius ?? (_WorldScreenGlobeRadius = this.ObserveEveryValueChanged((x) =>
			{
				//measure from perspective of spcaecraft
				var distance = Vector3.Distance(this.transform.position, Camera.transform.position);
				
				// Half the larger screen side, for example 960 pixels on 1920x1080, converted to
				// world units in the same way as the minimum radius.
				var diameter = Mathf.Max(Camera.pixelWidth, Camera.pixelHeight) * 0.5f;
				
				var screenpt = Camera.WorldToScreenPoint(this.transform.position);
				
				var nearplane = Camera.ScreenPointToRay( screenpt + Vector3.up*diameter );
				
				return Vector3.Distance(this.transform.position, nearplane.GetPoint(distance));
			}).Where(x => !this.AnyActive.Value).ToReadOnlyReactiveProperty());
		} }
	
	private IReadOnlyReactiveProperty<float> _WorldScreenGlobeRadius;
	
	public IReadOnlyReactiveProperty<float> GlobeRadius { get {
			// The tracking radius overrides the minimum only when it is larger. The Do step keeps
			// the collider radius in sync, which is why AwakeReactive subscribes to this property.
			return _GlobeRadius ?? (_GlobeRadius = this.WorldMinimumGlobeRadius.CombineLatest(TrackingRadius, (min, track) => Mathf.Max(min, track ?? min)).Do (radius => {
					if (_trackCollider == null) {
						_trackCollider = gameObject.AddComponent<SphereCollider>();
						_trackCollider.enabled = false;
					}
					_trackCollider.radius = transform.InverseTransformVector(Vector3.up * radius).magnitude;
				}).ToReadOnlyReactiveProperty());
		} }
	
	private IReadOnlyReactiveProperty<float> _GlobeRadius;
	
	protected Camera Camera { get {
			return m_camera != null ? m_camera : Camera.main;
		} }

	protected override void AwakeReactive ()
	{
		base.AwakeReactive ();
		
		// Subscribing forces the GlobeRadius chain, and its collider-resizing side effect, to run
		// even when nothing else observes it.
		this.GlobeRadius.Subscribe().AddTo(this);
		
		// Clears any leftover coasting from the previous drag as soon as a new start point is
		// computed.
		this.TrackStartPosition.Subscribe(x => RotationVelocity.Value = Quaternion.identity).AddTo(this);
	}
	
	protected override void StartReactive() {
		
		base.StartReactive();

		Observable.EveryFixedUpdate().Select(x => this.TrackTargetRotation.Value).Subscribe(x => {
			
			// Takes 20% of the remaining local-space rotation to the target each fixed step. With
			// no target it uses identity, so the velocity decays.
			var cur = x.HasValue ? Quaternion.Slerp(Quaternion.identity, Quaternion.Inverse(this.transform.rotation) * x.Value, TouchGlobeRotation.ORBIT_VELOCITY_FILTER_ALPHA) : Quaternion.identity;	//Converge to small rotational velocity
			var prev = this.RotationVelocity.Value;
			// Keeps 85% of the previous velocity and blends in 15% of the new step. After release,
			// this leaves a spin that fades over successive steps.
			this.RotationVelocity.Value = Quaternion.Slerp(cur, prev, TouchGlobeRotation.ORBIT_FILTER_ALPHA);																	//Filter values
			this.transform.rotation = this.transform.rotation * Quaternion.Slerp(Quaternion.identity, this.RotationVelocity.Value, RotationScale.Value);
			
		}).AddTo(this);
		
	}
	
	private void OnDestroy() {
		
		// Removes the collider this component added, so it does not outlive the component.
		if (_trackCollider != null)
			UnityEngine.Object.Destroy (_trackCollider);
	}

}
