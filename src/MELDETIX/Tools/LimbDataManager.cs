/*
 * Exports and imports the hinge anchors of a ragdoll's limbs as JSON, and can mark those anchors
 * on screen. Start adds two context-menu buttons to each limb. One writes every jointed limb's
 * name, anchor and connected anchor to a file named after the person object. The other attaches a
 * drawing component to each HingeJoint2D under the person. The static import reads such a file
 * from a given folder and hands each entry's anchors to Utility.JointController for the limb of
 * the same name on a given instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;

namespace MELDETIX.Tools
{
    /// <summary>
    /// Start, Showanchors and ExportLimbData all fetch PersonBehaviour from this object, and the
    /// attribute keeps one attached.
    /// </summary>
    [RequireComponent(typeof(PersonBehaviour))]
    public class LimbDataManager : MonoBehaviour
    {
        // Вспомогательный класс для хранения данных о суставах
        [System.Serializable]
        public class LimbData
        {
            public string limbName;
            public Vector3 connectedAnchor;
            public Vector3 anchor;
        }

        [System.Serializable]
        public class LimbDataCollection
        {
            /// <summary>
            /// Serialised as the top-level JSON object, whose limbs array has one entry per
            /// exported limb.
            /// </summary>
            public List<LimbData> limbs = new List<LimbData>();
        }

        /// <summary>
        /// Resolved on the first export and reused for the rest of the process, so the folder check
        /// below runs only once.
        /// </summary>
        static string exportFolder;

        public static string ReplaceInvalidChars(string filename)
        {
            // Splits on each character the platform forbids in file names and rejoins the pieces
            // with underscores, so each bad character becomes one underscore: "a/b" gives "a_b"
            // and "a//b" gives "a__b".
            return string.Join("_", filename.Split(Path.GetInvalidFileNameChars()));
        }
        private void Start()
        {
            foreach (LimbBehaviour limb in this.GetComponent<PersonBehaviour>().Limbs)
            {
                if (limb.Joint != null)
                {
                    // With auto configuration on, Unity derives the connected anchor from the
                    // anchor, so an export records that derived value.
                    limb.Joint.autoConfigureConnectedAnchor = true;
                }
                // Each limb gets both buttons, and both act on the whole person rather than on the
                // clicked limb.
                limb.PhysicalBehaviour.ContextMenuOptions.Buttons.Add(new ContextMenuButton("ExportLimbData_MELDETIX", "Export lmb datas", "", new UnityEngine.Events.UnityAction[] { delegate () { this.ExportLimbData(); } })); //Adding a button inside of limb context menu.
                limb.PhysicalBehaviour.ContextMenuOptions.Buttons.Add(new ContextMenuButton("SHOWANCHORLimbData_MELDETIX", "Show anchors", "", new UnityEngine.Events.UnityAction[] { delegate () { this.Showanchors(); } })); //Adding a button inside of limb context menu.

            }
        }

        /// <summary>
        /// Added per hinge by Showanchors, which sets hinge before the first Update reads it.
        /// </summary>
        private class hingejointRenderer: MonoBehaviour{
            public HingeJoint2D hinge;
            public void Update()
            {
                // The anchor is stored in the hinge body's local space, so TransformPoint converts
                // it to world space each frame as the limb moves.
                ModAPI.Draw.Circle(hinge.transform.TransformPoint(hinge.anchor),0.1f);
            }
        }
        public void Showanchors()
        {
            PersonBehaviour personBehaviour = GetComponent<PersonBehaviour>();
            if (personBehaviour == null || personBehaviour.Limbs == null)
            {
                UnityEngine.Debug.LogError("PersonBehaviour or Limbs array is not set up correctly.");
                return;
            }

            foreach (HingeJoint2D hinge in personBehaviour.GetComponentsInChildren<HingeJoint2D>())
            {
                // A new renderer is attached on every click, so pressing the button twice leaves
                // two on each hinge.
                hinge.gameObject.AddComponent<hingejointRenderer>().hinge = hinge;
            }
        }
        public void ExportLimbData()
        {
            PersonBehaviour personBehaviour = GetComponent<PersonBehaviour>();
            if (personBehaviour == null || personBehaviour.Limbs == null)
            {
                UnityEngine.Debug.LogError("PersonBehaviour or Limbs array is not set up correctly.");
                return;
            }
            var limbHolder = new LimbDataCollection();

            // Проходим по всем суставам в массиве Limbs
            foreach (LimbBehaviour limb in personBehaviour.Limbs)
            {
                if (limb == null) continue;

                // Получаем компонент HingeJoint2D
                HingeJoint2D hinge2D = limb.Joint;
                // Limbs without a HingeJoint2D are left out of the file, so an import never
                // touches them.
                if (hinge2D == null) continue;

                // The limb's object name is the key that ImportAndApplyLimbData matches against.
                LimbData limbData = new LimbData
                {
                    limbName = limb.name,
                    connectedAnchor = hinge2D.connectedAnchor,
                    anchor = hinge2D.anchor
                };

                limbHolder.limbs.Add(limbData);
            }

            if (exportFolder == null)
            {
                // The folder sits in the parent of the directory holding the assembly that defines
                // Map: an assembly in X/Managed gives X/MeldetixJointData.
                exportFolder = Path.Combine(Directory.GetParent(Path.GetDirectoryName(Assembly.GetAssembly(typeof(Map)).Location)).FullName, "MeldetixJointData");
                if (!Directory.Exists(exportFolder))
                {
                    Directory.CreateDirectory(exportFolder);
                }
            }
            // Сериализуем данные в JSON
            string jsonData = JsonConvert.SerializeObject(limbHolder);
            UnityEngine.Debug.Log(jsonData);
            // Сохраняем данные в файл
            string filePath = Path.Combine(exportFolder, ReplaceInvalidChars(this.name) + ".json");
            // File.WriteAllText replaces an earlier export for a person of the same name.
            File.WriteAllText(filePath, jsonData);

            UnityEngine.Debug.Log("Limb data exported to " + filePath);
        }
        /// <summary>
        /// Reads MetaLocation/MeldetixJointData/&lt;fileName&gt;.json and moves each listed limb's
        /// anchors. A missing file only logs an error.
        /// </summary>
        public static void ImportAndApplyLimbData(string MetaLocation, Transform Instance, string fileName)
        {
            // Путь к файлу с данными
            string path = Path.Combine(MetaLocation, "MeldetixJointData");
            // Создаем папку, если она не существует
            if (!Directory.Exists(path))
            {
                // The folder is created even when the file then turns out to be missing.
                Directory.CreateDirectory(path);
            }
            string filePath = Path.Combine(path, ReplaceInvalidChars(fileName) + ".json");

            if (!File.Exists(filePath))
            {
                UnityEngine.Debug.LogError("File " + ReplaceInvalidChars(fileName) + " not found at " + filePath + ".");
                return;
            }

            // Читаем данные из JSON-файла
            string jsonData = File.ReadAllText(filePath);
            // Malformed JSON makes Newtonsoft throw out of this method, while a JSON null yields
            // null and is caught below.
            LimbDataCollection limbDataCollection = JsonConvert.DeserializeObject<LimbDataCollection>(jsonData);

            if (limbDataCollection == null || limbDataCollection.limbs == null)
            {
                UnityEngine.Debug.LogError("Failed to parse limb data from JSON.");
                return;
            }


            PersonBehaviour person = Instance.GetComponent<PersonBehaviour>();
            // Применяем данные к соответствующим суставам
            foreach (LimbData limbData in limbDataCollection.limbs)
            {
                // Находим сустав по имени
                LimbBehaviour limb = Array.Find(person.Limbs, l => l.name == limbData.limbName);
                // A limb that this person lacks, as in a file from another model, is passed over.
                if (limb == null) continue;
                Utility.JointController.RemakeConnectedAnchor(limb.gameObject, limbData.connectedAnchor);
                Utility.JointController.RemakeGeneralAnchor(limb.gameObject, limbData.anchor);
            }
        }
    }
}
