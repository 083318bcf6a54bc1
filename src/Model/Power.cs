/*
 * Power codes with explicit block starts: Monorail to MoveAnimalGroup use 1 to 7 with 3 unused,
 * and CreateWasteland to AnimalLureOld use 101 to 110.
 */
using System;

namespace Model
{
    [Serializable]
    public enum Power
    {
        Monorail = 1,
        AnimalLure,
        StartFire = 4,
        Dredge,
        SeedbankUplink,
        MoveAnimalGroup,

        CreateWasteland = 101,
        CreateAsh,
        CreateForest,
        CreateWetland,
        CreateWater,
        CreateFynbos,
        CreateBeach,
        RaiseLand,
        RemoveAnimals,
        AnimalLureOld //Only here for the photo tool
    }
}
