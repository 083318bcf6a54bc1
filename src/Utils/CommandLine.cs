using System;
using System.Collections.Generic;

namespace Utils
{
    public static class CommandLine
    {
        /// <summary>
        /// The first element is usually the program path, so it can also match a name.
        /// </summary>
        static string [] GetArgs()
        {
            return Environment.GetCommandLineArgs();
        }

        /// <summary>
        /// Checks that a commandline argument exists with the given name
        /// Names are case-insensitive
        /// </summary>
        /// <param name="argname"></param>
        /// <returns></returns>
        public static bool HasArg(string argname)
        {
            // ToLower uses the current culture, so the comparison depends on it.
            argname = argname.ToLower();
            var args = GetArgs();
            if (args == null)
            {
                return false;
            }
            foreach(var arg in args)
            {
                if (arg.ToLower() == argname)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the value of the first command line argument with the given name
        /// For example, given the command "program.exe --name Bobbert", calling GetArg("--name") would return "Bobbert"
        /// </summary>
        /// <param name="argname"></param>
        /// <param name="def"></param>
        /// <returns></returns>
        public static string GetArg(string argname, string def="")
        {
            argname = argname.ToLower();
            var args = GetArgs();
            if(args == null)
            {
                return def;
            }
            // The first occurrence that is not the last arg wins. The next arg is returned as is,
            // even when it is another option name.
            for(int i = 0; i < args.Length; i++)
            {
                if(args[i].ToLower() == argname)
                {
                    // We don't want to return the arg name as its value so we check that we don't return the last arg
                    if(i < args.Length - 1)
                    {
                        return args[i + 1];
                    }
                }
            }
            return def;
        }

        public static int GetArgInt(string argname, int def = 0)
        {
            int res = def;
            // An absent name returns def as a string, which parses back to def. A value that does
            // not parse also gives def.
            if(int.TryParse(GetArg(argname,def.ToString()), out res))
            {
                return res;
            }
            return def;
        }

        /// <summary>
        /// Gets the values of all args with the given name. Return type is IEnumerable<string> because the name
        /// may be given multiple times, each time followed by its value
        /// For example, given the command "program.exe --foo Bar --foo Baz", GetAllArgs("--foo") would return ["Bar", "Baz"]
        /// </summary>
        /// <param name="argname"></param>
        /// <returns></returns>
        public static IEnumerable<string> GetAllArgs(string argname)
        {
            argname = argname.ToLower();
            var args = GetArgs();
            if (args == null)
            {
                yield break;
            }
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].ToLower() == argname)
                {
                    // We don't want to return the arg name as its value so we check that we don't return the last arg
                    if (i < args.Length - 1)
                    {
                        yield return args[i + 1];
                    }
                }
            }
        }

        /// <summary>
        /// Gets all args with the enum values of T at the given name.
        /// If any arg value cannot parse correctly to an enum of type T, an exception with be thrown. 
        /// T must be an enum
        /// For example, given the command "program.exe --foo Bar --foo Bippity", and an enum with values Bar, Bop and Bippity, GetAllEnumArgs("--foo") would return [Bar, Bippity]
        /// as special case, if T is not an enum, an exception will be thrown
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="argname"></param>
        /// <returns></returns>
        public static IEnumerable<T> GetAllEnumArgs<T>(string argname) where T : struct, IConvertible
        {
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("T must be an enum");
            }
            var typevalues = Enum.GetValues(typeof(T));
            foreach (var valuestr in GetAllArgs(argname))
            {
                var valstr = valuestr.ToLower();
                bool found = false;
                foreach(T val in typevalues)
                {
                    // Values are matched by name, ignoring case, so numeric values such as "1"
                    // fail.
                    if(val.ToString().ToLower() == valstr)
                    {
                        found = true;
                        yield return val;
                        break;
                    }
                }
                if (!found)
                {
                    throw new Exception($"Cannot convert {valuestr} to {typeof(T)}");
                }
            }
        }


    }
}
