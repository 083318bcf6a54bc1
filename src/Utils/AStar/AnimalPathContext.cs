using View.Animals;

namespace Utils.AStar
{
    /// <summary>
    /// Who is walking: the animal, and whether nodes reserved by other animals count as blocked.
    /// </summary>
    public class AnimalPathContext
    {
        public readonly Animal animal;
        public readonly bool checkReservations;

        public AnimalPathContext(Animal animal, bool checkReservations = true)
        {
            this.animal = animal;
            this.checkReservations = checkReservations;
        }
    }
}
