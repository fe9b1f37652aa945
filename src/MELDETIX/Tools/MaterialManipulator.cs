/*
 * Writes every shader property of a material to the Unity console, reading each value with the
 * getter that matches its ShaderPropertyType. Two paths run the same walk: the nested
 * MonoBehaviour logs the material of the Renderer on its own GameObject, and the static method
 * logs any material passed in. Properties are visited by index from zero up to GetPropertyCount,
 * so the log follows the shader's property order.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace MELDETIX.Tools
{
    public static class MaterialManipulator
    {
        /// <summary>
        /// Must sit on a GameObject with a Renderer. Nothing in this class calls
        /// LogMaterialProperties on its own, so it runs only when invoked.
        /// </summary>
        public class MaterialPropertyLogger : MonoBehaviour
        {
            // Method to log material properties
            public void LogMaterialProperties()
            {
                // A missing Renderer only logs a warning and stops, so calling this on the wrong
                // object does not throw.
                Renderer renderer = GetComponent<Renderer>();
                if (renderer == null)
                {
                    Debug.LogWarning("No Renderer component found on the GameObject.");
                    return;
                }

                // Renderer.material gives this renderer its own material instance, creating one if
                // it still uses the shared material, so the logged name can differ from the
                // asset's name.
                Material material = renderer.material;
                if (material == null)
                {
                    Debug.LogWarning("No Material found on the Renderer.");
                    return;
                }

                Debug.Log($"Logging properties for material: {material.name}");

                // Get the shader associated with the material
                Shader shader = material.shader;
                // Properties are read from the shader, not the material, so the list holds
                // everything the shader declares, whether or not the material has changed the
                // value.
                int propertyCount = shader.GetPropertyCount();

                for (int i = 0; i < propertyCount; i++)
                {
                    // Get the property name
                    string propertyName = shader.GetPropertyName(i);

                    // Get the property type
                    ShaderPropertyType propertyType = shader.GetPropertyType(i);

                    // Log the property based on its type
                    switch (propertyType)
                    {
                        // Color properties are read with GetColor and printed as RGBA.
                        case ShaderPropertyType.Color:
                            Color colorValue = material.GetColor(propertyName);
                            Debug.Log($"Property: {propertyName}, Type: Color, Value: {colorValue}");
                            break;

                        // Vector properties come back as a Vector4 even when the shader uses fewer
                        // components.
                        case ShaderPropertyType.Vector:
                            Vector4 vectorValue = material.GetVector(propertyName);
                            Debug.Log($"Property: {propertyName}, Type: Vector, Value: {vectorValue}");
                            break;

                        // Float and Range properties are both stored as a single float, so one
                        // GetFloat serves both.
                        case ShaderPropertyType.Float:
                        case ShaderPropertyType.Range:
                            float floatValue = material.GetFloat(propertyName);
                            Debug.Log($"Property: {propertyName}, Type: Float/Range, Value: {floatValue}");
                            break;

                        // A texture slot with nothing assigned prints "None" instead of a name.
                        case ShaderPropertyType.Texture:
                            Texture textureValue = material.GetTexture(propertyName);
                            Debug.Log($"Property: {propertyName}, Type: Texture, Value: {textureValue?.name ?? "None"}");
                            break;

                        // Any other property type is logged by name only, without reading a value.
                        default:
                            Debug.Log($"Property: {propertyName}, Type: Unknown");
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The caller must pass a non-null material, since its name is read first with no check.
        /// The loop below matches LogMaterialProperties case by case.
        /// </summary>
        public static void LogProterty(Material material)
        {
            Debug.Log($"Logging properties for material: {material.name}");

            // Get the shader associated with the material
            Shader shader = material.shader;
            // A shader with no properties gives a count of zero, so only the header line is
            // logged.
            int propertyCount = shader.GetPropertyCount();

            for (int i = 0; i < propertyCount; i++)
            {
                // Get the property name
                string propertyName = shader.GetPropertyName(i);

                // Get the property type
                ShaderPropertyType propertyType = shader.GetPropertyType(i);

                // Log the property based on its type
                switch (propertyType)
                {
                    // The switch cases mirror the component version, so a change to one should be
                    // made to both.
                    case ShaderPropertyType.Color:
                        Color colorValue = material.GetColor(propertyName);
                        Debug.Log($"Property: {propertyName}, Type: Color, Value: {colorValue}");
                        break;

                    case ShaderPropertyType.Vector:
                        Vector4 vectorValue = material.GetVector(propertyName);
                        Debug.Log($"Property: {propertyName}, Type: Vector, Value: {vectorValue}");
                        break;

                    case ShaderPropertyType.Float:
                    case ShaderPropertyType.Range:
                        float floatValue = material.GetFloat(propertyName);
                        Debug.Log($"Property: {propertyName}, Type: Float/Range, Value: {floatValue}");
                        break;

                    case ShaderPropertyType.Texture:
                        Texture textureValue = material.GetTexture(propertyName);
                        Debug.Log($"Property: {propertyName}, Type: Texture, Value: {textureValue?.name ?? "None"}");
                        break;

                    default:
                        Debug.Log($"Property: {propertyName}, Type: Unknown");
                        break;
                }
            }
        }
    }
}
