/*
 * Draws a line between two points as evenly spaced points, each jittered every frame by Perlin
 * noise. Awake builds the LineRenderer, Start lays out rest positions from startPos, endPos and
 * segments, and Update adds a fresh offset to each rest point. The pool keeps deactivated
 * instances in a queue under one persistent container. On reuse it rewrites their settings and
 * calls Start again so the arrays match the new segment count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELDETIX.Tools
{
    public class LineRendererWiggle : MonoBehaviour
    {
        public LineRenderer lineRenderer;
        public Vector3 startPos = Vector3.zero;
        public Vector3 endPos = new Vector3(0,5,0);
        public int segments = 10;
        public float wiggleIntensity = 0.5f;
        public float wiggleSpeed = 1f;

        private Vector3[] originalPositions;
        private Vector3[] wiggleOffsets;
        /// <summary>
        /// Set by Awake once the LineRenderer exists, and the pool checks it before touching
        /// lineRenderer.
        /// </summary>
        public bool inited = false;


        /// <summary>
        /// Awake has already run inside AddComponent. The fields set here are read by Start, which
        /// Unity runs after this returns and before the first Update.
        /// </summary>
        public static LineRendererWiggle CreateInstance(Vector3 start, Vector3 end, int segmentCount, float intensity, float speed)
        {
            GameObject lineObject = new GameObject("LineRendererWiggle");
            lineObject.AddComponent<Optout>();
            LineRendererWiggle lineRendererWiggle = lineObject.AddComponent<LineRendererWiggle>();

            // Set the start and end positions
            lineRendererWiggle.startPos = start;
            lineRendererWiggle.endPos = end;

            // Set the number of segments and wiggle parameters
            lineRendererWiggle.segments = segmentCount;
            lineRendererWiggle.wiggleIntensity = intensity;
            lineRendererWiggle.wiggleSpeed = speed;

            return lineRendererWiggle;
        }

        public void Awake()
        {

            lineRenderer = gameObject.AddComponent<LineRenderer>();
            lineRenderer.startColor = Color.white;
            lineRenderer.endColor = Color.white;
            lineRenderer.startWidth = 0.1f;
            lineRenderer.endWidth = 0.1f;
            lineRenderer.material = new Material(Shader.Find("Sprites/Default"));

            inited = true;

        }
        public void Start()
        {
            lineRenderer.positionCount = segments;
            originalPositions = new Vector3[segments];
            wiggleOffsets = new Vector3[segments];

            for (int i = 0; i < segments; i++)
            {
                // Spreads points evenly: with segments 5, t runs 0, 0.25, 0.5, 0.75, 1. Segments
                // must be at least 2 for the last point to land on endPos.
                float t = (float)i / (segments - 1);
                originalPositions[i] = Vector3.Lerp(startPos, endPos, t);
                wiggleOffsets[i] = Vector3.zero;
            }

            lineRenderer.SetPositions(originalPositions);
        }

        void Update()
        {
            for (int i = 0; i < segments; i++)
            {
                // Adding the index shifts each point's place in the noise field, so neighbouring
                // points move differently.
                float time = Time.time * wiggleSpeed + i;
                // PerlinNoise gives about 0 to 1, and times 2 minus 1 maps that to about -1 to 1,
                // so after scaling each axis stays near ±wiggleIntensity.
                wiggleOffsets[i].x = Mathf.PerlinNoise(time, 0) * 2 - 1;
                wiggleOffsets[i].y = Mathf.PerlinNoise(0, time) * 2 - 1;
                wiggleOffsets[i].z = Mathf.PerlinNoise(time, time) * 2 - 1;
                wiggleOffsets[i] *= wiggleIntensity;
            }

            Vector3[] newPositions = new Vector3[segments];
            for (int i = 0; i < segments; i++)
            {
                newPositions[i] = originalPositions[i] + wiggleOffsets[i];
            }

            lineRenderer.SetPositions(newPositions);
        }
    }
    public static class LineRendererWigglePool
    {
        /// <summary>
        /// Only instances handed to Destroy below enter this queue.
        /// </summary>
        private static Queue<LineRendererWiggle> pool = new Queue<LineRendererWiggle>();
        private static GameObject poolContainer;

        private static void EnsureContainer()
        {
            if (poolContainer == null)
            {
                poolContainer = new GameObject("LineRendererWigglePool");
                UnityEngine.Object.DontDestroyOnLoad(poolContainer);
            }
        }

        public static LineRendererWiggle CreateInstance(
            Vector3 start,
            Vector3 end,
            int segmentCount,
            float intensity,
            float speed)
        {
            EnsureContainer();

            LineRendererWiggle instance;
            if (pool.Count > 0)
            {
                instance = pool.Dequeue();
                // Reactivation does not run Start again, hence the explicit call below.
                instance.gameObject.SetActive(true);
            }
            else
            {
                GameObject obj = new GameObject("LineRendererWiggle");
                obj.transform.SetParent(poolContainer.transform);
                instance = obj.AddComponent<LineRendererWiggle>();
            }

            // Конфигурация параметров
            instance.startPos = start;
            instance.endPos = end;
            instance.segments = segmentCount;
            instance.wiggleIntensity = intensity;
            instance.wiggleSpeed = speed;

            // Awake has already run for fresh instances too, so this branch resets style and
            // material for new and reused ones alike.
            if (instance.inited)
            {
                instance.lineRenderer.startColor = Color.white;
                instance.lineRenderer.endColor = Color.white;
                instance.lineRenderer.startWidth = 0.1f;
                instance.lineRenderer.endWidth = 0.1f;
                // The material that it replaces is freed.
                UnityEngine.Object.Destroy(instance.lineRenderer.sharedMaterial);
                instance.lineRenderer.material = new Material(Shader.Find("Sprites/Default"));
            }
            // Rebuilds the arrays and rest positions from the fields just set. For a fresh
            // instance, Unity also calls Start itself before its first Update, with the same
            // values.
            instance.Start();
            return instance;
        }

        public static void Destroy(LineRendererWiggle instance)
        {
            if (instance == null) return;
            // An inactive object gets no Update, so the line is hidden and still until reused.
            instance.gameObject.SetActive(false);
            pool.Enqueue(instance);
        }
    }
}
