// The host's part, as the host game would do it: spawn a person, let a mod add regrowth, damage it, run frames.
using System;
using System.Linq;
using MELDETIX.LimbRegrowth.Control;
using UnityEngine;
using Utility;

namespace RegrowthExample
{
    /// <summary>
    /// Runs the example: one human gets regrowth, loses an arm and a leg, and frames run until the
    /// limbs come back.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            PersonBehaviour person = HostGame.SpawnHuman(Vector2.zero);
            var regrowth = person.gameObject.AddComponent<PassiveCallsigner>();
            person.gameObject.AddComponent<PersonRecorder>();
            // The frames run first so the added components have started, and the callsigner has
            // registered, before any damage.
            Frames.Run(20);

            LimbBehaviour arm = Limb(person, "UpperArm");
            LimbBehaviour leg = Limb(person, "UpperLeg");
            arm.Crush();
            leg.PhysicalBehaviour.Disintegrate();
            // The damaged limbs and the ones they cut off from the body.
            var changed = new[] { "UpperArm", "LowerArm", "UpperLeg", "LowerLeg", "Foot" }.Select(n => Limb(person, n)).ToArray();
            Console.WriteLine("Crushed UpperArm, disintegrated UpperLeg. Changed limbs:");
            foreach (LimbBehaviour limb in changed)
                Print(limb);

            int frames = 0;
            // This waits until every limb is active and nothing is left in _inRegrowth, but stops
            // after at most 3000 frames.
            while (frames < 3000 && (person.Limbs.Any(l => !l.gameObject.activeSelf) || regrowth._inRegrowth.Count > 0))
            {
                Frames.Run(1);
                frames++;
            }
            Console.WriteLine($"After {frames} frames ({Time.time:0.00} s) of regrowth:");
            foreach (LimbBehaviour limb in changed)
                Print(limb);
        }

        private static LimbBehaviour Limb(PersonBehaviour person, string name) => person.Limbs.First(l => l.name == name);

        private static void Print(LimbBehaviour limb)
        {
            // A missing or destroyed joint converts to false and prints "none".
            string joint = limb.Joint ? limb.Joint.connectedBody.name : "none";
            string connected = string.Join(", ", limb.ConnectedLimbs.Select(l => l.name));
            Console.WriteLine($"  {limb.name,-10} active: {limb.gameObject.activeSelf,-5} connected: [{connected}] joint to: {joint} health: {limb.Health}");
        }
    }
}
