/*
 * Re-enables the SpriteRenderer every time this component is enabled. Awake caches the renderer,
 * and Unity runs Awake before the first OnEnable.
 */
using UnityEngine;

namespace Utility
{
    public class RendererEnabler : MonoBehaviour
    {
        protected SpriteRenderer Renderer;
        public void Awake() => Renderer = gameObject.GetComponent<SpriteRenderer>();
        public void OnEnable() => Renderer.enabled = true;
    }
}
