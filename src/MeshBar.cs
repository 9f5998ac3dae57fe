/*
 * Shows a fill level by shrinking a mesh along its local x axis, moving it so one side stays put
 * and cutting the texture tiling in step so the texture keeps its proportions. Awake records the
 * starting transform and tiling, and every FillAmount set recomputes all three from those values.
 */
using AdvancedInspector;
using DG.Tweening;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;
using THUtils;
using UnityEngine;
using UnityEngine.Events;

	[RequireComponent(typeof(MeshRenderer))]
	public class MeshBar : MonoBehaviour {

		private float _fillAmount = 1;

        public Color Color
        {
            get { return _renderer.material.color; }
        }

		public float FillAmount {
			get { return _fillAmount; }
			set { _fillAmount = value;  UpdateFillAmount();}
		}

		private MeshRenderer _renderer;
		private Vector3 _originalPosition;
		private Vector3 _originalScale;
		private Vector3 _newPosition;
		private Vector3 _newScale;
		private float _originalTiling;

		[SerializeField, RangeValue(0, 1)]
		private RangeFloat _range = new RangeFloat(0, 1);

		[SerializeField]
		private ScrollDirection _direction;

		private void Awake() {
			_renderer = GetComponent<MeshRenderer>();
			_originalPosition = transform.localPosition;
			_originalScale = transform.localScale;
			// An unset or near-zero range maximum falls back to the full 0 to 1 range.
			if (_range.max < 0.01) {
				_range = new RangeFloat(0, 1);
			}
			if (_direction == ScrollDirection.Left) {
				_newPosition = _originalPosition + Vector3.right * _originalScale.x * 0.5f;
			} else {
				_newPosition = _originalPosition + Vector3.left * _originalScale.x * 0.5f;
			}
			_newScale = _originalScale;
			_newScale.x = 0;
			_originalTiling = _renderer.material.mainTextureScale.x;
			_renderer.sortingLayerID = THSortingLayers.HealthBars;
			_renderer.sortingOrder = 0;

		}

		private void UpdateFillAmount() {
			// Skips updates made before Awake, when the recorded scale is still zero.
			if (_originalScale == Vector3.zero) return;

			var t = _fillAmount.Remap(0, 1, _range.min, _range.max);

			// Example: if t is 0.25, scale x drops to a quarter and the position moves three
			// quarters of the way to _newPosition; with a mesh one unit wide around its pivot, the
			// edge opposite the offset stays fixed.
			transform.localPosition = Vector3.Lerp(_originalPosition, _newPosition, 1 - t);
			transform.localScale = Vector3.Lerp(_originalScale, _newScale, 1 - t);
			_renderer.material.mainTextureScale = new Vector2(_originalTiling * t, 1);
		}


		public void SetColor(Color newColor) {
			_renderer.material.color = newColor;
		}

		public Tweener DOFade(float targetAlpha, float duration) {
			return _renderer.material.DOFade(targetAlpha, duration);
		}

		private void OnDrawGizmosSelected() {
			Gizmos.matrix = transform.localToWorldMatrix;
			Gizmos.color = Color.blue;
			Gizmos.DrawRay((Vector3.left + Vector3.down) * 0.5f + Vector3.right * _range.min, Vector3.up);
			Gizmos.DrawRay((Vector3.left + Vector3.down) * 0.5f + Vector3.right * _range.max, Vector3.up);
		}


	}
