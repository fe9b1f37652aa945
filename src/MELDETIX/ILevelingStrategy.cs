/*
 * Strategy that maps a current level to the experience needed for the next level.
 */
namespace MELDETIX
{
    public interface ILevelingStrategy
    {
        int GetExperienceToNextLevel(int currentLevel);
    }
}
