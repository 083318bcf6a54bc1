/*
 * Makes random coordinate pairs for seeds and turns them into display text whose compass suffixes
 * depend on region and the current language. It also packs a pair into one int. The x value takes
 * the first suffix of a pair and y the second. An unknown language, or a region outside a
 * language's cases, leaves both suffixes empty so only the numbers show.
 */
using System;
using System.Globalization;
using Controller;
using Framework;
using Model;
using RenmeVia.PlatformHandlers;
using UnityEngine;

namespace Lib
{
  public static class SeedCoordinateGenerator
  {
    /// <summary>
    /// x is drawn from 0..90 and y from 0..180, both ends included, then rounded to three decimals:
    /// 12.34567 becomes 12345.67, rounds to 12346 and ends as 12.346.
    /// </summary>
    public static Vector2 GetRandomCoords()
    {
      float longitude = Mathf.Round(UnityEngine.Random.Range(0f, 90f) * 1000f) / 1000f;
      float latitude = Mathf.Round(UnityEngine.Random.Range(0f, 180f) * 1000f) / 1000f;

      return new Vector2(longitude, latitude);
    }

    public static string GetCoordinateAsDisplayStringForRegion(Vector2 coords, Region region)
    {
      var flavourDegrees = GetFlavourDegreesForRegion(region);

      var _ = StringsController.Instance.CurrentLanguage;

      // Invariant culture keeps a dot as the decimal mark in every language; English Temperate
      // with (12.5, 90.25) gives "12.5°S       90.25°W", seven spaces apart.
      return coords.x.ToString(CultureInfo.InvariantCulture) + flavourDegrees.Item1 + "       " +
             coords.y.ToString(CultureInfo.InvariantCulture) + flavourDegrees.Item2;
    }

    public static Tuple<string, string> GetCoordinateAsDisplayString(Vector2 coords)
    {
      // The same two numbers as invariant text, with no suffixes.
      return new Tuple<string, string>(coords.x.ToString(CultureInfo.InvariantCulture), coords.y.ToString(CultureInfo.InvariantCulture));
    }

