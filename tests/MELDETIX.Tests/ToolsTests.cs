/*
 * Exercises the MELDETIX tool helpers against the engine types the tests reference: colour and
 * cycling dialogs, sprite colour counting, damage maths, material property logging, asset bundle
 * and assembly loading, and input registration. Every test instance derives from World, whose
 * constructor resets the host game and the shared registries, so each test starts from empty
 * state. The shared helpers build button arrays and sprites from raw pixels, read the plain labels
 * of the open dialog page, and capture console output while an action runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using MELDETIX.Tools;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using Utility;
using Xunit;

namespace MELDETIX.Tests
{
    public class ToolsTests : World
    {
        /// <summary>
        /// Strips anything between angle brackets from each label, so "&lt;b&gt;Next&lt;/b&gt;"
        /// reads as "Next", then joins the labels with commas in display order so a whole page
        /// compares as one string.
        /// </summary>
        private static string Page() => string.Join(",", DialogBoxManager.Current.Buttons.Select(b => Regex.Replace(b.Label, "<[^>]*>", "")));

        /// <summary>
        /// Each lambda captures its own index i from the Select, so pressing the button labelled
        /// "b6" calls pressed(6).
        /// </summary>
        private static DialogButton[] Items(int count, Action<int> pressed) =>
            Enumerable.Range(0, count).Select(i => new DialogButton("b" + i, true, new UnityAction(() => pressed(i)))).ToArray();

        /// <summary>
        /// SetPixels32 fills the texture row by row from the bottom-left, so the pixel array length
        /// must equal width times height; the sprite covers only rect, with a centred pivot.
        /// </summary>
        private static Sprite SpriteOf(int width, int height, Rect rect, params Color32[] pixels)
        {
            Texture2D texture = new Texture2D(width, height);
            texture.SetPixels32(pixels);
            return Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// Console.Out is restored in finally even if the action throws, so later tests still write
        /// to the real console; the captured text is split into lines with empty entries dropped.
        /// </summary>
        private static string[] Logged(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void ColourDialogHandsTheChosenColourToTheLatestCallersSetterOnly()
        {
            // Both start black so the assertions can tell which setter actually ran.
            Color first = Color.black, second = Color.black;
            DialogueUtils.OpenColourInputDialog(Color.white, "Old", "old", c => first = c);
            DialogueUtils.OpenColourInputDialog(Color.red, "Tint", "Pick the tint", c => second = c);
            ColorpickerDialogBehaviour picker = ColorpickerDialogBehaviour.Instance;
            // The picker shows the second call's title, description and colour, so a later call
            // replaces the earlier one.
            Assert.Equal(("Tint", "Pick the tint", Color.red, true), (picker.Title.text, picker.Description.text, picker.Color, picker.IsOpen));

            // Applying reaches only the latest setter; first stays black.
            picker.Apply(new Color(0f, 0f, 1f, 1f));
            Assert.Equal(new Color(0f, 0f, 1f, 1f), second);
            Assert.Equal(Color.black, first);
        }

        [Fact]
        public void CyclingDialogShowsPagesWithPreviousNextAndCloseOrNoneWithoutButtons()
        {
            int pressed = -1;
            // Seven items with no page size given split into pages b0–b2, b3–b5 and b6, each
            // wrapped by Previous, Next and Close.
            DialogueUtils.CreateCyclingDialog("Pick", Items(7, i => pressed = i));
            Assert.Equal("Pick", DialogBoxManager.Current.Message);
            Assert.Equal("Previous,b0,b1,b2,Next,Close", Page());
            DialogBoxManager.Current.Press("Next");
            Assert.Equal("Previous,b3,b4,b5,Next,Close", Page());
            DialogBoxManager.Current.Press("Next");
            Assert.Equal("Previous,b6,Next,Close", Page());
            DialogBoxManager.Current.Press("b6");
            Assert.Equal(6, pressed);
            // Pressing an item runs its callback and closes the dialog.
            Assert.Null(DialogBoxManager.Current);

            // An empty array appends "\nNone" to the message and leaves only Close.
            DialogueUtils.CreateCyclingDialog("Pick", new DialogButton[0]);
            Assert.Equal("Pick\nNone", DialogBoxManager.Current.Message);
            Assert.Equal("Close", Page());
        }

        [Fact]
        public void CyclingDialogPagesStayWithinBoundsAndAddNoEmptyPage()
        {
            // Page size 2 with four items gives exactly two pages.
            DialogueUtils.CreateCyclingDialog("Pick", Items(4, i => { }), 2);
            // Previous on the first page stays on the first page.
            DialogBoxManager.Current.Press("Previous");
            Assert.Equal("Previous,b0,b1,Next,Close", Page());
            DialogBoxManager.Current.Press("Next");
            // The second Next on the last page does not advance to an empty third page.
            DialogBoxManager.Current.Press("Next");
            Assert.Equal("Previous,b2,b3,Next,Close", Page());
            DialogBoxManager.Current.Press("Previous");
            Assert.Equal("Previous,b0,b1,Next,Close", Page());
            DialogBoxManager.Current.Press("Close");
            Assert.Null(DialogBoxManager.Current);
        }

        [Fact]
        public void ThreeMostUsedColoursComeFromTheSpritesOwnRectInOrder()
        {
            Color32 w = new Color32(255, 255, 255, 255), r = new Color32(255, 0, 0, 255), g = new Color32(0, 255, 0, 255), b = new Color32(0, 0, 255, 255);
            // The two white columns lie outside the sprite's rect.
            Sprite sprite = SpriteOf(5, 2, new Rect(2f, 0f, 3f, 2f), w, w, r, r, g, w, w, r, g, b);
            // Inside the rect's columns 2–4, row 0 holds r, r, g and row 1 holds r, g, b, so the
            // counts are r 3, g 2, b 1, giving the order r, g, b.
            Assert.Equal(new Color[] { r, g, b }, ColorRelatedUtility.GetThreeMostUsedColors(sprite));
        }

        [Fact]
        public void ColoursAreCountedOverNonTransparentPixelsOnly()
        {
            Color32 clear = new Color32(0, 0, 0, 0), half = new Color32(255, 0, 0, 128), g = new Color32(0, 255, 0, 255), b = new Color32(0, 0, 255, 255);
            // The four clear pixels have alpha 0 and are skipped; half-alpha red still counts,
            // tying green at two, and the expected order puts half first.
            Sprite sprite = SpriteOf(3, 3, new Rect(0f, 0f, 3f, 3f), clear, clear, clear, clear, half, half, g, g, b);
            Assert.Equal(new Color[] { half, g, b }, ColorRelatedUtility.GetThreeMostUsedColors(sprite));
        }

        [Fact]
        public void DamageIsScaledByTheMultiplierAndACriticalHitAndCritsFollowTheChance()
        {
            // 10 times 2 gives 20, and a critical hit raises it to 30.
            Assert.Equal(30f, DamageUtility.CalculateDamage(10f, 2f, true));
            Assert.Equal(20f, DamageUtility.CalculateDamage(10f, 2f, false));
            // A fixed seed makes the 1000-draw count repeatable; the 200–300 range brackets the
            // expected 250.
            UnityEngine.Random.InitState(7);
            int crits = Enumerable.Range(0, 1000).Count(_ => DamageUtility.IsCriticalHit(0.25f));
            Assert.InRange(crits, 200, 300);
            // A zero chance gives no critical hit in 100 draws.
            Assert.DoesNotContain(true, Enumerable.Range(0, 100).Select(_ => DamageUtility.IsCriticalHit(0f)));
        }

        [Fact]
        public void MaterialPropertiesAreLoggedWithTheirValuesFromAMaterialOrAnObjectsRenderer()
        {
            Shader shader = Shader.Find("Tests/Logged");
            // The shader found by name is reused across tests, so its properties are added only
            // when it has none, which avoids duplicates.
            if (shader.GetPropertyCount() == 0)
            {
                shader.AddProperty("_Tint", ShaderPropertyType.Color, Color.red);
                shader.AddProperty("_Wind", ShaderPropertyType.Vector);
                shader.AddProperty("_Gloss", ShaderPropertyType.Float);
                // The Range default of 3 is what appears later as "Value: 3".
                shader.AddProperty("_Cut", ShaderPropertyType.Range, 3f);
                shader.AddProperty("_MainTex", ShaderPropertyType.Texture);
                shader.AddProperty("_Mask", ShaderPropertyType.Texture);
                shader.AddProperty("_Count", ShaderPropertyType.Int);
            }
            Material material = new Material(shader) { name = "Paint" };
            material.SetVector("_Wind", new Vector4(1f, 2f, 3f, 4f));
            material.SetFloat("_Gloss", 2f);
            material.SetTexture("_MainTex", new Texture2D(1, 1) { name = "Skin" });
            // Float and Range share one label, an unset texture reads None, the Color default
            // shows as red, and Int is logged as Unknown with no value.
            string[] properties =
            {
                "Property: _Tint, Type: Color, Value: RGBA(1.000, 0.000, 0.000, 1.000)",
                "Property: _Wind, Type: Vector, Value: (1.00, 2.00, 3.00, 4.00)",
                "Property: _Gloss, Type: Float/Range, Value: 2",
                "Property: _Cut, Type: Float/Range, Value: 3",
                "Property: _MainTex, Type: Texture, Value: Skin",
                "Property: _Mask, Type: Texture, Value: None",
                "Property: _Count, Type: Unknown"
            };
            Assert.Equal(properties.Prepend("Logging properties for material: Paint"), Logged(() => MaterialManipulator.LogProterty(material)));

            GameObject painted = new GameObject("Painted");
            painted.AddComponent<MeshRenderer>().sharedMaterial = material;
            var logger = painted.AddComponent<MaterialManipulator.MaterialPropertyLogger>();
            // Through the renderer, the logged material name gains the " (Instance)" suffix while
            // its property values match the material's.
            Assert.Equal(properties.Prepend("Logging properties for material: Paint (Instance)"), Logged(logger.LogMaterialProperties));
        }

        [Fact]
        public void BundleIsLoadedFromFileAssetsByNameAndTypeAndUnloadKeepsLoadedAssets()
        {
            // A unique temporary folder keeps runs apart; it is deleted in finally even when an
            // assertion fails.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "meldetix-bundle-" + Guid.NewGuid())).FullName;
            try
            {
                string path = Path.Combine(folder, "icons.bundle");
                // Both assets are named "icon" but differ in type, so LoadFromAB has to pick by
                // name and type together.
                File.WriteAllText(path, "{ \"assets\": [ { \"name\": \"icon\", \"type\": \"Texture2D\", \"width\": 2, \"height\": 1, \"pixels\": \"ff0000ff00ff00ff\" }, { \"name\": \"icon\", \"type\": \"Sprite\", \"texture\": \"icon\" } ] }");
                object bundle = ABloader.LoadFromFile(path);
                Texture2D texture = ABloader.LoadFromAB<Texture2D>(bundle, "icon");
                Sprite sprite = ABloader.LoadFromAB<Sprite>(bundle, "icon");
                Assert.Equal(new[] { new Color32(255, 0, 0, 255), new Color32(0, 255, 0, 255) }, texture.GetPixels32());
                // The sprite refers to the very texture object that was loaded by name.
                Assert.Same(texture, sprite.texture);

                ABloader.UnloadAB(bundle);
                // Unity's bool conversion on an Object is false once the object is destroyed, so
                // this shows that unloading left the texture alive.
                Assert.True(texture);
                // The released file loads again.
                ABloader.UnloadAB(Assert.IsType<AssetBundle>(ABloader.LoadFromFile(path)));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void DllActivatorLoadsAnAssemblyFromItsFileAndLeavesTheFileFree()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "meldetix-dll-" + Guid.NewGuid())).FullName;
            try
            {
                // The copy keeps the module's file name, so the loaded assembly reports the same
                // name.
                string path = Path.Combine(folder, "UnityEngine.AssetBundleModule.dll");
                File.Copy(Path.Combine(AppContext.BaseDirectory, "UnityEngine.AssetBundleModule.dll"), path);
                Assembly loaded = ABloader.DllAcitvator(path);
                // Deleting the file right after loading shows it is not held open.
                File.Delete(path);
                Assert.Equal("UnityEngine.AssetBundleModule", loaded.GetName().Name);
                // The loaded assembly is a separate instance from the one the test already uses
                // for AssetBundle.
                Assert.NotSame(typeof(AssetBundle).Assembly, loaded);
                Assert.NotNull(loaded.GetType("UnityEngine.AssetBundle"));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void InputManagerRegistersTheAlternativePowerKeyOnceHoweverOftenInitIsCalled()
        {
            // Init is called twice; Single proves one input is registered, bound to H.
            MELDETIXInputManager.Init();
            MELDETIXInputManager.Init();
            var input = Assert.Single(ModAPI.Inputs);
            Assert.Equal((MELDETIXInputManager.altkey, KeyCode.H), (input.InternalName, input.Key));
        }
    }
}
