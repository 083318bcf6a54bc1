/*
 * Each property reloads its text asset from Resources on every read and trims it. On failure it
 * falls back: the hash to "temp", the timestamp to "000000-0000", and the build number to null
 * without logging. FullVersion joins them; for example, version "1.2 beta", build "45" and hash
 * "abcdef0123" give "1.2_beta_45_abcdef0_" followed by the timestamp text.
 */
using System;
using UnityEngine;

/// <summary>
/// Provides some accessors for convenient access in Unity for version information that is built into
/// resource files.  Include members from this in version titles or tags in screenshot or replay capture metadata!
/// </summary>
public static class BuildInfo
{
    /// <summary>
    /// Resources.Load takes the names without extension; the .txt forms name the files themselves.
    /// </summary>
    public const string ResourceBuildCommitHash = "build-hash";
    public const string ResourceBuildCommitHashWithExtension = "build-hash.txt";

    public const string ResourceBuildTimestamp = "build-timestamp";
    public const string ResourceBuildTimestampWithExtension = "build-timestamp.txt";

    public const string ResourceBuildNumber = "build-number";
    public const string ResourceBuildNumberWithExtension = "build-number.txt";

    
    public static string ShortVersion { get { return Application.version; } }

    /// <summary>
    /// Trims the ends, then turns inner spaces into underscores, e.g. " 1.2 beta " becomes
    /// "1.2_beta".
    /// </summary>
    public static string ShortVersionNoWhitespace { get { return ShortVersion.Trim().Replace(' ', '_'); } }

    public static string FullVersion { get { return ShortVersionNoWhitespace + BuildNumberWithLeadingUnderscoreOrNothing + "_" + CommitHashShort + "_" + BuildTime; } }


    public static string CommitHashFull
    {
        get
        {
            try
            {
                // A missing asset makes Load return null, so reading .text throws and the catch
                // returns the fallback.
                return Resources.Load<TextAsset>(ResourceBuildCommitHash).text.Trim();
            }
            catch (Exception e)
            {
                Debug.LogError($"Error reading {ResourceBuildCommitHash}! Exception '{e}': {e.Message}");
                return "temp";
            }
        }
    }

    public static string CommitHashShort
    {
        get
        {
            string commitHashFull = CommitHashFull;
            // Hashes of seven characters or fewer, including the "temp" fallback, are returned
            // whole.
            if (commitHashFull.Length <= 7)
            {
                return commitHashFull;
            }

            // Standard short hash is 7 characters only
            return commitHashFull.Substring(0, 7);
        }
    }

    public static string BuildTime
    {
        get
        {
            try
            {
                return Resources.Load<TextAsset>(ResourceBuildTimestamp).text.Trim();
            }
            catch (Exception e)
            {
                Debug.LogError($"Error reading {ResourceBuildTimestamp}! Exception '{e}': {e.Message}");
                return "000000-0000";
            }
        }
    }
    
    public static string BuildNumber
    {
        get
        {
            try
            {
                return Resources.Load<TextAsset>(ResourceBuildNumber).text.Trim();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public static string BuildNumberWithLeadingUnderscoreOrNothing
    {
        get
        {
            string read = BuildNumber;
            // A missing or empty number yields "", so FullVersion gets no doubled underscore; "45"
            // yields "_45".
            return String.IsNullOrEmpty(read) ? "" : "_" + read;
        }
    }
}
