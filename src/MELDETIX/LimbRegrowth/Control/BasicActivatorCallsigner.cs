/*
 * Callsigner that keeps FromBiggestPartStrategy but uses DisintegrateDestroyer as its destroy
 * step.
 */
#pragma warning disable CS1591
using MELDETIX.LimbRegrowth.Misc;
using System;
namespace MELDETIX.LimbRegrowth.Control
{
    public class BasicActivatorCallsigner : AbstractCallsigner
    {
        public override Type StrategyType => typeof(FromBiggestPartStrategy);
        public override Type DestroyType => typeof(DisintegrateDestroyer);
    }
}
#pragma warning restore CS1591
