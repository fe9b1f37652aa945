/*
 * Static entry points that turn a callsigner's stored limb snapshot into regrown limbs.
 * RegrowFromStrategy asks RegrowArrayFactory for the next limb; InitRegrow runs the destroy
 * strategy over the grow array when a disintegration counter is present, then RegrowthIterate
 * walks stored connections from that limb, restoring, reconnecting and re-jointing each and
 * reporting it through OnRegrowthLimb. LimbRestore and PersonRestore reset limb and person health
 * state and are also called by callsigners directly. RegrowthAll repeats one strategy step per
 * frame, as many times as the grow array had entries at the start.
 */
using MELDETIX;
using MELDETIX.LimbRegrowth.ArrayFactory;
using MELDETIX.LimbRegrowth.Control;
using MELDETIX.LimbRegrowth.Connections;
using MELDETIX.LimbRegrowth.Logic;
using MELDETIX.LimbRegrowth.Misc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MELDETIX.LimbRegrowth.Utils;
using HarmonyLib;
using MELDETIX.LimbRegrowth.Data;
namespace MELDETIX.LimbRegrowth.Core
{
    /// <summary>
    /// Основной статический класс, обеспечивающий векторное регулирование регенерации
    /// </summary>
    public static class RegrowCoreManager
    {
        /// <summary>
        /// Статический метод для единичного восстановления {limb} для персонажа {person}, помимо отсчёта
        /// </summary>
        public static void RegrowLimbWithoutCallsigner(PersonBehaviour person, LimbBehaviour limb)
        {
            //Step 1 - Восстановить конечность (не учитывая TransformArrays)
            LimbRestore(limb);
            //Step 2 - Исправить сустав
            RegrowLogicManager.FixJoint(null, limb);
            //Step 3 - Проверить прицепился ли {limb} к обьекту в руке
            if (limb.gameObject.TryGetComponent<GripBehaviour>(out GripBehaviour gripBehaviour)) { gripBehaviour.DropObject(); }
            //Step 4 - Проверить есть ли привязанные гордостринги к {limb}
            if (limb.gameObject.TryGetComponent<GoreStringBehaviour>(out GoreStringBehaviour goreStringBehaviour)) { goreStringBehaviour.DestroyJoint(); }
            //Step 5 - Восстановить персонажа
            PersonRestore(person);
        }
        /// <summary>
        /// Инициация регенерации из ARCallsigner'а и переданного ему IRegrowStrategy стратегии
        /// </summary>
        public static void RegrowFromStrategy(AbstractCallsigner Caller, List<object> arg = null)
        {
            // A null result from GrowArrayStep ends the call with nothing regrown.
            var limb = RegrowArrayFactory.GrowArrayStep(Caller);
            if (limb != null)
            {
                InitRegrow(Caller, limb, arg);
            }
        }
        /// <summary>
        /// Шаблонный метод 1-го уровня
        /// </summary>
        public static void RegrowFromStrategy(AbstractCallsigner Caller)
        {
            var limb = RegrowArrayFactory.GrowArrayStep(Caller);
            if (limb != null)
            {
                InitRegrow(Caller, limb, null);
            }
        }
        /// <summary>
        /// Восстановление всех частей тела
        /// </summary>
        /// <param name="Caller"></param>
        public static void RegrowthAll(AbstractCallsigner Caller)
        {
            // The sequence runs on MELDETIXCore.IEnumStarter rather than on the caller.
            MELDETIXCore.IEnumStarter.StartCoroutine(InitRegInAll(Caller));
        }
        /// <summary>
        /// Восстановить {Person} от {LimbRestore}
        /// </summary>
        public static void PersonRestore(this PersonBehaviour Person)
        {
            // Vitals are set to fixed values whatever their current state; being an extension
            // method, it can be called as person.PersonRestore().
            Person.Consciousness = 1f;
            Person.ShockLevel = 0f;
            Person.PainLevel = 0f;
            Person.OxygenLevel = 1f;
            Person.AdrenalineLevel = 1f;
            Person.Braindead = false;
            Person.BrainDamaged = false;
            Person.BrainDamagedTime = 0f;
            Person.SeizureTime = 0f;
        }
        /// <summary>
        /// Восстановить {limb} до начального состояния
        /// </summary>
        public static void LimbRestore(LimbBehaviour limb)
        {
            //fix strech
            limb.HealBone();
            //white health;
            limb.Health = limb.InitialHealth;
            //numbness 0%
            limb.Numbness = 0;
            //notbleeding
            limb.CirculationBehaviour.HealBleeding();
            //IsPump WasInitiallyPumping
            limb.CirculationBehaviour.IsPump = limb.CirculationBehaviour.WasInitiallyPumping;
            //NotCeasing;
            limb.CirculationBehaviour.BloodFlow = 1f;
            //NotBlooding
            float amount = limb.CirculationBehaviour.GetAmount(limb.GetOriginalBloodType());
            // Blood is topped up only to reach 1: an amount of 0.3 adds 0.7, while 1.2 adds 0
            // because of the Max clamp.
            float topUp = Mathf.Max(0.0f, 1 - amount);
            limb.CirculationBehaviour.AddLiquid(limb.GetOriginalBloodType(), topUp);
            //NoDirty
            limb.BruiseCount = 0;
            limb.CirculationBehaviour.GunshotWoundCount = 0;
            limb.CirculationBehaviour.StabWoundCount = 0;
            //Lungs
            limb.LungsPunctured = false;
            //MonitorCHECK
            if (UserPreferenceManager.Current.ShowOutlines && !(limb.PhysicalBehaviour.selectionOutlineObject == null))
            {
                // The outline is re-enabled only when outlines are on in preferences and the
                // outline object still exists.
                limb.PhysicalBehaviour.selectionOutlineObject.GetComponent<SpriteRenderer>().enabled = true;
            }
        }
        /// <summary>
        /// Иницилизация регенерации
        /// </summary>
        public static void InitRegrow(AbstractCallsigner Caller, LimbBehaviour limb, List<object> args)
        {
            var limbsToDestroy = RegrowArrayFactory.GetLimbToGrowArray(Caller);
            if (Caller.disinfo != null)
            {
                foreach (var item in limbsToDestroy)
                {
                    // The counter is set to one less than the array length before each destroy
                    // call; with 4 limbs it is set to 3 four times.
                    Caller.disinfo.DisintegrationCount = limbsToDestroy.Length - 1;
                    Caller.DestroyStrategy.Destroy(item, Caller);
                }
            }
            // A maxLimit of 1 restores only the chosen limb: its children are pushed with a limit
            // of 0 and skipped on pop.
            RegrowthIterate(Caller, limb, args, null, 1);
        }
        /// <param name="Caller">Сенсор обработки регенерации</param>
        /// <param name="initialLimb">Первая часть, на которую произойдёт вызов регенерации</param>
        /// <param name="ToIgnore">Часть, к которой не придётся присоединять начальную часть</param>
        /// <param name="args">Пользовательские аргументы</param>
        /// <param name="maxLimit">Максимальное число конечностей, которые будут восстановлены</param>
        public static void RegrowthIterate(AbstractCallsigner Caller, LimbBehaviour initialLimb, List<object> args = null, LimbBehaviour ToIgnore = null, int maxLimit = int.MaxValue)
        {
            // Since && binds tighter than ||, this returns when the person is dead and
            // DontRegrowIfDead is set, or the root limb is inactive and CreateWithoutRoot is off,
            // or maxLimit is not positive.
            if (!Caller.Pers.IsAlive() && Caller.DontRegrowIfDead || !Caller.GetRoot().gameObject.activeSelf && !Caller.CreateWithoutRoot || maxLimit <= 0) return;
            // The grow array is read once into a set, so which children count as regrowable is
            // fixed for the whole walk.
            HashSet<LimbBehaviour> destroyedLimbs = new HashSet<LimbBehaviour>(RegrowArrayFactory.GetLimbToGrowArray(Caller));
            Stack<(LimbBehaviour limb, LimbBehaviour parentLimb, int remainingLimit)> stack = new Stack<(LimbBehaviour, LimbBehaviour, int)>();
            stack.Push((initialLimb, ToIgnore, maxLimit));
            while (stack.Count > 0)
            {
                var (currentLimb, parentLimb, remainingLimit) = stack.Pop();
                // Each push lowers the budget by one along that branch, so maxLimit bounds depth
                // from the initial limb, not the total; maxLimit 2 restores the start and its
                // regrowable neighbours.
                if (remainingLimit <= 0) continue;
                LimbInfoHub limbSerInfo = RegrowTools.ExtractlmbInfoFromHub(Caller.LimbSerGetter, currentLimb);
                List<LimbBehaviour> validConnections = new List<LimbBehaviour>();
                // Children come from stored connection paths, not the live graph; one is taken
                // only if it is in the grow set and is not the limb the walk came from.
                foreach (string LimbPath in limbSerInfo.CirculationInfo.ConnectedLimbsPath)
                {
                    LimbBehaviour childLimb = RegrowTools.ComputePFromDic(Caller.Pers, LimbPath);
                    if (destroyedLimbs.Contains(childLimb) && childLimb != parentLimb)
                    {
                        validConnections.Add(childLimb);
                    }
                }
                RegrowLogicManager.RestoreLimb(Caller, currentLimb);
                RegrowLogicManager.ConnectLmb(Caller, currentLimb);
                // The stack is last-in first-out, so the last valid connection found is regrown
                // first.
                foreach (LimbBehaviour childLimb in validConnections)
                {
                    stack.Push((childLimb, currentLimb, remainingLimit - 1));
                }
                RegrowLogicManager.FixJoint(Caller, currentLimb);
                // Any held object or attached gore string is released from the regrown limb.
                if (currentLimb.gameObject.TryGetComponent(out GripBehaviour gripBehaviour)) { gripBehaviour.DropObject(); }
                if (currentLimb.gameObject.TryGetComponent(out GoreStringBehaviour goreStringBehaviour)) { goreStringBehaviour.DestroyJoint(); }
                if (currentLimb.transform.root.gameObject.TryGetComponent(out AudioSourceTimeScaleBehaviour audioTimeScale))
                {
                    // Start is invoked again by reflection on the root's
                    // AudioSourceTimeScaleBehaviour, rerunning its setup after the limb returns.
                    Utility.UtilityMethods.InvokeMethodRef(audioTimeScale, "Start");
                }
                Caller.OnRegrowthLimb(currentLimb, args);
            }
        }
        private static IEnumerator InitRegInAll(AbstractCallsigner Caller)
        {
            // The count is taken once, so the loop runs that many steps even if fewer limbs
            // remain; a step that finds no limb does nothing.
            int countDestroyedLimbs = RegrowArrayFactory.GetLimbToGrowArray(Caller).Length;
            for (int i = 0; i < countDestroyedLimbs; i++)
            {
                yield return new WaitForEndOfFrame();
                // The "RegrowAll" string is passed through to OnRegrowthLimb for each limb regrown
                // in this step.
                RegrowFromStrategy(Caller, new List<object>() { "RegrowAll" });
            }
        }
    }
}
