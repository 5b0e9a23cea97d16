using UnityEngine;

namespace QuavoNor
{
	/// <summary>
	/// ゲームのコンポーネントの基底.
	/// The engine's Awake/Start/Update/LateUpdate/FixedUpdate messages are turned into the virtual
	/// OnAwake/OnStart/OnUpdate/OnLateUpdate/OnFixedUpdate; OnEnable and OnDestroy are the engine's
	/// own message names and are virtual here. Every hook has an empty body, so a subclass overrides
	/// only what it needs.
	/// </summary>
	public class BaseBehaviour : MonoBehaviour
	{
		// エンジンからのメッセージ.
		protected virtual void Awake()
		{
			this.OnAwake();
		}

		protected void Start()
		{
			this.OnStart();
		}

		protected virtual void Update()
		{
			this.OnUpdate();
		}

		protected void LateUpdate()
		{
			this.OnLateUpdate();
		}

		protected void FixedUpdate()
		{
			this.OnFixedUpdate();
		}

		/// <summary>起動時 (Awake).</summary>
		public virtual void OnAwake()
		{
		}

		/// <summary>最初のUpdateの前 (Start).</summary>
		public virtual void OnStart()
		{
		}

		/// <summary>毎フレーム (Update).</summary>
		public virtual void OnUpdate()
		{
		}

		/// <summary>毎フレーム、Updateの後 (LateUpdate).</summary>
		public virtual void OnLateUpdate()
		{
		}

		/// <summary>固定フレーム (FixedUpdate).</summary>
		public virtual void OnFixedUpdate()
		{
		}

		/// <summary>有効になった時.</summary>
		protected virtual void OnEnable()
		{
		}

		/// <summary>破棄時.</summary>
		public virtual void OnDestroy()
		{
		}
	}
}
