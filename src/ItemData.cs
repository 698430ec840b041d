/*
 * Abstract asset base that stores an item's name, id, store entry and thumbnail resource paths.
 * Name returns the localized text for the stored name, and the thumbnails are loaded from
 * Resources by path. The serialization hooks are empty virtual methods for subclasses to override.
 */
using UnityEngine;

public abstract class ItemData : ScriptableObject, ISerializationCallbackReceiver
{
	[SerializeField]
	private string _name;

	[SerializeField]
	[ReadOnly]
	private string _uniqueId;

	[SerializeField]
	private StoreItem _storeItem;

	[SerializeField]
	[ReadOnly]
	private string _thumbnail2DPath;

	[SerializeField]
	[ReadOnly]
	private string _thumbnail3DPath;

	public string Name => Localization.Get(_name);

	public string BaseName => _name;

	public string UniqueId => _uniqueId;

	public StoreItem StoreItem => _storeItem;

	/// <summary>
	/// Resources.Load runs on every read; the as-cast gives null when no asset exists at the path
	/// or the asset is not a texture.
	/// </summary>
	public Texture2D Thumbnail2D => Resources.Load(_thumbnail2DPath) as Texture2D;

	public GameObject Thumbnail3D => Resources.Load<GameObject>(_thumbnail3DPath);

	public virtual void OnBeforeSerialize()
	{
	}

	public virtual void OnAfterDeserialize()
	{
	}
}
