using UnityEngine;

namespace JalmeTro.Util
{
	/// <summary>
	/// A behaviour placed in a scene and kept across scene loads. Instance is the first one that
	/// woke; once it is destroyed, the one still there takes over. Each runs OnInit once, on first use.
	/// </summary>
	public class Singleton<T> : MonoBehaviour where T : Singleton<T>
	{
		private static T _instance;
		private bool _initialized;

		public static T Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = FindObjectOfType<T>();
				}
				if (_instance != null && !_instance._initialized)
				{
					_instance._initialized = true;
					_instance.OnInit();
				}
				return _instance;
			}
		}

		protected virtual void Awake()
		{
			DontDestroyOnLoad(gameObject);
		}

		protected virtual void OnInit()
		{
		}
	}
}
