#pragma warning disable CS1591
using MELDETIX.LimbRegrowth.ArrayFactory;
using MELDETIX.LimbRegrowth.Connections;
using MELDETIX.LimbRegrowth.Data;
using MELDETIX.LimbRegrowth.Logic;
using MELDETIX.LimbRegrowth.Misc;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using UnityEngine;
namespace MELDETIX.LimbRegrowth.Control
{
    /// <summary>
    /// Абстрактный класс для процесса обработки регенерации основной части
    /// </summary>
    [DisallowMultipleComponent]
    public abstract class AbstractCallsigner : MonoBehaviour
    {
        /// <summary>
        /// Flag that subclasses and other code can read to tell whether this callsigner is enabled.
        /// </summary>
        public bool Active = true;
        /// <summary>
        /// Ссылка на дезинтегратор, в случае если обрабатывается дезинтеграция, а не физическое разрушение
        /// </summary>
        public DisintegrationCounterBehaviour disinfo;
        public PersonBehaviour Pers;
        /// <summary>
        /// Interval in seconds used by the passive update loop.
        /// </summary>
        public float PassiveTimeUpdate = 0.05f;
        /// <summary>
        /// Данные, сериализованнные внутри конечностей 
        /// </summary>
        public LimbFormationHolders LimbInformationsSerializeble;
        /// <summary>
        /// Метод, выполняющийся при записи данных о регенерации
        /// </summary>
        public Action onCollectedInfo;
        /// <summary>
        /// When true, regrowth can still run while the root limb's object is inactive.
        /// </summary>
        public bool CreateWithoutRoot = false;
        public bool CreateWithoutNoting = false;
        /// <summary>
        /// When true, RegrowthIterate does nothing for a person who is no longer alive.
        /// </summary>
        public bool DontRegrowIfDead = true;
        /// <summary>
        /// Обьект, обрабатывающий стратегию регенерации. Задаётся через StrategyType
        /// </summary>
        public IRegrowStrategy RegrowStrategy;
        public ILimbDestroyer DestroyStrategy;
        public bool DestroyWires=true;
        [SkipSerialisation]
        public LimbInfoHub[] LimbSerGetter { get=> LimbInformationsSerializeble.list; set=> LimbInformationsSerializeble.list = value; }
        public LimbBehaviour GetRoot()
        {
            // Returns null if no limb is marked as the root node.
            return Pers.Limbs.FirstOrDefault(l => l.NodeBehaviour.IsRoot);
        }
        public void CollectInformationNew()
        {
            StartCoroutine(CollectInformationNewCor());
        }

        private IEnumerator CollectInformationNewCor()
        {
            // A short real-time delay lets the person finish setting up before limb data is read.
            yield return new WaitForSecondsRealtime(0.1f);
            // Collects nothing when data is already present, so data restored with the object is
            // kept as it is.
            if (LimbInformationsSerializeble.list == null || LimbInformationsSerializeble.list.Length == 0)
            {
                // A cached copy is reused instead of rebuilding it from the limbs.
                if (CacheLimbInfo.IsPersonCached(Pers))
                {
                    LimbSerGetter = CacheLimbInfo.GetLimbInformation(Pers);
                    onCollectedInfo?.Invoke();
                }
                else
                {
                    CollectInformation();
                }
            }
        }
        /// <summary>
        /// Получить информацию о всех присутсвующих частях тела для регенерации(Заполняет LimbSerGetter)
        /// </summary>
        public void CollectInformation()
        {
            StartCoroutine(CollectInformationCoroutine());
        }

        private IEnumerator CollectInformationCoroutine()
        {
            // Waits for the frame to end so limbs created this frame are included in the capture.
            yield return new WaitForEndOfFrame();
            // One info entry per limb, with the same index order as Pers.Limbs.
            LimbSerGetter = new LimbInfoHub[Pers.Limbs.Length];
            for (int i = 0; i < Pers.Limbs.Length; i++)
            {
                LimbSerGetter[i] = new LimbInfoHub(Pers.Limbs[i]);
            }
            yield return new WaitForEndOfFrame();
            onCollectedInfo?.Invoke();
        }
        /// <summary>
        /// C# рефлексия на класс регенерации
        /// </summary>
        public virtual Type StrategyType { get => typeof(FromBiggestPartStrategy); }
        /// <summary>
        /// C# рефлексия на интерфейс разрушения
        /// </summary>
        public virtual Type DestroyType { get => typeof(CrushDestroyer); }
        /// <summary>
        /// id для реализации метода ICustomTool
        /// </summary>
        public virtual int CustomRegrowPartId { get => 1; }
        /// <summary>
        /// Awake
        /// </summary>
        protected virtual void Awake()
        {
            Pers = GetComponent<PersonBehaviour>();
            if (Pers == null)
            {
                Debug.LogError("PersonBehaviour not found on the same GameObject as AbstractIniter");
                // The component removes itself, but the lines after this still run during this
                // Awake.
                Destroy(this);
            }
            // Strategies are built from the virtual Type properties, so a subclass can swap them
            // just by overriding those properties.
            RegrowStrategy = Activator.CreateInstance(StrategyType) as IRegrowStrategy;
            DestroyStrategy = Activator.CreateInstance(DestroyType) as ILimbDestroyer;
            disinfo = gameObject.GetComponent<DisintegrationCounterBehaviour>();
        }
        /// <summary>
        /// Start
        /// </summary>
        protected virtual void Start()
        {
            // Registered under transform.root, the key that OnDestroy removes and GetRegrowSystem reads.
            if (!MELDETIXCore.RegrowsSystemUsers.ContainsKey(transform.root))
            {
                MELDETIXCore.RegrowsSystemUsers.Add(transform.root, this);
            }
            CollectInformationNew();
            AfterStart();
        }
        /// <summary>
        /// OnDeinit
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (MELDETIXCore.RegrowsSystemUsers.ContainsKey(transform.root))
            {
                MELDETIXCore.RegrowsSystemUsers.Remove(transform.root);
            }
        }
        public virtual void AfterStart()
        {

        }
        /// <summary>
        /// Событие разрушения конечности limbBehaviour
        /// </summary>
        public virtual void OnLimbDestroy(LimbBehaviour limbBehaviour)
        {

        }
        /// <summary>
        /// Событие, вызывающиеся на регенерацию {limbBehaviour}
        /// </summary>
        public virtual void OnRegrowthLimb(LimbBehaviour limbBehaviour, List<object> arg = null)
        {

        }
        public virtual void OnRegrowthLimb(LimbBehaviour limbBehaviour)
        {
            // Passes a null argument list to the overload that subclasses override.
            OnRegrowthLimb(limbBehaviour, null);
        }
    }
#pragma warning restore CS1591
}
