/*
 * Contract that receives a LevelSystem through Initialize and exposes a parameterless OnUpdate
 * hook.
 */
namespace MELDETIX
{
    public interface IExperienceGainer
    {
        void Initialize(LevelSystem levelSystem);
        void OnUpdate();
    }
}
