/*
 * Abstract base whose virtual methods mirror Unity's MonoBehaviour callbacks, each also taking the
 * MonoBehaviour instance as its first argument. Every method is empty, so a subclass overrides
 * only the hooks it needs.
 */
using UnityEngine;

namespace EvveTix.CrowdControl
{
	using BaseType = MonoBehaviour;

	public abstract class MonoBehaviourBase
	{
		public MonoBehaviourBase() { }
		/// <summary>
		/// Takes a pointer but ignores it, so it behaves exactly like the parameterless
		/// constructor.
		/// </summary>
		public MonoBehaviourBase(System.IntPtr ptr) { }

		public virtual void Awake(BaseType _instance) { }
		public virtual void FixedUpdate(BaseType _instance) { }
		public virtual void LateUpdate(BaseType _instance) { }
		public virtual void OnApplicationFocus(BaseType _instance, bool focus) { }
		public virtual void OnApplicationPause(BaseType _instance, bool pause) { }
		public virtual void OnApplicationQuit(BaseType _instance) { }		
		public virtual void OnDestroy(BaseType _instance) { }
		public virtual void OnDisable(BaseType _instance) { }
		public virtual void OnEnable(BaseType _instance) { }
		public virtual void OnGUI(BaseType _instance) { }
		public virtual void Reset(BaseType _instance) { }
		public virtual void Start(BaseType _instance) { }
		public virtual void Update(BaseType _instance) { }
	}
}
