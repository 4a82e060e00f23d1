/*
 * Hides game objects and later puts them back as they were. A single activator re-activates its
 * object only if the object was active when it was hidden. The multiple version does the same for
 * every object added to it. The flag starts false, so UnHide without an earlier Hide does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

abstract class IGameObjectActivator
{
	internal abstract void Hide ();

	internal abstract void UnHide ();
}

class GameObjectActivator : IGameObjectActivator
{
	GameObject GameObject;
	internal GameObjectActivator (GameObject gameObject)
	{
		GameObject = gameObject;
	}

	protected bool NeedActivateOnUnHide = false;

	internal override void Hide ()
	{
		if (GameObject.activeSelf)
		{
			GameObject.SetActive (false);
			// Calling Hide a second time finds the object inactive and clears this flag, so the
			// next UnHide leaves the object hidden.
			NeedActivateOnUnHide = true;
		}
		else
		{
			NeedActivateOnUnHide = false;
		}
	}

	internal override void UnHide ()
	{
		if (NeedActivateOnUnHide) GameObject.SetActive (true);
	}
}

class MultipleGameObjectActivator : IGameObjectActivator
{
	List<GameObjectActivator> ObjectActivators = new List<GameObjectActivator> ();

	public MultipleGameObjectActivator ()
	{
	}

	internal void Add (GameObject gameObject)
	{
		ObjectActivators.Add (new GameObjectActivator (gameObject));
	}

	internal override void Hide ()
	{
		foreach (GameObjectActivator activator in ObjectActivators)
		{
			activator.Hide ();
		}
	}

	internal override void UnHide ()
	{
		foreach (GameObjectActivator activator in ObjectActivators)
		{
			activator.UnHide ();
		}
	}
}
