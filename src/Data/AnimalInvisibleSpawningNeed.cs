/*
 * Base for spawning conditions judged against the whole game state.
 */
using Model.State;

namespace Data
{
    public abstract class AnimalInvisibleSpawningNeed
    {
        public abstract bool IsNeedMet(GameState gameState);
    }
}
