using TMPro;
using UnityEngine;
using System.Collections;

namespace Utility
{
    /// <summary>
    /// Extension and factory helpers for managed sound sources and temporary floating text.
    /// </summary>
    public static class TMPFactory
    {
        /// <summary>
        /// Adds an AudioSource component to the specified GameObject with specified volume and blend values, 
        /// and registers it to global sound management.
        /// </summary>
        /// <param name="gameObject">The GameObject to add the AudioSource to.</param>
        /// <param name="volume">The volume of the sound (0.0 to 1.0 range).</param>
        /// <param name="blend">The spatial blend setting (0.0 for 2D, 1.0 for 3D).</param>
        /// <returns>The newly created AudioSource component.</returns>
        public static AudioSource CreateAudioSource(this GameObject gameObject, float volume = 1f, float blend = 1f)
        {
            AudioSource audioSource = gameObject.AddComponent<AudioSource>();
            // volume and blend are passed to AddSoundToGlobal rather than set on the source here.
            UtilityMethods.AddSoundToGlobal(audioSource, volume, blend);
            return audioSource;
        }

        /// <summary>
        /// Creates a temporary TextMeshPro object with typewriter effect and auto-destruction after a set duration.
        /// </summary>
        /// <param name="rotation">Rotation of the text object.</param>
        /// <param name="position">Position where the text object should appear.</param>
        /// <param name="duration">How long the text should be displayed before disappearing.</param>
        /// <param name="textToDisplay">The string content to display with typing effect.</param>
        /// <param name="textColor">The color of the displayed text.</param>
        /// <param name="min">Minimum font size (for autosizing).</param>
        /// <param name="fontmax">Maximum font size.</param>
        /// <returns>The created GameObject containing the TextMeshPro component.</returns>
        public static GameObject CreateTMP(Quaternion rotation, Vector3 position, float duration, string textToDisplay, Color textColor, float min = 0.1f, float fontmax = 3f)
        {
            GameObject textObject = new GameObject("tmpobj");
            TextMeshPro textMesh = textObject.AddComponent<TextMeshPro>();

            textObject.transform.rotation = rotation;
            textObject.transform.position = position;
            // Auto sizing is enabled below, so the size is chosen between min and fontmax.
            textMesh.fontSize = 3;
            // The font is taken from the child named "Text" of the "Holographic Display"
            // spawnable, so that child must exist and carry a TextMeshPro.
            textMesh.font = ModAPI.FindSpawnable("Holographic Display").Prefab.transform.Find("Text").GetComponent<TextMeshPro>().font;
            textMesh.alignment = TextAlignmentOptions.Center;
            textMesh.horizontalAlignment = HorizontalAlignmentOptions.Center;
            textMesh.verticalAlignment = VerticalAlignmentOptions.Middle;
            textMesh.fontSizeMax = fontmax;
            textMesh.fontSizeMin = min;
            // Sorting order is set on the component and on its renderer. The "Foreground" layer
            // must exist for the layer name to apply.
            textMesh.sortingOrder = 20;
            textMesh.renderer.sortingLayerName = "Foreground";
            textMesh.renderer.sortingOrder = 20;
            textMesh.enableAutoSizing = true;
            textMesh.text = "";
            textMesh.color = textColor;

            // The helper owns the object's lifetime and destroys it when the fade ends.
            var helper = textObject.AddComponent<TypewriterFadeHelper>();
            helper.Initialize(textMesh, textToDisplay, duration);

            return textObject;
        }

        /// <summary>
        /// Helper MonoBehaviour that creates typewriter effect and fades out the text before destroying the object.
        /// </summary>
        class TypewriterFadeHelper : MonoBehaviour
        {
            TextMeshPro tmp;
            string fullText;
            /// <summary>
            /// Seconds per character. With 20 characters, typing takes 1 s, so the object lives
            /// about 1 s + duration + 1 s of fade.
            /// </summary>
            float typeSpeed = 0.05f;
            float duration;

            Coroutine typeCoroutine;

            /// <summary>
            /// Initializes the typewriter effect with target TextMeshPro and message.
            /// </summary>
            /// <param name="targetTMP">The target TextMeshPro component.</param>
            /// <param name="text">The text to display with typewriter effect.</param>
            /// <param name="showDuration">Time text should be visible before fading out.</param>
            public void Initialize(TextMeshPro targetTMP, string text, float showDuration)
            {
                tmp = targetTMP;
                fullText = text;
                duration = showDuration;
                // StartCoroutine runs the routine up to its first yield, so the first character
                // appears during this call.
                typeCoroutine = StartCoroutine(TypewriterRoutine());
            }

            /// <summary>
            /// Coroutine that types out the text character by character, waits, fades out, then destroys the GameObject.
            /// </summary>
            IEnumerator TypewriterRoutine()
            {
                tmp.text = "";
                for (int i = 0; i < fullText.Length; i++)
                {
                    tmp.text += fullText[i];
                    yield return new WaitForSeconds(typeSpeed);
                }

                yield return new WaitForSeconds(duration);

                // 텍스트 사라지게
                float fadeTime = 1f;
                // Only the RGB of the current color is kept. Alpha always runs from 1 down to 0.
                Color initialColor = tmp.color;
                float elapsed = 0f;

                while (elapsed < fadeTime)
                {
                    elapsed += Time.deltaTime;
                    // At elapsed 0.25 the alpha is 0.75. Lerp clamps its factor, so the frame that
                    // passes fadeTime yields 0.
                    float alpha = Mathf.Lerp(1f, 0f, elapsed / fadeTime);
                    tmp.color = new Color(initialColor.r, initialColor.g, initialColor.b, alpha);
                    yield return null;
                }

                // This destroys the whole text object, not just the helper.
                Destroy(gameObject);
            }
        }
    }
}
