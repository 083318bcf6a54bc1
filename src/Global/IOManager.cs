/*
 * Generic helpers that persist a serializable type as JSON, compressed into a Base64 text file,
 * and read it back, plus small file and directory utilities. Most methods catch exceptions, log
 * them and return false, while the load methods let failures reach the caller. The robust pair
 * works together: SaveFileWithRobustBackup writes a .tmp file and then swaps it in, keeping the
 * previous file as .bak. LoadFileWithRobustBackup tries the main file, then .bak, then .tmp, so an
 * interrupted save can still fall back to an earlier or pending copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Utils;

namespace Global {
  /// <summary>
  /// Saves <typeparamref name="T"/> classes to disk as compressed json and returns <typeparamref name="T"/> classes from disk. <typeparamref name="T"/> Should always be [Serializable]
  /// </summary>
  public static class IOManager<T> {
    /// <summary>
    /// path is concatenated directly with fileName, so it needs its own trailing separator. The
    /// directory is created first if absent.
    /// </summary>
    public static bool SaveFile(string path, string fileName, T content) {
      Directory.CreateDirectory(path);
      return SaveFile(path + fileName, content);
    }

    /// <summary>
    /// Serializes, compresses and overwrites the whole file in one write, returning false after
    /// logging any exception.
    /// </summary>
    public static bool SaveFile(string fullPath, T content) {
      try {
        var file = StringCompressor.CompressToBase64(JsonUtility.ToJson(content));
        File.WriteAllText(fullPath, file);
        return true;
      } catch (Exception e) {
        Debug.LogError(e);
        return false;
      }
    }

    /// <summary>
    /// The new content goes to fullPath.tmp first and only then takes the main file's place, so the
    /// main file is swapped whole rather than rewritten in place.
    /// </summary>
    public static bool SaveFileWithRobustBackup(string fullPath, T content) {
      try {
        var file = StringCompressor.CompressToBase64(JsonUtility.ToJson(content));
        var bytes = Encoding.UTF8.GetBytes(file);

        // Write to a new temp file, the .tmp file
        // Overwrites if it already exists
        var tmpFile = fullPath + ".tmp";

        if (File.Exists(tmpFile)) {
          File.Delete(tmpFile);
        }

        // WriteThrough asks the OS to push data past its cache. The using block closes the stream
        // before the file is moved or replaced.
        using (var tmp = File.Create(tmpFile, 4096, FileOptions.WriteThrough)) {
          tmp.Write(bytes, 0, bytes.Length);
        }

        var backupFile = fullPath + ".bak";
        // An old .bak is removed only when a main file exists to become the new backup. Without a
        // main file, the last backup is kept.
        if (File.Exists(backupFile) && File.Exists(fullPath)) {
          File.Delete(backupFile);
        }

        // With an existing main file, Replace moves it to .bak and puts .tmp in its place. On a
        // first save there is nothing to back up, so .tmp is simply renamed.
        if (File.Exists(fullPath)) {
          File.Replace(tmpFile, fullPath, backupFile);
        } else {
          File.Move(tmpFile, fullPath);
        }

        return true;
      } catch (Exception e) {
        Debug.LogError(e);
        return false;
      }
    }

    /// <summary>
    /// Reads the whole file as text, decompresses it and deserializes it. Nothing is caught here,
    /// so bad data or a missing file throws to the caller.
    /// </summary>
    public static T LoadFile(string path) {
      var reader = new StreamReader(path);
      var file = reader.ReadToEnd();
      var decompressedFile = StringCompressor.DecompressFromBase64(file);
      var content = JsonUtility.FromJson<T>(decompressedFile);
      reader.Close();
      return content;
    }

    public static T LoadFileWithRobustBackup(string path) {
      // Fallback order: main file, then backup, then the pending temp file.
      string[] paths = { path, path + ".bak", path + ".tmp" };
      Exception lastException = null;

      foreach (var attemptedPath in paths) {
        if (!File.Exists(attemptedPath)) {
          Debug.LogError("Cannot find file: " + attemptedPath);
          continue;
        }

        try {
          return LoadFile(attemptedPath);
        } catch (Exception ex) {
          Debug.LogError(ex);
          // Only the first failure is kept. If the main file is corrupt and .bak loads, the error
          // is just logged. If every existing file fails, the main file's error is rethrown.
          if (lastException == null) {
            lastException = ex;
          }
        }
      }

      if (lastException != null) {
        throw lastException;
      }

      // Reached only when none of the three files exists.
      throw new FileNotFoundException("Cannot find file '" + path + "' or any backups");
    }

    /// <summary>
    /// Returns true only when a file was found and deleted. A missing file logs a warning and
    /// returns false.
    /// </summary>
    public static bool DeleteFile(string path) {
      try {
        if (File.Exists(path)) {
          File.Delete(path);
          return true;
        } else {
          Debug.LogWarning($"$File not found at path: {path}");
          return false;
        }
      } catch (Exception e) {
        Debug.LogError(e);
        return false;
      }
    }

    public static bool DeleteDirectory(string path) {
      try {
        if (Directory.Exists(path)) {
          Directory.Delete(path, true);
          return true;
        } else {
          Debug.LogWarning($"Directory not found at path: {path}");
          return false;
        }
      } catch (Exception e) {
        Debug.LogError(e);
        return false;
      }
    }

    public static bool CreateDirectory(string path) {
      try {
        Directory.CreateDirectory(path);
        return true;
      } catch (Exception e) {
        Debug.LogError(e);
        return false;
      }
    }

    public static bool DoesFileExistInPath(string path, string fileName) {
      if (!Directory.Exists(path)) {
        return false;
      }

      return File.Exists(Path.Combine(path, fileName));
    }

    /// <summary>
    /// Returns files newest first by last write time. An empty or null filter returns every file in
    /// the directory.
    /// </summary>
    public static FileInfo[] GetFilesInPath(string path, string filterExtention) {
      var info = new DirectoryInfo(path);

      if (!string.IsNullOrEmpty(filterExtention)) {
        FilterForSaves(info.GetFiles(), filterExtention, out var filteredList);
        return filteredList.OrderByDescending(p => p.LastWriteTime).ToArray();
      }

      return info.GetFiles().OrderByDescending(p => p.LastWriteTime).ToArray();
    }

    private static void FilterForSaves(
      FileInfo[] files,
      string extention,
      out List<FileInfo> filteredList) {
      filteredList = new List<FileInfo>();

      foreach (var fi in files) {
        // Matches a substring of the lower-cased extension, so the filter "sav" accepts both
        // ".sav" and ".save". The filter itself is not lower-cased.
        if (fi.Extension.ToLower().Contains(extention)) {
          filteredList.Add(fi);
        }
      }
    }

    /// <summary>
    /// Deletes only the files directly inside the directory. Subdirectories and their contents are
    /// left in place.
    /// </summary>
    public static bool ClearDirectory(string path) {
      try {
        var dir = new DirectoryInfo(path);
        var files = dir.GetFiles();
        foreach (var file in files) {
          file.Delete();
        }

        return true;
      } catch (Exception e) {
        Debug.Log(e);
        return false;
      }
    }
  }
}
