// Stand-in for the OneLine inspector plug-in: the attributes that draw a field on one line in the editor; no effect at run time.
using System;

namespace OneLine
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class OneLineAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public sealed class OneLineWithHeaderAttribute : OneLineAttribute { }
}
