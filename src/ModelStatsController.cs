/*
 * Builds the UI power bars that show a model's speed, steering, firepower and size. Each BarSpec
 * creates its bar and subscribes it to the ModelSpecification reactive property. Every new
 * specification is turned into a stat, divided by the bar's maximum and clamped to 0..1. Bars are
 * built in Awake only when GameStateManager has no current mission. Otherwise barSpecList stays
 * null, and the lookup methods return nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using LinqTools;
using MoreLinq;
using UniRx;

public class ModelStatsController : MonoBehaviour {
	const float MAX_STAT = 20f;
	public const float MAX_SIZE = 20f;
	public const float MAX_SPEED = 20f;
	public const float MAX_STEERING = 20f;
	public const float MAX_FIREPOWER = 20f;
	public const int NUMBER_OF_PIECES_DEFAULT = 10;
	public Transform m_barContainer = null;
	public bool m_showSpeed = true;
	public bool m_showSteering = true;
	public bool m_showFirePower = true;
	public bool m_showSize = false;
	public PowerBar.DisplayMode m_displayMode = PowerBar.DisplayMode.ValueDisplay;
	public bool m_centerText = false;

	public float m_animationDuration = 0.4f;

	// Sim Test Settings
	public bool m_randomDefaults = false;

	public ReactiveProperty<ModelSpecification> ModelSpecification =
		new ReactiveProperty<ModelSpecification>();

	public class BarSpec
	{
		/// <summary>
		/// Turns a specification into the raw stat. It is applied only to non-null specifications.
		/// </summary>
		readonly System.Func<ModelSpecification, float> ValueAccessor;

		public string LabelText;
		public float DefaultValue;
		public int NumberOfPieces = NUMBER_OF_PIECES_DEFAULT; // single bar has 10 parts
		public float MaxValue = MAX_STAT;
		public PowerBar.DisplayMode DisplayMode = PowerBar.DisplayMode.ValueDisplay;
		/// <summary>
		/// Used only in ThresholdDisplay mode, as a fraction of MaxValue: Threshold 10 with
		/// MaxValue 20 locks at 0.5.
		/// </summary>
		public int Threshold;
		public bool CenterText;
		public bool Show = true;
		public PowerBar.RelatedTo RelatedTo;

		public BarSpec(System.Func<ModelSpecification, float> accessor)
		{
			ValueAccessor = accessor;
		}

		/// <summary>
		/// Stays null until Init runs, and it runs only for bars that are shown.
		/// </summary>
		public PowerBar PowerBar { get; set; }

		public PowerBar Init(ModelStatsController controller)
		{
			var barContainer = controller.m_barContainer != null ?
				controller.m_barContainer :
				controller.transform;
			// Each bar gets its own RectTransform holder under the container, or under the
			// controller itself when no container is set.
			var barObject = new GameObject().AddComponent<RectTransform>();
			barObject.SetParent(barContainer, false);
		    barObject.name = "Power Bar: " + LabelText;

			PowerBar = PowerBar.InstantiateBar(
				barPieces : NumberOfPieces,
				barText : LabelText ?? string.Empty,
				lockThreshold : DisplayMode == PowerBar.DisplayMode.ThresholdDisplay ?
					(float?)(Threshold / MaxValue) :
					null,
				parentTransform : barObject,
				powerBarDisplayMode : DisplayMode,
				centerText : CenterText);

			PowerBar.setPosition(Vector2.zero);
			PowerBar.gameObject.SetActive(Show);
		    PowerBar.glow.useGlow = true;

			// ReactiveProperty emits its current value on subscribe, so the bar is filled at once.
			// A null specification shows DefaultValue. A sum of 15 with MaxValue 20 gives 0.75,
			// and 30 clamps to 1. AddTo ends the subscription when the controller is destroyed.
			controller.ModelSpecification.Select(x => x == null ? DefaultValue : ValueAccessor(x))
				.Select(x => Mathf.Clamp01(x/MaxValue))
				.Subscribe(x => PowerBar.power = x)
				.AddTo(controller);

			return PowerBar;
		}
	}

	BarSpec[] barSpecList;

	private void Awake()
	{
		StartReactive();
	}

	protected virtual void StartReactive()
	{
		if (GameStateManager.instance.currentMission == null)
		{
			barSpecList = new [] {
				new BarSpec(SumParts(x => x.speed))
				{
					LabelText = "GARAGE/SPEED",
					Show = m_showSpeed,
					RelatedTo = PowerBar.RelatedTo.SPEED
				},
				new BarSpec(SumParts(x => x.maneuver))
				{
					LabelText = "GARAGE/STEERING",
					Show = m_showSteering,
					RelatedTo = PowerBar.RelatedTo.STEERING
				},
				new BarSpec(SumParts(x => x.firePower))
				{
					LabelText = "GARAGE/FIREPOWER",
					Show = m_showFirePower,
					RelatedTo = PowerBar.RelatedTo.FIREPOWER
				},
				new BarSpec(SumParts(x => x.size))
				{
					LabelText = "MISSIONBAY/SIZE",
					Show = m_showSize,
					RelatedTo = PowerBar.RelatedTo.SIZE
				}
			};

			// Runs after the object initializers, so the inspector's centering and display mode
			// replace each spec's defaults before Init.
			barSpecList.Where(x => x.Show)
				.ForEach(x =>
				{
					x.CenterText = m_centerText;
					x.DisplayMode = m_displayMode;
					// Sim test option: with no specification, the bar shows a random value between
					// 0 and MaxValue.
					if (m_randomDefaults)
						x.DefaultValue = UnityEngine.Random.Range(0f, x.MaxValue);

					x.Init(this);
				});
		}
	}

	public void EnableAllPowerBars(bool b)
	{
		// Null when a mission was active at Awake. Hidden bars have a null PowerBar and are
		// skipped.
		if (barSpecList == null)
			return;

		foreach (var bar in barSpecList)
		{
			if (bar.PowerBar != null)
			{
				bar.PowerBar.gameObject.SetActive(b);
			}
		}
	}

	public PowerBar GetPowerBarWithRelationTo(PowerBar.RelatedTo relation)
	{
		if (barSpecList == null)
			return null;

		foreach (var bar in barSpecList)
		{
			if (bar.PowerBar!= null && bar.RelatedTo == relation)
				return bar.PowerBar;
		}

		return null;
	}

	public System.Func<ModelSpecification, float> SumParts(System.Func<Part, float> partProperty)
	{
		// The returned function treats a null specification as 0 and sums partProperty over every
		// part. A model with no parts also gives 0.
		return x => x == null ?
			0.0f :
			x.allPartsDictionary().Values.Aggregate(0.0f, (acc, it) => acc + partProperty(it));
	}
}
