/*
 * Behaviour modes numbered 1 to 3. Default value 0 matches no member.
 */
namespace View.Animals
{
    [System.Serializable]
    public enum BehaviourMode
    {
        Land = 1,
        Air = 2,
        Water = 3
    }
}
