/*
 * Holds a GameObject reference for subclasses to set; a private nested class lazily loads the
 * "Prefabs/spriteNode" prefab once and caches it statically.
 */
using UnityEngine;

public class CCNode 
{
	protected GameObject gameObject;

	public CCNode()
	{
	}

	public GameObject getGameObject() {
		return gameObject;
	}
		
	class _SpriteNode
	{
		private GameObject spriteNode;
		private static _SpriteNode node;
		private _SpriteNode ()
		{
		}

		/// <summary>
		/// The first call loads the prefab, and later calls return the cached result.
		/// </summary>
		public static GameObject getSpriteNode() {
			if (node == null) {
				node = new CCNode._SpriteNode ();
				node.spriteNode = Resources.Load<GameObject> ("Prefabs/spriteNode");
			}
			return node.spriteNode;
		}
	}

}
