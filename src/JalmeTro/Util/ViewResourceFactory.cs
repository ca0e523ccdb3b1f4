/*
 * Loads every asset under the Resources "Views" folder once, keyed by asset name, and clones a
 * view whose name equals a component type's simple name.
 */
using System.Collections.Generic;
using UnityEngine;
using System;


namespace JalmeTro.Util
{

	public class ViewResourceFactory
	{
		Dictionary<string, GameObject> _viewPrefabs;

		public ViewResourceFactory()
		{
			_viewPrefabs = new Dictionary<string, GameObject>();
			// A non-GameObject asset fails the cast and a duplicate name makes Add throw.
			foreach (UnityEngine.Object obj in Resources.LoadAll("Views"))
				_viewPrefabs.Add(obj.name, (GameObject)obj);
		}

		public T LoadView<T>() where T : MonoBehaviour
		{
			Type t = typeof(T);

			if (!_viewPrefabs.ContainsKey(t.Name))
			{
				Debug.LogError("Couldn't find view named " + t.Name);
				return default(T);
			}

			// A missing name returns null above; a clone lacking the component is still created
			// and null is returned.
			GameObject viewInstance = UnityEngine.Object.Instantiate(_viewPrefabs[t.Name]);
			T view = viewInstance.GetComponent<T>();

			if (view == null)
			{
				Debug.LogError("The view named " + t.Name + " doesn't have a component of type " + t.Name);
			}

			return view;
		}
	}
}
