using UnityEngine;
using UnityEngine.UI;

namespace _BelsaLia.Scripts.UI {
	/// <summary>
	/// Takes raycasts like any Graphic but never builds geometry, so nothing is drawn.
	/// </summary>
	public class NonDrawingGraphic : Graphic {
		/// <summary>
		/// Ignoring the dirty flags keeps canvas rebuilds from being queued.
		/// </summary>
		public override void SetMaterialDirty() { return; }
        public override void SetVerticesDirty() { return; }

        /// Probably not necessary since the chain of calls `Rebuild`->`UpdateGeometry`->`DoMeshGeneration`->`OnPopulateMesh` won't happen; so here really just as a fail-safe.
        protected override void OnPopulateMesh(VertexHelper vh) { vh.Clear(); return; }
	}
}
