/*
 * Base for objects the player can interact with: the defaults allow no interaction and show no
 * icon, subclasses override path, canInteract, interactTime and Use, and SpawnIcon and DespawnIcon
 * manage a pooled icon parented to the object.
 */
using UnityEngine;

namespace GameItems
{
	public class InteractableBase : MonoBehaviour, IInteractable
	{
		public virtual bool DontDestroyOnUse
		{
			get { return false; }
		}

		public virtual bool canInteract
		{
			get { return false; }
		}

		public virtual GameObject icon { get; set; }

		private Renderer _render;
	    public Renderer render
	    {
		    // Cached from the icon; DespawnIcon clears the cache so the next icon's renderer is
		    // fetched afresh.
		    get { return _render ?? (_render = icon.GetComponent<Renderer>()); }
	    }

		public virtual string path
		{
			get { return null; }
		}

		public virtual float interactTime
		{
			get { return 0; }
		}

		public virtual void SpawnIcon()
		{
			if (path == null || icon != null) return;

			icon = SmartPool.Instance.Spawn(Resources.Load(path) as GameObject, transform.position + Vector3.up,
				Quaternion.identity);
			icon.transform.SetParent(gameObject.transform);
		}

		public virtual void DespawnIcon()
		{
			if (icon == null) return;

			SmartPool.Instance.Despawn(icon);
			icon = null;
			_render = null;
		}

		public virtual void Use()
		{
		}
	}
}
