/*
 * Picks one of several results at random, weighted by each element's chance: the constructor
 * scales all chances to sum to one, then Choose compares a uniform roll against their running
 * total.
 */
using System;

namespace Utils
{
    public class ChooseBag<T>
    {
        System.Random _random;

        BagElement[] _elements;
        public class BagElement
        {
            public float Chance;
            public T Result;

            public BagElement(float chance, T result)
            {
                Chance = chance;
                Result = result;
            }
        }

        public ChooseBag(System.Random random, params BagElement[] elements)
        {
            _random = random;
            _elements = elements;
            // Normalizing changes the passed BagElement objects in place, so any caller sharing
            // them sees the scaled chances.
            NormalizeElements();
        }

        public T Choose()
        {
            double roll_value = _random.NextDouble();
            float chance_pos = 0;
            for (int i = 0; i < _elements.Length; i++)
            {
                chance_pos += _elements[i].Chance;
                // Example: chances 1 and 3 become 0.25 and 0.75; a roll of 0.4 passes 0.25, then
                // falls under 1.0 and picks the second.
                if (roll_value < chance_pos)
                {
                    return _elements[i].Result;
                }
            }
            throw new ArgumentOutOfRangeException();
        }

        private void NormalizeElements()
        {
            float totalChance = 0;
            foreach (var element in _elements)
            {
                totalChance += element.Chance;
            }
            float count = 0;
            foreach (var element in _elements)
            {
                element.Chance /= totalChance;
                count += element.Chance;
            }
        }

    }
}
