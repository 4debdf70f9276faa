/*
 * Shares one ShipPartsCache across scenes and exposes its CacheHolder. The instance is found in
 * the scene or cloned from a Resources prefab, and extra copies destroy themselves in Awake.
 */
using UnityEngine;

public class ShipPartsCache : MonoBehaviour
{
	private static ShipPartsCache s_instance;

	[SerializeField]
	private CacheHolder m_cache;

	private static string PREFAB_PATH = "Models/Lego/Buildable/ShipPartsCache";

	public static ShipPartsCache Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = Object.FindObjectOfType<ShipPartsCache>();
				if (s_instance == null)
				{
					// Reached only when no scene object exists; if the prefab is missing, Instance
					// stays null.
					ShipPartsCache shipPartsCache = Resources.Load<ShipPartsCache>(PREFAB_PATH);
					if (shipPartsCache != null)
					{
						ShipPartsCache shipPartsCache2 = Object.Instantiate(shipPartsCache);
						shipPartsCache2.name = typeof(ShipPartsCache).Name;
						s_instance = shipPartsCache2;
					}
				}
			}
			return s_instance;
		}
	}

	public static CacheHolder CacheHolder
	{
		get
		{
			ShipPartsCache instance = Instance;
			if (instance == null)
			{
				return null;
			}
			return instance.Cache;
		}
	}

	public CacheHolder Cache
	{
		get
		{
			if (m_cache == null)
			{
				// Fallback for when the serialized field is unassigned; the loaded asset is kept
				// for later calls.
				m_cache = Resources.Load<CacheHolder>(ModelSegment.CACHE_HOLDER_PATH);
			}
			return m_cache;
		}
	}

	private void Awake()
	{
		// Only the object that Instance resolves to is kept and persisted.
		if ((bool)Instance && Instance != this)
		{
			Object.Destroy(base.gameObject);
		}
		else
		{
			Object.DontDestroyOnLoad(base.gameObject);
		}
	}
}