    //Tuple is used to show north/south and east/west
    public static Tuple<string, string> GetFlavourDegreesForRegion(Region region)
    {
      // In every language Polar, Arid and City share one pair, Temperate and Tropical differ only
      // in the first suffix, and Tropical and Polar share that first suffix.
      switch (StringsController.Instance.CurrentLanguage)
      {
          // Arabic suffixes carry a space on both sides, unlike the others, which widens the gaps
          // in the joined string.
          case AvailableLanguages.Arabic:
            switch (region)
            {
                // Each matched region returns at once; only an unmatched region reaches the break.
                case Region.Temperate: return new Tuple<string, string>(" °ج ", " °غ ");
                case Region.Tropical:  return new Tuple<string, string>(" °ش ", " °غ ");
                case Region.Polar:     return new Tuple<string, string>(" °ش ", " °ق ");
                case Region.Arid:      return new Tuple<string, string>(" °ش ", " °ق ");
                case Region.City:      return new Tuple<string, string>(" °ش ", " °ق ");
            }
            break;
        // English is the plain set: S or N for x, W or E for y.
        case AvailableLanguages.English:
          switch (region)
          {
            case Region.Temperate: return new Tuple<string, string>("°S", "°W");
            case Region.Tropical:  return new Tuple<string, string>("°N", "°W");
            case Region.Polar:     return new Tuple<string, string>("°N", "°E");
            case Region.Arid:      return new Tuple<string, string>("°N", "°E");
            case Region.City:      return new Tuple<string, string>("°N", "°E");
          }
          break;
        // Four languages share one set.
        case AvailableLanguages.French:
        case AvailableLanguages.Italian:
        case AvailableLanguages.Spanish_ES:
        case AvailableLanguages.Spanish_MX:
          switch (region)
          {
            case Region.Temperate: return new Tuple<string, string>("°S", "°O");
            case Region.Tropical:  return new Tuple<string, string>("°N", "°O");
            case Region.Polar:     return new Tuple<string, string>("°N", "°E");
            case Region.Arid:      return new Tuple<string, string>("°N", "°E");
            case Region.City:      return new Tuple<string, string>("°N", "°E");
          }
          break;
          // Matches English except for the second suffix of Polar, Arid and City.
          case AvailableLanguages.German:
          switch (region)
          {
            case Region.Temperate: return new Tuple<string, string>("°S", "°W");
            case Region.Tropical:  return new Tuple<string, string>("°N", "°W");
            case Region.Polar:     return new Tuple<string, string>("°N", "°O");
            case Region.Arid:      return new Tuple<string, string>("°N", "°O");
            case Region.City:      return new Tuple<string, string>("°N", "°O");
          }
          break;
        
        case AvailableLanguages.Russian:
          switch (region)
          {
            case Region.Temperate: return new Tuple<string, string>("°Ю", "°З");
            case Region.Tropical:  return new Tuple<string, string>("°С", "°З");
            case Region.Polar:     return new Tuple<string, string>("°С", "°В"); 
            case Region.Arid:      return new Tuple<string, string>("°С", "°В"); 
            case Region.City:      return new Tuple<string, string>("°С", "°В"); 
          }
          break;

        case AvailableLanguages.Polish:
          switch (region)
          {
            case Region.Temperate: return new Tuple<string, string>("°Płd.", "°Zach.");   //south west
            case Region.Tropical:  return new Tuple<string, string>("°Płn.", "°Zach.");  //North west
            case Region.Polar:     return new Tuple<string, string>("°Płn.", "°Wsch.");  //North east
            case Region.Arid:      return new Tuple<string, string>("°Płn.", "°Wsch.");  //North east
            case Region.City:       return new Tuple<string, string>("°Płn.", "°Wsch.");  //North east
          }
          break;
          
        // Both Portuguese variants share one set.
        case AvailableLanguages.Portuguese_PT:
        case AvailableLanguages.Portuguese_BR:
          switch (region)
          {
            case Region.Temperate: return new Tuple<string, string>("°S", "°O");
            case Region.Tropical:  return new Tuple<string, string>("°N", "°O");
            case Region.Polar:     return new Tuple<string, string>("°N", "°L");
            case Region.Arid:      return new Tuple<string, string>("°N", "°L");
            case Region.City:      return new Tuple<string, string>("°N", "°L");
          }
          break;
        // Same pairs as Chinese Traditional.
        case AvailableLanguages.Japanese:
          switch (region)
          {
            case Region.Temperate: return new Tuple<string, string>("°南", "°西");
            case Region.Tropical:  return new Tuple<string, string>("°北", "°西");
            case Region.Polar:     return new Tuple<string, string>("°北", "°東");
            case Region.Arid:      return new Tuple<string, string>("°北", "°東");
            case Region.City:      return new Tuple<string, string>("°北", "°東");
          }
          break;
        case AvailableLanguages.Korean:
          switch (region)
          {
            case Region.Temperate: return new Tuple<string, string>("°남", "°서");
            case Region.Tropical:  return new Tuple<string, string>("°북", "°서");
            case Region.Polar:     return new Tuple<string, string>("°북", "°동");
            case Region.Arid:      return new Tuple<string, string>("°북", "°동");
            case Region.City:      return new Tuple<string, string>("°북", "°동");
          }
          break;
        case AvailableLanguages.Chinese_Traditional:
          switch (region)
          {
            case Region.Temperate: return new Tuple<string, string>("°南", "°西");
            case Region.Tropical:  return new Tuple<string, string>("°北", "°西");
            case Region.Polar:     return new Tuple<string, string>("°北", "°東");
            case Region.Arid:      return new Tuple<string, string>("°北", "°東");
            case Region.City:      return new Tuple<string, string>("°北", "°東");
          }
          break;
        // Differs from Traditional only in the second suffix of Polar, Arid and City.
        case AvailableLanguages.Chinese_Simplified:
          switch (region)
          {
            case Region.Temperate: return new Tuple<string, string>("°南", "°西");
            case Region.Tropical:  return new Tuple<string, string>("°北", "°西");
            case Region.Polar:     return new Tuple<string, string>("°北", "°东");
            case Region.Arid:      return new Tuple<string, string>("°北", "°东");
            case Region.City:      return new Tuple<string, string>("°北", "°东");
          }
          break;
        case AvailableLanguages.Turkish:
          switch (region)
          {
            case Region.Temperate: return new Tuple<string, string>("°G", "°B");
            case Region.Tropical:  return new Tuple<string, string>("°K", "°B");
            case Region.Polar:     return new Tuple<string, string>("°K", "°D");
            case Region.Arid:      return new Tuple<string, string>("°K", "°D");
            case Region.City:      return new Tuple<string, string>("°K", "°D");
          }
          break;
        case AvailableLanguages.Thai:
          switch (region)
          {
            case Region.Temperate: return new Tuple<string, string>("°ใต้", "°ตก");
            case Region.Tropical:  return new Tuple<string, string>("°เหนือ", "°ตก");
            case Region.Polar:     return new Tuple<string, string>("°เหนือ", "°ออก");
            case Region.Arid:      return new Tuple<string, string>("°เหนือ", "°ออก");
            case Region.City:      return new Tuple<string, string>("°เหนือ", "°ออก");
          }
          break;
        // Keeps the English first suffixes but has its own second ones.
        case AvailableLanguages.Swedish:
          switch (region)
          {
            case Region.Temperate: return new Tuple<string, string>("°S", "°V");
            case Region.Tropical:  return new Tuple<string, string>("°N", "°V");
            case Region.Polar:     return new Tuple<string, string>("°N", "°Ö");
            case Region.Arid:      return new Tuple<string, string>("°N", "°Ö");
            case Region.City:      return new Tuple<string, string>("°N", "°Ö");
          }
          break;
        // Languages without a case log an error and fall through to the empty pair below.
        default:
          UnityEngine.Debug.LogError("No valid language");
          break;
      }

      // Also reached when a listed language meets a region outside its five cases.
      return new Tuple<string, string>("", "");
    }

    /// <summary>
    /// Packs x into the high digits and y into the low five. For in-range coordinates y lands in
    /// 0..99999, below the 100000 that x is multiplied by, so the parts do not overlap.
    /// </summary>
    public static int CoordToInt(Vector2 coord)
    {
      // If 90 maps to 21473, x gives 2,147,300,000 at the top of its range, and adding y's 99999
      // gives 2,147,399,999, still under int.MaxValue (2,147,483,647).
      var x = Mathf.FloorToInt(MathUtils.Map(coord.x, 0, 90, 0, 21473)) * 100000;
      // Flooring drops fractions, so nearby coordinates can give the same int.
      var y = Mathf.FloorToInt(MathUtils.Map(coord.y, 0, 180, 0, 99999));

      return x + y;
    }
  }
}
