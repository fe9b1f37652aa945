using System.Collections.Generic;

namespace MELDETIX
{
    /// <summary>
    /// Holds a level and an experience count; gainers report experience, and the level rises while
    /// the count reaches what the strategy asks for the next level.
    /// </summary>
    public class LevelSystem
    {
        private readonly ILevelingStrategy strategy;
        private readonly List<IExperienceGainer> gainers = new List<IExperienceGainer>();

        public int Level { get; private set; }
        public int Experience { get; private set; }

        public LevelSystem(ILevelingStrategy strategy)
        {
            this.strategy = strategy;
        }

        public void AddExperience(int amount)
        {
            Experience += amount;
            while (Experience >= strategy.GetExperienceToNextLevel(Level))
            {
                Experience -= strategy.GetExperienceToNextLevel(Level);
                Level++;
            }
        }

        public void AddGainer(IExperienceGainer gainer)
        {
            gainers.Add(gainer);
            gainer.Initialize(this);
        }

        public void Update()
        {
            foreach (IExperienceGainer gainer in gainers)
            {
                gainer.OnUpdate();
            }
        }
    }
}
